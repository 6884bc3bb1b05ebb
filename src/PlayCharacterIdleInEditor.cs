/*
 * An empty component that is marked to run in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlayCharacterIdleInEditor : MonoBehaviour
{

}
