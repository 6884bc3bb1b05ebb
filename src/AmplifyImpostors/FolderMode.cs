/*
 * Folder location choice: relative to the prefab, or global.
 */
namespace AmplifyImpostors
{
	public enum FolderMode
	{
		RelativeToPrefab,
		Global
    }
}
