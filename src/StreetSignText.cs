/*
 * Writes the street's Description() text to both the front and back labels of a sign each time it
 * is enabled.
 */
using Lanmevia;
using TMPro;
using UnityEngine;

public class StreetSignText : MonoBehaviour
{
    public Street street;

    public TextMeshPro front;

    public TextMeshPro back;

    private void OnEnable()
    {
        front.text = street.Description().ToString();

        back.text = street.Description().ToString();
    }
}
