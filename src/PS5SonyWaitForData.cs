/*
 * Declares an empty Unity component class with no members.
 */
using UnityEngine;

public class PS5SonyWaitForData : MonoBehaviour
{
}
