/*
 * Seven ways an impostor enters LOD levels; DoNothing is 0.
 */
namespace AmplifyImpostors
{
	public enum LODReplacement
	{
		DoNothing,
		ReplaceCulled,
		ReplaceLast,
		ReplaceAllExceptFirst,
		ReplaceSpecific,
		ReplaceAfterSpecific,
		InsertAfter
	}
}
