/*
 * Tags its GameObject EditorOnly on Awake, which Unity excludes from player builds.
 */
using UnityEngine;

public class PreviewCamera : MonoBehaviour
{
	private const string TAG_EDITOR_ONLY = "EditorOnly";

	[ExecuteInEditMode]
	private void Awake()
	{
		gameObject.tag = TAG_EDITOR_ONLY;
	}

	private void OnValidate()
	{
	}
}
