/*
 * Binds a UI Slider to a player-prefs key. It saves each change and reloads the stored value on
 * enable and on GraphicsManager.OnUpdateUI. With useCurve, Curve maps slider position to stored
 * value, and inverseCurve, built by swapping each key's time and value, maps it back. Selection
 * highlights the linked texts and images, and valueSuffix appends the rounded slider value to each
 * label. Whole-number sliders store ints; other sliders store floats.
 */
using FMODUnity;
using PlayerPrefsWrapping;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class OptionSlider : MonoBehaviour, ISelectHandler, IDeselectHandler
{
	public Slider slider;

	public float DefaultValue = 1f;
	
	[Tooltip("Append the slider value to the text as a suffix in parenthesis")]
	public bool valueSuffix;

	public string key;

	public Behaviour[] behavioursToEnable;
	public Image[] imagesToChangeColor;
	public TextMeshProUGUI[] textToChange;
	public PixelCrushers.LocalizeUI[] textLocalizers;

	public Color selectedColor, unselectedColor;

	/// <summary>
	/// Label texts captured in Awake without the suffix, so each update rebuilds from them instead
	/// of adding suffix after suffix.
	/// </summary>
	private string[] baseStrings;

	private Selectable _selectable;
	private bool _interactable;

	protected bool interactable
	{
		get
		{
			if (_interactable != Selectable.IsInteractable())
			{
				_interactable = Selectable.IsInteractable();
				if (!Selectable.IsInteractable())
					SetDecoration(false);
			}

			return _interactable;
		}
		set { _interactable = value; }
	}

	private Selectable Selectable
	{
		get
		{
			if (_selectable == null)
				_selectable = GetComponent<Selectable>();
			return _selectable;
		}
	}

	
	
	public bool useCurve = false;
	
	public AnimationCurve Curve = AnimationCurve.Linear(0, 0.5f, 1, 2);
	private AnimationCurve inverseCurve;

	private void Awake()
	{
		if (valueSuffix && textToChange != null)
		{
			baseStrings = new string[textToChange.Length];
			for (int i = 0; i < baseStrings.Length; i++)
			{
				baseStrings[i] = textToChange[i].text;
				textToChange[i].text = AppendSliderValue(baseStrings[i]);
			}
		}

		InitInverseCurve();

		SetSettingsDefaults();
	}

	private void InitInverseCurve()
	{
		if (useCurve)
		{
			inverseCurve = new AnimationCurve();
			for (int i = 0; i < Curve.length; i++)
			{
				// Swapping time and value mirrors each key across the diagonal. With the default
				// curve, keys (0, 0.5) and (1, 2) become (0.5, 0) and (2, 1), so slider position
				// 0.5 is stored as 1.25 and 1.25 reads back as 0.5.
				var newKey = new Keyframe(Curve.keys[i].value, Curve.keys[i].time);
				inverseCurve.AddKey(newKey);
			}
		}
	}

	private void OnEnable()
	{
		InitInverseCurve();
		// The value is set before the listener is added, so loading the saved value neither writes
		// it back nor raises a settings change.
		slider.value = GetPlayerValue();
		if (valueSuffix)
		{
			for (int i = 0; i < baseStrings.Length; i++)
			{
				textToChange[i].text = AppendSliderValue(baseStrings[i]);
				if (textLocalizers[i] != null)
					textLocalizers[i].UpdateText();
			}
		}

		slider.onValueChanged.AddListener(OnValueChanged);
		GraphicsManager.OnUpdateUI += UpdateFromPlayerPrefs;
	}


	private void OnDisable()
	{
		SetDecoration(false);
		slider.onValueChanged.RemoveListener(OnValueChanged);
		GraphicsManager.OnUpdateUI -= UpdateFromPlayerPrefs;
	}

	private void UpdateFromPlayerPrefs()
	{
		slider.value = GetPlayerValue();
	}

	public void CheckPlayerPref(float defaultValue)
	{
		//decides if settings is empty 
		if (!PlayerPrefsWrapper.HasKey(key))
		{
			SetPlayerValue(defaultValue);
		}
	}

	private void SetSettingsDefaults()
	{
		// With no saved key and no curve, GetPlayerValue returns DefaultValue; if the slider
		// starts at that value, it is written here, so the key exists from then on.
		if (GetPlayerValue() == slider.value)
		{
			SetPlayerValue(slider.value);
		}
	}

	private void SetDecoration(bool setEnabled)
	{
		for (int i = 0; i < behavioursToEnable.Length; i++)
		{
			behavioursToEnable[i].enabled = setEnabled && interactable;
		}

		for (int i = 0; i < imagesToChangeColor.Length; i++)
		{
			imagesToChangeColor[i].color = setEnabled && interactable ? selectedColor : unselectedColor;
		}

		for (int i = 0; i < textToChange.Length; i++)
		{
			textToChange[i].color = setEnabled && interactable ? selectedColor : unselectedColor;
			if (setEnabled && interactable)
				textToChange[i].fontStyle |= FontStyles.Bold;
			else
				textToChange[i].fontStyle &= ~FontStyles.Bold;
		}
	}

	private float GetPlayerValue()
	{
		// Whole-number sliders read an int, using DefaultValue rounded as the fallback; with
		// useCurve, the stored value passes through inverseCurve to become a slider position.
		if (slider.wholeNumbers)
		{
			if (!useCurve)
				return PlayerPrefsWrapper.GetInt(key, Mathf.RoundToInt(DefaultValue));
			else
				return inverseCurve.Evaluate(PlayerPrefsWrapper.GetInt(key,
					Mathf.RoundToInt(DefaultValue)));
		}
		else
		{
			var value = PlayerPrefsWrapper.GetFloat(key, DefaultValue);
			if (!useCurve)
				return value;
			else
				return inverseCurve.Evaluate(value);
		}
	}

	private void SetPlayerValue(float newValue)
	{
		var value = useCurve ? Curve.Evaluate(newValue) : newValue;
		if (slider.wholeNumbers)
		{
			PlayerPrefsWrapper.SetInt(key, Mathf.RoundToInt(value));
		}
		else
		{
			PlayerPrefsWrapper.SetFloat(key, value);
		}
	}

	public void OnSelect(BaseEventData eventData)
	{
		SetDecoration(true);
	}

	public void OnDeselect(BaseEventData eventData)
	{
		SetDecoration(false);
	}

	string AppendSliderValue(string text)
	{
		// For example, "Volume" with the slider at 7.6 becomes "Volume (8)".
		return text + " (" + Mathf.RoundToInt(slider.value) + ")";
	}

	private void OnValueChanged(float newValue)
	{
		// Uses the same position-to-stored mapping as SetPlayerValue, then announces a settings
		// change for this key.
		var value = useCurve ? Curve.Evaluate(newValue) : newValue;
		if (valueSuffix)
		{
			for (int i = 0; i < baseStrings.Length; i++)
			{
				textToChange[i].text = AppendSliderValue(baseStrings[i]);
				if (textLocalizers[i] != null)
					textLocalizers[i].UpdateText();
			}
		}

		if (slider.wholeNumbers)
		{
			PlayerPrefsWrapper.SetInt(key, Mathf.RoundToInt(value));
		}
		else
		{
			PlayerPrefsWrapper.SetFloat(key, value);
		}

		SetPlayerPrefs.InvokeOnSettingsChanged(key);
	}

	public void ResetToDefault()
	{
		// DefaultValue is a stored value, so with a curve it is mapped back to a slider position
		// before it is saved and shown.
		var position = useCurve ? inverseCurve.Evaluate(DefaultValue) : DefaultValue;
		SetPlayerValue(position);
		slider.value = position;
	}
}
