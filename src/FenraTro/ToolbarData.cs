namespace FenraTro
{
    public class ToolbarData
    {
        public string ButtonName { get; set; }
        public string IconPath { get; set; }
        public string ExePath { get; set; }
    }
}
