using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

// The forms share one X display and one message loop: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GardaLia.Tests
{
    static class TestData
    {
        public static string NewFolder()
        {
            // A fresh folder per call, so no test reads files left behind by another.
            string dir = Path.Combine(Path.GetTempPath(), "GardaLia.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Writes name.shp, a header of the given shape type with no records, and name.dbf with the
        // fields' header; each field is "NAME TYPE WIDTH DECIMALS".
        public static string Shapefile(string dir, string name, int shapeType, params string[] fields)
        {
            string shp = Path.Combine(dir, name + ".shp");
            byte[] header = new byte[100];
            // The shape type is the little-endian int at byte 32 of the 100-byte header; the
            // file-length fields stay zero.
            BitConverter.GetBytes(shapeType).CopyTo(header, 32);
            File.WriteAllBytes(shp, header);
            using (BinaryWriter dbf = new BinaryWriter(File.Create(Path.ChangeExtension(shp, ".dbf"))))
            {
                // The 32-byte dBASE table header stays zero, and each field descriptor that
                // follows takes 32 bytes.
                dbf.Write(new byte[32]);
                foreach (string field in fields)
                {
                    string[] f = field.Split(' ');
                    byte[] d = new byte[32];
                    // A name longer than 11 bytes runs into the type byte at 11; width and
                    // decimals must parse as 0-255.
                    Encoding.ASCII.GetBytes(f[0]).CopyTo(d, 0);
                    d[11] = (byte)f[1][0];
                    d[16] = byte.Parse(f[2]);
                    d[17] = byte.Parse(f[3]);
                    dbf.Write(d);
                }
                // 0x0D ends the field descriptor list.
                dbf.Write((byte)0x0D);
            }
            return shp;
        }

        public static string Image(string dir, string name, int size, Color color)
        {
            string path = Path.Combine(dir, name + ".png");
            using (Bitmap bmp = new Bitmap(size, size))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(color);
                }
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        // Raises a TOC event as Windows Forms does, through its protected On... method.
        public static void Raise(TOC toc, string method, EventArgs e)
        {
            // The method must be a non-public instance method taking one EventArgs; its exceptions
            // arrive wrapped in TargetInvocationException.
            typeof(TOC).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(toc, new object[] { e });
        }
    }
}
