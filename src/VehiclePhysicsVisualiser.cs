/*
 * When the component is reset, this sets default vehicle handling values and camera follow and
 * orbit values, and it offers a helper for a labelled immediate-mode GUI slider. The vehicle
 * controller and the scene's camera controller are looked up once through cached properties. Awake
 * sizes the GUI area when it was left without a size.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using EVP;
using UnityEngine.UI;


[RequireComponent(typeof(VehicleController))]
public class VehiclePhysicsVisualiser : MonoBehaviour
{
    bool _show;
    public Rect GUIRect = new Rect(10,10,0f,0f);
    public Text SpeedMSText;
    public Text SpeedKMPHText;
    public Text SpeedPercentageText;
    public Text FPSText;

    VehicleController m_VehicleController;
    VehicleController VehicleController
    {
        get { 
            // Unity's null check also catches a destroyed component, which forces a fresh lookup.
            if(m_VehicleController == null)
            {
                m_VehicleController = GetComponent<VehicleController>();
            }

            return m_VehicleController;
        }
    }

    CustomCameraController mCamera;
    CustomCameraController Camera
    {
        get
        {
            if(mCamera == null)
            {
                // This searches the whole scene and can return null, and Reset relies on a camera
                // controller being present.
                mCamera = FindObjectOfType<CustomCameraController>();
            }

            return mCamera;
        }
    }

    #region InputUpdate
    void Awake()
    {
        // A zero width and height mean no size was set; on a 1920×1080 screen the area becomes 480
        // by 1080.
        if (GUIRect.width == 0f && GUIRect.height == 0f)
        {
            GUIRect = new Rect(GUIRect.x, GUIRect.y, Screen.width / 4f, Screen.height);
        }
    }

    void OnEnable()
    {
    }
	#endregion

    #region Components and Rendering
	/// <summary>
	/// Unity calls Reset in the editor when the component is added or reset from the inspector.
	/// </summary>
	void Reset()
	{
        VehicleController.centerOfMassPosition = 0.5f;
        VehicleController.centerOfMassHeightOffset = 0.15f;
        VehicleController.tireFriction = 1.75f;
        VehicleController.tireFrictionBalance = 0.5f;
        VehicleController.antiRoll = 0.8f;
        VehicleController.rollingResistance = 0.8f;
        VehicleController.maxSteerAngle = 30f;

        Camera.smoothFollow.Distance = 10f;
        Camera.smoothFollow.Height = 4f;
        Camera.smoothFollow.ViewHeightRatio = 0.25f;
        Camera.smoothFollow.HeightDamping = 2f;
        Camera.smoothFollow.RotationDamping = 3f;
        Camera.smoothFollow.VelocityDamping = 5f;

        Camera.mouseOrbit.Distance = 7.5f;
	}

	void DrawLabelSlider(ref float referenceVariable, float min, float max, string label, int maxDecimals)
    {
        GUILayout.Label(label, GUILayout.ExpandWidth(true), GUILayout.MaxWidth(Screen.width / 2f));
        GUILayout.BeginHorizontal();
        // Through the ref parameter, the caller's field follows the slider, and the label shows it
        // with maxDecimals digits, for example 2 giving "1.75".
        referenceVariable = GUILayout.HorizontalSlider(referenceVariable, min, max);
        GUILayout.Width(600);
        GUILayout.Label(referenceVariable.ToString("N" + maxDecimals.ToString()));
        GUILayout.EndHorizontal();
    }

	#endregion
}
