// Stand-in for the PDF engine's value types and enums, as the callers use them.
using System;

namespace Patagames.Pdf.Enums
{
    public enum FontCharSet { DEFAULT_CHARSET }

    /// <summary>How a path is filled: Alternate is the even-odd rule.</summary>
    public enum FillModes { Alternate }

    [Flags]
    public enum PathPointFlags { MoveTo = 1, LineTo = 2, CloseFigure = 4 }

    /// <summary>PDFsharp always writes the whole file, so Incremental saves it whole.</summary>
    [Flags]
    public enum SaveFlags { Incremental = 1 }
}

namespace Patagames.Pdf
{
    using Patagames.Pdf.Enums;

    public struct FS_COLOR
    {
        internal readonly int R, G, B;

        private FS_COLOR(int r, int g, int b)
        {
            R = r; G = g; B = b;
        }

        public static FS_COLOR Black => new FS_COLOR(0, 0, 0);
    }

    public struct FS_PATHPOINTF
    {
        internal float X, Y;
        internal PathPointFlags Flags;

        public FS_PATHPOINTF(float x, float y, PathPointFlags flags)
        {
            X = x;
            Y = y;
            Flags = flags;
        }
    }

    /// <summary>A PDF transformation matrix [a b c d e f] in points.</summary>
    public struct FS_MATRIX
    {
        internal float A, B, C, D, E, F;

        public FS_MATRIX(float a, float b, float c, float d, float e, float f)
        {
            A = a; B = b; C = c; D = d; E = e; F = f;
        }
    }
}
