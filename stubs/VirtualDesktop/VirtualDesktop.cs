// Stand-in for the VirtualDesktop library: the Windows shell's virtual desktops are not
// reached; it keeps in memory which desktop is current and which one holds each window.
using System.Collections.Generic;
using System.Windows;

namespace WindowsDesktop
{
    public class VirtualDesktop
    {
        static readonly VirtualDesktop userDesktop = new VirtualDesktop();
        static readonly List<VirtualDesktop> desktops = new List<VirtualDesktop> { userDesktop };
        internal static readonly Dictionary<Window, VirtualDesktop> windows = new Dictionary<Window, VirtualDesktop>();

        internal static VirtualDesktop Current { get; private set; } = userDesktop;

        public static VirtualDesktop Create()
        {
            var desktop = new VirtualDesktop();
            desktops.Add(desktop);
            return desktop;
        }

        public void Switch() => Current = this;

        public void Remove()
        {
            var index = desktops.IndexOf(this);
            if (index <= 0)
                return;
            desktops.RemoveAt(index);
            if (Current == this)
                Current = desktops[index - 1];
            foreach (var window in new List<Window>(windows.Keys))
            {
                if (windows[window] == this)
                    windows[window] = Current;
            }
        }
    }

    public static class VirtualDesktopExtensions
    {
        public static void MoveToDesktop(this Window window, VirtualDesktop desktop) => VirtualDesktop.windows[window] = desktop;

        public static VirtualDesktop GetCurrentDesktop(this Window window) =>
            VirtualDesktop.windows.TryGetValue(window, out var desktop) ? desktop : VirtualDesktop.Current;
    }
}
