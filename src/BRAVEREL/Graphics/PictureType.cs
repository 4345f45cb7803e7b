namespace Braverel.Graphics
{
    /// <summary>
    /// The formats Picture.SaveImage writes: ByteArray as the raw bytes, the others re-encoded.
    /// </summary>
    public enum PictureType
    {
        ByteArray,
        Emf,
        Exif,
        Gif,
        Icon,
        Jpeg,
        MemoryBmp,
        Png,
        Tiff,
        Wmf
    }
}
