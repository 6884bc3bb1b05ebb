/*
 * The three impostor shapes: spherical, octahedron and hemi-octahedron.
 */
namespace AmplifyImpostors
{
	public enum ImpostorType
	{
		Spherical,
		Octahedron,
		HemiOctahedron
	}
}
