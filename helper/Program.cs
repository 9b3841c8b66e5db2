using System.Diagnostics;
using System.IO;

namespace FenraTro
{
    static class Program
    {
        static void Main() => Process.Start(File.ReadAllText(GlobalPath.temp));
    }
}
