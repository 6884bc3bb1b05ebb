/*
 * Runs in edit mode too, and every frame copies houseNumber into each active UI Text on this
 * object or its children.
 */
using Lanmevia;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Mailbox2 : MonoBehaviour
{
    public string houseNumber;

    private void Update()
    {
        foreach (var textMesh in GetComponentsInChildren<Text>())
        {
            textMesh.text = houseNumber;
        }
    }
}
