/*
 * Sets up the attached camera to capture terrain normals from above. On enable it finds the
 * terrains, measures the vertical range they span and sets their pixel error to 1. It then gives
 * the camera the RenderNormals replacement shader, places it at the highest point and sets a far
 * plane that covers the full height. On disable it restores the first terrain's original pixel
 * error.
 */
using UnityEngine;


[ExecuteInEditMode]
public class RenderNormals : MonoBehaviour
{

	public Camera cam;
	public Shader shader;


	Terrain[] terrains;
	private float initPolycount;

	public float lowestPoint;
	public float highestPoint;

	private void OnEnable()
	{
		terrains = FindObjectsOfType<Terrain>();

		initPolycount = terrains[0].heightmapPixelError;

		for (int i = 0; i < terrains.Length; i++)
        {
			float terrainTop = terrains[i].transform.position.y + terrains[i].terrainData.size.y;

			// These extend the serialized highestPoint and lowestPoint, so their starting values
			// count too.
			if (terrainTop > highestPoint)
            {
				highestPoint = terrainTop;
            }
            if (terrains[i].transform.position.y < lowestPoint)
            {
				lowestPoint = terrains[i].transform.position.y;
            }
        }

		SetTerrainPolycount(1f);

		shader = Shader.Find("Hidden/Terrain/RenderNormals");
		cam = GetComponent<Camera>();

		cam.depthTextureMode = DepthTextureMode.DepthNormals;
		cam.SetReplacementShader(shader, null);

		cam.transform.position = new Vector3(0, highestPoint, 0);
		cam.farClipPlane = highestPoint - lowestPoint;
	}

    private void OnDisable()
    {
		cam.SetReplacementShader(null, null);

		SetTerrainPolycount(initPolycount);
	}

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        Gizmos.color = Color.blue;

    }

    private void SetTerrainPolycount(float i)
	{
		if (terrains.Length == 0)
			return;

		foreach (var terrain in terrains)
		{
			terrain.heightmapPixelError = i;
		}
	}
}
