/*
 * Decodes image bytes into an Android bitmap, scales it and re-encodes it as JPEG. ScaleDown fits
 * the longer side to a limit and keeps the aspect ratio, while the public ResizeImage takes exact
 * dimensions. Both then hand the bitmap to the private ResizeImage and recycle it afterwards.
 */
using System.IO;
using Android.Graphics;
using GarmeRia.FileSystem.Common;

namespace GarmeRia.FileSystem.NetStandardAndroid
{
    public class ImageManipulatorAndroid : IImageManipulator
    {
        public ImageManipulatorAndroid()
        {
        }

        public byte[] ScaleDown(byte[] imageData, float maxWidthOrHeight)
        {
            Bitmap bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // An image already within the limit on both sides is returned as the same array, not
            // re-encoded.
            if (bitmap.Width <= maxWidthOrHeight && bitmap.Height <= maxWidthOrHeight)
            {
                bitmap.Recycle();
                bitmap.Dispose();
                return imageData;
            }

            float width = bitmap.Width;
            float height = bitmap.Height;

            // The longer side becomes the limit and the other shrinks by the same ratio, e.g.
            // 4000x3000 with limit 1000 gives 1000x750. Square images take the else branch.
            if (bitmap.Width > bitmap.Height)
            {
                width = maxWidthOrHeight;
                height = (bitmap.Height * maxWidthOrHeight) / bitmap.Width;
            }
            else
            {
                height = maxWidthOrHeight;
                width = (bitmap.Width * maxWidthOrHeight) / bitmap.Height;
            }

            byte[] scaled = ResizeImage(bitmap, width, height);
            bitmap.Recycle();
            bitmap.Dispose();
            return scaled;
        }

        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            Bitmap bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            byte[] resized = ResizeImage(bitmap, width, height);
            bitmap.Recycle();
            bitmap.Dispose();
            return resized;
        }

        private byte[] ResizeImage(Bitmap srcImage, float width, float height)
        {
            // Casting to int truncates, so 333.7 becomes 333; false turns off filtering.
            Bitmap resized = Bitmap.CreateScaledBitmap(srcImage, (int)width, (int)height, false);

            using (MemoryStream ms = new MemoryStream())
            {
                // Output is always JPEG at quality 100, whatever the input format was.
                resized.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return ms.ToArray();
            }
        }
    }
}
