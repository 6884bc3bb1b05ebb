/*
 * Each value equals its divisor: Half is 2, Quarter 4, Eighth 8.
 */
namespace AmplifyImpostors
{
	public enum TextureScale
	{
		Full = 1,
		Half = 2,
		Quarter = 4,
		Eighth = 8,
	}
}
