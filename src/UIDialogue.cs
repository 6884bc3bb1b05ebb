/*
 * Holds one dialogue panel's Unity UI references, serializable so Unity can store and edit them.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class UIDialogue
{
    public Text Text;
    public Button Confirm;
    public Button Cancel;
    public GameObject Root;
    public GameObject LoadingIcon;
}
