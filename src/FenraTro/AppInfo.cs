namespace FenraTro
{
    public class AppInfo
    {
        public string AppName { get; set; }
        public string AppPath { get; set; }
    }
}
