/*
 * Standard (0, the default) or custom maps for rendering.
 */
namespace AmplifyImpostors
{
	public enum RenderingMaps
	{
		Standard,
		Custom
	}
}
