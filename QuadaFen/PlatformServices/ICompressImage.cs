/*
 * Declares four ResizeImage overloads over raw image bytes; calls bind by argument types, so int
 * and float arguments choose different overloads.
 */
namespace QuadaFen.PlatformServices
{
    public interface ICompressImage
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);

        byte[] ResizeImage(byte[] imageData, float compressRatio);

        byte[] ResizeImage(byte[] imageData, float compressRatio, int compressQuality);

        byte[] ResizeImage(byte[] imageData, int resizeTo, int compressQuality);
    }
}
