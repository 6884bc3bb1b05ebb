/*
 * Block kinds 0 to 2, matching Deflate's uncompressed, static and dynamic block codes.
 */
namespace Unity.IO.Compression
{
    internal enum BlockType
    {
        Uncompressed = 0,
        Static = 1,
        Dynamic = 2
    }
}
