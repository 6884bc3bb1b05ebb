/*
 * Logs each Unity lifecycle callback with the GameObject's name at the chosen severity. It passes
 * itself as context so the console entry links back to the object.
 */
using UnityEngine;

public class EventLogger : MonoBehaviour
{
	[SerializeField]
	LogType logType;

	private void Awake()
	{
		Log("Awake()");
	}

	private void OnEnable()
	{
		Log("OnEnable()");
	}

	private void OnDisable()
	{
		Log("OnDisable()");
	}

	private void Start()
	{
		Log("Start()");
	}

	private void OnDestroy()
	{
		Log("OnDestroy()");
	}

	private void Log(string text)
	{
		text = $"{gameObject.name} {text}";

		switch (logType)
		{
			case LogType.Log:
				Debug.Log(text, this);
				break;
			case LogType.Warning:
				Debug.LogWarning(text, this);
				break;
			case LogType.Error:
				Debug.LogError(text, this);
				break;
			// Reached only by a value outside the three declared members, which then logs at
			// normal severity.
			default:
				Debug.Log(text, this);
				break;
		}
	}

	public enum LogType
	{
		Log,
		Warning,
		Error
	}
}
