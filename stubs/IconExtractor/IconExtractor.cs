// Stand-in for the IconExtractor library: takes an icon out of a file through shell32 and
// splits an icon into its images.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace FocusSettings
{
    public class IconExtractor
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern uint ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);

        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr hIcon);

        readonly string fileName;

        public IconExtractor(string fileName) => this.fileName = fileName;

        public Icon GetIcon(int index)
        {
            var large = new IntPtr[1];
            if (ExtractIconEx(fileName, index, large, null, 1) == 0 || large[0] == IntPtr.Zero)
                return Icon.ExtractAssociatedIcon(fileName);
            var icon = (Icon)Icon.FromHandle(large[0]).Clone();
            DestroyIcon(large[0]);
            return icon;
        }
    }

    public static class IconUtil
    {
        public static Icon[] Split(Icon icon)
        {
            byte[] bytes;
            using (var stream = new MemoryStream())
            {
                icon.Save(stream);
                bytes = stream.ToArray();
            }
            int count = BitConverter.ToUInt16(bytes, 4);
            var icons = new List<Icon>();
            for (int i = 0; i < count; i++)
            {
                int entry = 6 + 16 * i;
                int size = BitConverter.ToInt32(bytes, entry + 8);
                int offset = BitConverter.ToInt32(bytes, entry + 12);
                using (var stream = new MemoryStream())
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write((ushort)0);
                    writer.Write((ushort)1);
                    writer.Write((ushort)1);
                    writer.Write(bytes, entry, 12);
                    writer.Write(22);
                    writer.Write(bytes, offset, size);
                    stream.Position = 0;
                    icons.Add(new Icon(stream));
                }
            }
            return icons.ToArray();
        }
    }
}
