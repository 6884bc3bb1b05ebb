/*
 * In edit and play mode, gives the attached camera depth-normals and the hidden RenderNormals
 * terrain replacement shader, and clears the shader on disable.
 */
using UnityEngine;


[ExecuteInEditMode]
public class RenderDepthNormals : MonoBehaviour
{

	private Camera cam;
	private Shader shader;


	private void OnEnable()
	{
		if (!cam)
			cam = GetComponent<Camera>();

		shader = Shader.Find("Hidden/Terrain/RenderNormals");

		

		cam.depthTextureMode = DepthTextureMode.DepthNormals;
		cam.SetReplacementShader(shader, null);
	}

    private void OnDisable()
    {
		cam.SetReplacementShader(null, null);
	}
}
