/*
 * Active render pipeline: none, LW, HD, or a custom one.
 */
namespace AmplifyImpostors
{
	public enum RenderPipelineInUse
	{
		None,
		LW,
		HD,
		Custom
	}
}
