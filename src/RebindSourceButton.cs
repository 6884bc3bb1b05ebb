/*
 * Holds a rebind button's binding source, any conflicting keyboard and device bindings with their
 * flags, and lazily found references to its Button, its child label and that label's
 * LocalizeTextMeshPro.
 */
using InControl;
using PixelCrushers.DialogueSystem.TextMeshProSupport;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RebindSourceButton : MonoBehaviour
{
	public BindingSource Binding;
	public BindingSource ConflictBindingKeyboard;
	public BindingSource ConflictBindingDevice;
	public bool HasConflictKeyboard;
	public bool HasConflictDevice;
	private TextMeshProUGUI _label;
	private LocalizeTextMeshPro _localization;
	public Image Image;
	private Button _button;

	public TextMeshProUGUI Label
    {
		get
        {
			if (_label == null)
			{
				_label = transform.GetComponentInChildren<TextMeshProUGUI>();
			}
			return _label;
        }
    }

	public LocalizeTextMeshPro Localization
    {
		get
        {
			if (_localization == null)
			{
				// Goes through Label, so it searches only the GameObject of the first
				// TextMeshProUGUI found in the children.
				_localization = Label.gameObject.GetComponent<LocalizeTextMeshPro>();
			}
			return _localization;
        }
    }

	private void OnDestroy()
    {
		_button = null;
		_label = null;
    }

	public Button Button
    {
		get
        {
			if (_button == null)
			{
				_button = GetComponent<Button>();
			}
			return _button;
        }
    }
}
