/*
 * Texture channel layout: RGBA with alpha, or RGB without.
 */
namespace AmplifyImpostors
{
	public enum TextureChannels
	{
		RGBA,
		RGB
	}
}
