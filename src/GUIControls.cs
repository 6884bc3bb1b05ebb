/*
 * Holds an Inspector-assigned CrafterController reference and defines no behaviour of its own.
 */
using UnityEngine;

public class GUIControls : MonoBehaviour
{
    public CrafterController crafterController;
}
