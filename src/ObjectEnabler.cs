/*
 * Public methods that activate or deactivate this component's own GameObject.
 */
using UnityEngine;

public class ObjectEnabler : MonoBehaviour
{
	public void Enable()
	{
		this.gameObject.SetActive(true);
	}

	public void Disable()
	{
		this.gameObject.SetActive(false);
	}
}
