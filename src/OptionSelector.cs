/*
 * Base for left/right option pickers that step through a setting's values and store the choice in
 * player prefs. Subclasses supply the options through RefreshUI, ChangeSetting, UpdateUI and
 * SetArrows. This class routes input to them: arrow clicks and left/right navigation move the
 * index by one. Selection toggles decorations, which appear only while the underlying Selectable
 * is interactable. The display refreshes on enable, on GraphicsManager.OnUpdateUI and after a
 * language change.
 */
using PlayerPrefsWrapping;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class OptionSelector : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerClickHandler, IMoveHandler
{
	private Selectable _selectable;
	private UserInterfaceAudio _audio;
	/// <summary>
	/// Index of the shown option, set by subclasses; next and previous pass it plus or minus one to
	/// ChangeSetting, which decides what happens past either end.
	/// </summary>
	protected int _currentOption;
	private bool _interactable;
	public string settingKey;

	[SpaceAttribute(10)]
	public Behaviour[] enableOnSelection;

	public GameObject[] enableObjectOnSelection;
	public TextMeshProUGUI[] changeColorOnSelection;
	public TextMeshProUGUI optionText;
	public PixelCrushers.LocalizeUI optionTextLocalizer;

	public Color selectionColor;
	public Color defaultColor;

	public GameObject leftArrow;
	public GameObject rightArrow;
	/// <summary>
	/// Last option name shown, kept so LocalizeText can show it again after a language change.
	/// </summary>
	protected string name;

	private Selectable Selectable
	{
		get
		{
			if (_selectable == null)
				_selectable = GetComponent<Selectable>();
			return _selectable;
		}
	}

	private UserInterfaceAudio Audio
	{
		get
		{
			if (_audio == null)
				_audio = GetComponent<UserInterfaceAudio>();
			return _audio;
		}
	}

	protected bool interactable
	{
		get
		{
			// The cached flag is updated before SetDecoration is called, so SetDecoration's own
			// reads of interactable find the values equal and do not recurse. A change to
			// non-interactable hides the decorations.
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

	abstract protected void RefreshUI();
	abstract protected void ChangeSetting(int optionPosition);
	abstract protected void UpdateUI();
	abstract protected void SetArrows();

	protected virtual void OnEnable()
	{
		RefreshUI();
		// Subscribed after the first RefreshUI; OnDisable removes this and the language listener
		// again.
		GraphicsManager.OnUpdateUI += RefreshUI;
		
		PixelCrushers.LocalizeUI.OnLanguageChanged.AddListener(LocalizeText);
		
		SetDecoration(false);
	}

	protected virtual void RefreshUI(int playerpref)
	{
		UpdateUI();
	}

	protected virtual void RefreshUI(string playerpref)
	{
		UpdateUI();
	}

	public void SetSavedValue()
	{
		RefreshUI();
	}

	private void OnDisable()
	{
		SetDecoration(false);
		GraphicsManager.OnUpdateUI -= RefreshUI;
		PixelCrushers.LocalizeUI.OnLanguageChanged.RemoveListener(LocalizeText);
	}

	public void UIClickNext()
	{
		ChangeSetting(_currentOption + 1);
		Audio?.PlayClickNext();
	}

	public void UIClickPrevious()
	{
		ChangeSetting(_currentOption - 1);
		Audio?.PlayClickNext();
	}

	protected void UpdateUI(StandardOptionSelectorOption info)
	{
		if (info != null)
		{
			optionText.text = info.name;
			name = info.name;
		}

		if (optionTextLocalizer != null)
		{
			optionTextLocalizer.UpdateText();
		}
	}

	void LocalizeText()
	{
		// Skipped until an option has been shown, because name stays empty until then.
		if (!string.IsNullOrEmpty(name))
			UpdateUI(name);
	}

	protected void UpdateUI(StringOptionSelectorOption info)
	{
		if (info != null)
		{
			optionText.text = info.name;
			name = info.name;
		}
	}
	
	void UpdateUI(string name)
	{
		optionText.text = name;
		if (optionTextLocalizer != null)
		{
			optionTextLocalizer.ResetLocalizedFieldName(false);
			optionTextLocalizer.UpdateText();
		}
	}
	

	protected void SetDecoration(bool isSelected)
	{
		if (enableOnSelection != null && enableOnSelection.Length > 0)
		{
			foreach (var target in enableOnSelection)
			{
				target.enabled = isSelected && interactable;
			}
		}

		if (enableObjectOnSelection != null && enableObjectOnSelection.Length > 0)
		{
			foreach (var target in enableObjectOnSelection)
			{
				target.SetActive(isSelected && interactable);
			}
		}

		if (changeColorOnSelection != null && changeColorOnSelection.Length > 0)
		{
			foreach (var target in changeColorOnSelection)
			{
				// Bold is added or removed with bit operations, so other font style flags on the
				// text are kept.
				target.color = isSelected && interactable ? selectionColor : defaultColor;
				if (isSelected && interactable)
					target.fontStyle |= FontStyles.Bold;
				else
					target.fontStyle &= ~FontStyles.Bold;
			}
		}

		// Arrows are updated only when the selector is shown as selected and interactable.
		if (isSelected && interactable)
		{
			SetArrows();
		}
	}

	protected void SetPlayerPref(int newValue)
	{
		PlayerPrefsWrapper.SetInt(settingKey, newValue);
		// The value is written first and the key announced after, so listeners such as
		// PlayerPrefShowElement read the new value.
		SetPlayerPrefs.InvokeOnSettingsChanged(settingKey);
	}
	
	protected void SetPlayerPref(string newValue)
	{
		PlayerPrefsWrapper.SetString(settingKey, newValue);
		SetPlayerPrefs.InvokeOnSettingsChanged(settingKey);
	}
	
	protected void CheckPlayerPref()
	{
		if (!PlayerPrefsWrapper.HasKey(settingKey))
		{
			// ResetToDefault does nothing here; a subclass override supplies the default when no
			// value is saved yet.
			ResetToDefault();
		}
	}

	public virtual void ResetToDefault()
	{
	}

	public void OnSelect(BaseEventData eventData)
	{
		SetDecoration(true);
	}

	public void OnDeselect(BaseEventData eventData)
	{
		SetDecoration(false);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Compares the object under the pointer with each arrow; a click anywhere else on the
		// selector changes nothing.
		if (eventData.pointerCurrentRaycast.gameObject.Equals(leftArrow))
			UIClickPrevious();

		if (eventData.pointerCurrentRaycast.gameObject.Equals(rightArrow))
			UIClickNext();
	}

	public void OnMove(AxisEventData eventData)
	{
		if (eventData.moveDir == MoveDirection.Left)
		{
			UIClickPrevious();
			return;
		}

		if (eventData.moveDir == MoveDirection.Right)
		{
			UIClickNext();
		}
	}
}
