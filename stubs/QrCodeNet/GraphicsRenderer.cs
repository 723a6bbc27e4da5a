// Stand-in for the QR code library's renderer: draws the modules with System.Drawing.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    /// <summary>The width of the light margin around the code, in modules.</summary>
    public enum QuietZoneModules { Two = 2 }

    public class FixedModuleSize
    {
        public FixedModuleSize(int moduleSize, QuietZoneModules quietZone)
        {
            ModuleSize = moduleSize;
            QuietZone = (int)quietZone;
        }

        internal int ModuleSize { get; }

        internal int QuietZone { get; }
    }

    public class GraphicsRenderer
    {
        private readonly FixedModuleSize size;
        private readonly Brush dark, light;

        public GraphicsRenderer(FixedModuleSize size, Brush darkBrush, Brush lightBrush)
        {
            this.size = size;
            dark = darkBrush;
            light = lightBrush;
        }

        /// <summary>Writes the code, moduleSize pixels per module, as an image of the given format.</summary>
        public void WriteToStream(BitMatrix matrix, ImageFormat format, Stream stream)
        {
            int m = size.ModuleSize, side = (matrix.Width + 2 * size.QuietZone) * m;
            using (var bitmap = new Bitmap(side, side))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.FillRectangle(light, 0, 0, side, side);
                for (int y = 0; y < matrix.Width; y++)
                {
                    for (int x = 0; x < matrix.Width; x++)
                    {
                        if (matrix[x, y])
                        {
                            g.FillRectangle(dark, (x + size.QuietZone) * m, (y + size.QuietZone) * m, m, m);
                        }
                    }
                }
                bitmap.Save(stream, format);
            }
        }
    }
}
