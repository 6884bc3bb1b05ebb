/*
 * Compression levels; values are not sorted by strength, as Low is 3.
 */
namespace AmplifyImpostors
{
	public enum TextureCompression
	{
		None,
		Normal,
		High,
		Low
	}
}
