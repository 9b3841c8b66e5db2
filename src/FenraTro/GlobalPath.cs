using System;
using System.IO;
using System.Reflection;

namespace FenraTro
{
    public static class GlobalPath
    {
        public static string saveIconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons");
        public static string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.txt");
        public static string temp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp.txt");
        public static string PathtoHelper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Helper.exe");
        public static string UpdateLink = "http://focus-app.example/version.txt";
        public static string LinkDownload = "http://focus-app.example/download.html";

        public static void WriteHelper()
        {
            using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("Helper.exe"))
            using (var file = File.Create(PathtoHelper))
            {
                resource.CopyTo(file);
            }
        }
    }
}
