// Stand-in for Android.Graphics.Bitmap and BitmapFactory of Mono.Android, drawn and coded with Skia as on Android.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// A decoded image.
    /// </summary>
    public class Bitmap : Java.Lang.Object
    {
        private readonly SKBitmap _bitmap;

        internal Bitmap(SKBitmap bitmap)
        {
            _bitmap = bitmap;
        }

        /// <summary>Width in pixels.</summary>
        public int Width => _bitmap.Width;

        /// <summary>Height in pixels.</summary>
        public int Height => _bitmap.Height;

        /// <summary>A copy scaled to the given size.</summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
            return new Bitmap(src._bitmap.Resize(new SKImageInfo(dstWidth, dstHeight), sampling));
        }

        /// <summary>Encodes the image into a stream.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var skFormat = format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
            return _bitmap.Encode(stream, skFormat, quality);
        }

        /// <summary>Frees the pixel memory; the bitmap is not usable afterwards.</summary>
        public void Recycle()
        {
            _bitmap.Dispose();
        }

        /// <summary>
        /// Image encodings.
        /// </summary>
        public enum CompressFormat
        {
            /// <summary>JPEG.</summary>
            Jpeg = 0,
            /// <summary>PNG.</summary>
            Png = 1,
        }
    }

    /// <summary>
    /// Decodes images.
    /// </summary>
    public static class BitmapFactory
    {
        /// <summary>Decodes an image from bytes, or null when they are not an image.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bitmap = SKBitmap.Decode(new System.ReadOnlySpan<byte>(data, offset, length));
            return bitmap == null ? null : new Bitmap(bitmap);
        }
    }
}
