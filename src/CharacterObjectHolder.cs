/*
 * Marks an attachment point on a character: it carries an inspector-set bone index and caches its
 * root object's name, refreshed on every editor validation and filled on enable when still empty.
 */
using UnityEngine;

[System.Serializable]
public class CharacterObjectHolder : MonoBehaviour
{
    /// <summary>
    /// Index used for lookup with Articy commands
    /// </summary>
    [Tooltip("Index used for lookup with Articy commands")]
    public int boneIndex = -1;

    [HideInInspector]
    public string parentName;

    /// <summary>
    /// Hidden from the inspector, so it is meant to be assigned from code.
    /// </summary>
    [HideInInspector]
    public CharacterObject Object;

	private void OnValidate()
	{
        parentName = transform.root.name;
    }

	private void OnEnable()
	{
        if (string.IsNullOrEmpty(parentName))
        {
            parentName = transform.root.name;
        }
    }
}
