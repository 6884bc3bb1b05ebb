/*
 * An empty component with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.Events;

public class MachineStorage : MonoBehaviour
{
    
  
    
}
