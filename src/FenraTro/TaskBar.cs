using System;
using System.Runtime.InteropServices;

namespace FenraTro
{
    public static class TaskBar
    {
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string className, string windowText);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static void HideTaskBar() => ShowWindow(FindWindow("Shell_TrayWnd", null), 0);

        public static void ShowTaskBar() => ShowWindow(FindWindow("Shell_TrayWnd", null), 5);
    }
}
