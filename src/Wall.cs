/*
 * Receives 2D trigger enters but takes no action on them.
 */
using UnityEngine;
using Lanmevia;

public class Wall : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {

    }
}
