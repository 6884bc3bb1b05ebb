/*
 * On Start, either sets Object active or inactive according to Enable, or instantiates Prefab
 * under Parent once. With ShouldDestroy set, the spawned instance is destroyed along with this
 * component.
 */
using UnityEngine;

public class ObjectPlatformHandler : MonoBehaviour
{
	public Mode HandleObjectMode;
	public GameObject Prefab;
	private GameObject spawnedObject;

	public bool ShouldDestroy;
	public Transform Parent;
	public GameObject Object;
	public bool Enable;

	bool IsModeSpawn => HandleObjectMode == Mode.Spawn;
	bool IsModeEnable => HandleObjectMode == Mode.Enable;

	void Start()
	{
		if (IsModeEnable)
		{
			SetObjectActive(Enable);
		}
		else
		{
			SpawnObject(Prefab);
		}
	}

	void OnDestroy()
	{
		if (ShouldDestroy && spawnedObject != null)
		{
			Destroy(spawnedObject);
		}
	}

	void SpawnObject(GameObject prefab)
	{
		if (spawnedObject == null)
		{
			spawnedObject = Instantiate(Prefab, Parent);
		}
	}

	void SetObjectActive(bool enabled)
	{
		if (Object != null)
		{
			Object.SetActive(enabled);
			return;
		}

		// With no Object assigned and Enable false, the handler deactivates its own GameObject.
		gameObject.SetActive(enabled);
	}

	public enum Mode
	{
		Spawn,
		Enable
	}
}
