/*
 * Turns a byte array into GZip-compressed bytes and back, working entirely in memory streams.
 */
using System.IO;
using System.IO.Compression;

/// <summary>
/// Compresses save files with GZip.
/// </summary>
public static class CompressionHelper
{
    public static byte[] CompressBytes(byte[] data)
    {
        using (MemoryStream output = new MemoryStream())
        {
            using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
            {
                gzip.Write(data, 0, data.Length);
            }
            // The array is read only after the GZip stream is disposed, because disposing writes
            // its last block and footer. Reading any earlier would give incomplete data.
            return output.ToArray();
        }
    }

    public static byte[] DecompressBytes(byte[] data)
    {
        using (MemoryStream input = new MemoryStream(data))
        using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
        using (MemoryStream output = new MemoryStream())
        {
            // Input that is not valid GZip makes CopyTo throw, and no partial result is returned.
            gzip.CopyTo(output);
            return output.ToArray();
        }
    }
}
