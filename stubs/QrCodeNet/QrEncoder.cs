// Stand-in for the QR code library's encoder: QRCoder makes the modules.
using System;
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
    public enum ErrorCorrectionLevel { Q }

    /// <summary>The QR modules without quiet zone; [x, y] is true for a dark module.</summary>
    public class BitMatrix
    {
        private readonly bool[,] modules;

        internal BitMatrix(bool[,] modules)
        {
            this.modules = modules;
        }

        public int Width => modules.GetLength(0);

        public bool this[int x, int y] => modules[x, y];
    }

    public class QrCode
    {
        internal QrCode(BitMatrix matrix)
        {
            Matrix = matrix;
        }

        public BitMatrix Matrix { get; }
    }

    public class QrEncoder
    {
        private readonly QRCodeGenerator.ECCLevel level;

        public QrEncoder(ErrorCorrectionLevel level)
        {
            this.level = (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), level.ToString());
        }

        public QrCode Encode(string content)
        {
            using (QRCodeData data = QRCodeGenerator.GenerateQrCode(content, level))
            {
                // QRCoder's matrix carries a quiet zone around the code; only the code is kept.
                int size = 17 + 4 * data.Version;
                int offset = (data.ModuleMatrix.Count - size) / 2;
                var modules = new bool[size, size];
                for (int y = 0; y < size; y++)
                {
                    for (int x = 0; x < size; x++)
                    {
                        modules[x, y] = data.ModuleMatrix[offset + y][offset + x];
                    }
                }
                return new QrCode(new BitMatrix(modules));
            }
        }
    }
}
