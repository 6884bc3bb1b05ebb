/*
 * Output image format choice, PNG (0, the default) or TGA.
 */
namespace AmplifyImpostors
{
	public enum ImageFormat
	{
		PNG,
		TGA
	}
}
