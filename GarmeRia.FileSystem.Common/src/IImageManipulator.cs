/*
 * Contract for resizing encoded image bytes to a target width and height.
 */
namespace GarmeRia.FileSystem.Common
{
    public interface IImageManipulator
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
    }
}
