/// <summary>
/// Each frame, logs the animator float named VariableName to Rapid.Tools.Graph under the object's
/// name.
/// </summary>
public class AnimatorValueGraph : UnityEngine.MonoBehaviour
{


	public UnityEngine.Animator animator;

	public string VariableName;



	public void Update()
	{
		Rapid.Tools.Graph.Log(gameObject.name + " - " + VariableName, animator.GetFloat(VariableName));
	}


}
