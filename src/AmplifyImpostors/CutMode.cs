/*
 * Two-way impostor cut mode, Automatic (0, the default) or Manual.
 */
namespace AmplifyImpostors
{
	public enum CutMode
	{
		Automatic,
		Manual
	}
}
