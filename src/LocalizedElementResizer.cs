/*
 * Sizes a LayoutElement's minimum width, height or both to fit a TextMeshPro label's current text,
 * and resizes again whenever the LocalizeUI component reports new text. Awake records the gap
 * between the authored minimum size and the measured text size as an offset. UpdateValues then
 * adds that offset, optional margins and an optional sprite width to each new measurement.
 * References left empty in the inspector are filled from this object or its children.
 */
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers;

[DefaultExecutionOrder(69)]
public class LocalizedElementResizer : MonoBehaviour
{
    [SerializeField] private LayoutElement layoutElement;
    [SerializeField] private TMPro.TMP_Text text;
    [SerializeField] private LocalizeUI textLocalizer;
    [SerializeField] private bool setMinWidth = true;
    [SerializeField] private bool setMinHeight;
    /// <summary>
    /// Overwritten in Awake and in every UpdateValues call, so the serialized value is never read.
    /// </summary>
    [SerializeField] private Vector2 preferredValues = Vector3.zero;
    /// <summary>
    /// Per-axis gap kept from Awake so the authored space around the text survives text changes.
    /// </summary>
    [SerializeField] private Vector2 offset;
    [SerializeField] private bool useOffset = true;
    [SerializeField] private bool useMargins;
    [SerializeField] private Vector2 margins = new Vector2(20f, 0f);
    [SerializeField] private bool useImageWidth = false;
    [SerializeField] private DeviceImageSwap image;

    private void Awake()
    {
        preferredValues = text.GetPreferredValues(text.text);

        if (layoutElement == null)
        {
            ValidateComponents();
        }

        if (setMinWidth && useOffset)
        {
            // Example: an authored minWidth of 200 and text measured at 150 give an offset.x of
            // 50. If a translation later measures 180, UpdateValues sets minWidth to 230, plus
            // margins.x when useMargins is set.
            offset.x = layoutElement.minWidth - preferredValues.x;
        }

        if (setMinHeight && useOffset)
        {
            offset.y = layoutElement.minHeight - preferredValues.y;
        }

        if (!useOffset)
            offset = Vector2.zero;

        UpdateValues();
    }

    void ValidateComponents()
    {
        if (layoutElement == null)
        {
            layoutElement = GetComponent<LayoutElement>();
        }
        // Any missing reference is filled from the component on this object, if present, before
        // the child search runs.
        if (layoutElement == null)
            TryGetComponent(out layoutElement);
        if (text == null)
            TryGetComponent(out text);
        if (textLocalizer == null)
            TryGetComponent(out textLocalizer);

        if (layoutElement == null)
            layoutElement = GetComponentInChildren<LayoutElement>();

        if (text == null)
            text = GetComponentInChildren<TMPro.TMP_Text>();

        if (textLocalizer == null)
            textLocalizer = GetComponentInChildren<LocalizeUI>();
        
        if (useImageWidth)
        {
            image = GetComponent<DeviceImageSwap>();

            if (image == null)
                image = GetComponentInChildren<DeviceImageSwap>();
            
        }
    }

    void OnEnable()
    {
        UpdateValues();

        // Subscribed only while enabled, so re-enabling doesn't stack listeners; OnDisable removes
        // the same delegate.
        if (textLocalizer != null)
            textLocalizer.OnUpdateText.AddListener(UpdateValues);
    }

    private void OnDisable()
    {
        if (textLocalizer != null)
            textLocalizer.OnUpdateText.RemoveListener(UpdateValues);
    }

    void Start()
    {
        UpdateValues();
    }

    void UpdateValues()
    {
        // Measures the text with a space on each side, so the width includes those two spaces.
        preferredValues = text.GetPreferredValues(" " + text.text + " ");

        if (useImageWidth && image != null)
            preferredValues.x += image.GetSpriteWidth();

        if (setMinWidth)
        {
            layoutElement.minWidth = preferredValues.x + (useOffset ? offset.x : 0f) + (useMargins ? margins.x : 0f);
        }

        if (setMinHeight)
        {
            layoutElement.minHeight = preferredValues.y + (useOffset ? offset.y : 0f) + (useMargins ? margins.y : 0f);
        }

        text.ForceMeshUpdate(false, false);
    }

    void Reset()
    {
        ValidateComponents();
        // Reset runs in the editor and overwrites the references from this object's own
        // components. TryGetComponent writes null when nothing is found, and the child searches
        // below then fill those references.
        TryGetComponent(out layoutElement);
        TryGetComponent(out text);
        TryGetComponent(out textLocalizer);

        if (layoutElement == null)
            layoutElement = GetComponentInChildren<LayoutElement>();

        if (text == null)
            text = GetComponentInChildren<TMPro.TMP_Text>();

        if (textLocalizer == null)
            textLocalizer = GetComponentInChildren<LocalizeUI>();
    }

    void OnValidate()
    {
        ValidateComponents();
    }
}
