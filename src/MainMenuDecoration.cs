/*
 * Styles a menu entry's TextMeshPro label as its Selectable gains and loses UI selection.
 * Selection makes the text Regular weight and bold, optionally underlined and recoloured, and can
 * switch on extra objects; deselection undoes each of these. On enable the component records
 * whether the label's authored style carried an upper- or lower-case flag. It then rewrites the
 * style from the current localized font settings and does so again whenever CurrentFontChanged
 * fires. A non-interactable entry is greyed out and, if disableInteractable is set, deactivated.
 */
using System;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenuDecoration : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    /// <summary>
    /// When true, OnEnable deactivates the object if its selectable is not interactable and
    /// activates it if it is.
    /// </summary>
    [Tooltip("Should object be disabled/enabled when interactable/non-interactable.")]
    [SerializeField]
    private bool disableInteractable = true;

    /// <summary>
    /// This flag only gates whether AddDecoration applies selectedColor; RemoveDecoration sets the
    /// text back to white either way.
    /// </summary>
    [Tooltip("Should object be disabled/enabled when interactable/non-interactable.")]
    [SerializeField]
    private bool updateColors = true;

    /// <summary>
    /// When false, or when the current font settings set NoUnderline, selection adds bold only and
    /// strips any underline already present.
    /// </summary>
    [SerializeField]
    private bool setUnderline = true;

    public TMPro.TextMeshProUGUI menuText;
    public Selectable selectable;

    [Space]
    public Color disabledColor;
    public Color selectedColor;

    [SerializeField]
    private bool activateObject;

    [SerializeField]
    private GameObject objectToActivate;

    private bool isUpperCase;
    /// <summary>
    /// Both flags are captured on each OnEnable from the label's authored style, so the later
    /// whole-style assignments do not lose which case flag was set.
    /// </summary>
    private bool isLowerCase;
    
    public bool useObjectForSelection;
    [Tooltip("Object to enable to indicate selection, such as a background or highlight object")]
    public GameObject selectionObject;
    
    private void OnEnable()
    {
        //Rush fonts cause issue with automatically setting underline for UI selection
        isUpperCase = (menuText.fontStyle & FontStyles.UpperCase) == FontStyles.UpperCase;
        isLowerCase = (menuText.fontStyle & FontStyles.LowerCase) == FontStyles.LowerCase;
        // Thin is the unselected weight; AddDecoration raises it to Regular and RemoveDecoration
        // lowers it back.
        menuText.fontWeight = FontWeight.Thin;
        
        // Without font settings the authored style, including any case flag, is left untouched.
        if(LocalizedFontManager.Instance.CurrentFontSettings != null) 
        {
            if(isUpperCase && !LocalizedFontManager.Instance.CurrentFontSettings.IgnoreCapitalizationStyling)
            {
                // Assigning a single flag replaces the whole style, so any bold or underline left
                // from an earlier selection is dropped here.
                menuText.fontStyle = FontStyles.UpperCase;
            }
            else if(isLowerCase && !LocalizedFontManager.Instance.CurrentFontSettings.IgnoreCapitalizationStyling)
            {
                menuText.fontStyle = FontStyles.LowerCase;
            }
            else
            {
                menuText.fontStyle = FontStyles.Normal;
            }
        }

        // With no selectable assigned, neither branch runs and the colour is left as authored.
        if (selectable && !selectable.interactable)
        {
            menuText.color = disabledColor;
            if (disableInteractable)
            {
                // Deactivating inside OnEnable runs OnDisable, which restores the case flag; the
                // return skips the font-change subscription below.
                gameObject.SetActive(false);
                return;
            }
            
        }
        else if (selectable && selectable.interactable)
        {
            menuText.color = Color.white;
        
            if (disableInteractable)
                gameObject.SetActive(true);
        }

        // This subscription is paired with the RemoveListener in OnDisable, so a disabled entry
        // stops reacting to font changes.
        LocalizedFontManager.CurrentFontChanged.AddListener(UpdateMenuText);
    }
    /// <summary>
    /// This uses the same case-flag choice as OnEnable but reads CurrentFontSettings without a null
    /// check, and any bold or underline currently set is replaced.
    /// </summary>
    private void UpdateMenuText()
    {
        //Rush fonts cause issue with automatically setting underline for UI selection
        if(isUpperCase && !LocalizedFontManager.Instance.CurrentFontSettings.IgnoreCapitalizationStyling)
        {
            menuText.fontStyle = FontStyles.UpperCase;
            return;
        }
        if(isLowerCase && !LocalizedFontManager.Instance.CurrentFontSettings.IgnoreCapitalizationStyling)
        {
            menuText.fontStyle = FontStyles.LowerCase;
            return;
        }

        menuText.fontStyle = FontStyles.Normal;
    }

    /// <summary>
    /// Writes the recorded case flag back as the whole style so the next OnEnable reads it again;
    /// with neither flag the style is left as it is.
    /// </summary>
    private void OnDisable()
    {
        //Rush fonts cause issue with automatically setting underline for UI selection
        if(isUpperCase)
        {
            menuText.fontStyle = FontStyles.UpperCase;
        }
        else if(isLowerCase)
        {
            menuText.fontStyle = FontStyles.LowerCase;
        }

        LocalizedFontManager.CurrentFontChanged.RemoveListener(UpdateMenuText);
    }

    /// <summary>
    /// Does nothing for a non-interactable selectable. Flags are OR'd onto the existing style so
    /// the case flag chosen in OnEnable survives selection.
    /// </summary>
    private void AddDecoration()
    {
        if (selectable && !selectable.interactable)
        {
            return;
        }
        
        menuText.fontWeight = FontWeight.Regular;
        if (setUnderline && !LocalizedFontManager.Instance.CurrentFontSettings.NoUnderline)
        {
            menuText.fontStyle = menuText.fontStyle | FontStyles.Underline | FontStyles.Bold;
        }
        else
        {
            //Rush fonts cause issue with automatically setting underline for UI selection
            if((menuText.fontStyle & FontStyles.Underline) == FontStyles.Underline) 
                    menuText.fontStyle = menuText.fontStyle ^ FontStyles.Underline;
            menuText.fontStyle = menuText.fontStyle | FontStyles.Bold;
        }
        
        // An alpha above 0.1 is the switch for using selectedColor. A transparent selectedColor,
        // such as the default with alpha 0, keeps the current colour.
        if (selectedColor.a > 0.1f && updateColors)
            menuText.color = selectedColor;

        if (activateObject && objectToActivate != null) objectToActivate.SetActive(true);
        // selectionObject has no null check, so it must be assigned whenever useObjectForSelection
        // is set.
        if (useObjectForSelection) selectionObject.SetActive(true);
    }
    

    private void RemoveDecoration()
    {
        menuText.fontWeight = FontWeight.Thin;
        
        // Each flag is tested before the XOR because XOR toggles: applied to a style without Bold,
        // it would add Bold instead of removing it.
        if((menuText.fontStyle & FontStyles.Bold) == FontStyles.Bold) 
                menuText.fontStyle = menuText.fontStyle ^ FontStyles.Bold;
        
        if ((menuText.fontStyle & FontStyles.Underline) == FontStyles.Underline) 
            menuText.fontStyle = menuText.fontStyle ^ FontStyles.Underline;
        
        // Always white regardless of updateColors, so a deselected entry loses disabledColor as
        // well.
        menuText.color = Color.white;

        if (useObjectForSelection) selectionObject.SetActive(false);
        if (activateObject)
            if (objectToActivate != null)
                objectToActivate.SetActive(false);
    }

    public void OnSelect(BaseEventData eventData)
    {
        AddDecoration();
    }
    
    public void OnDeselect(BaseEventData eventData)
    {
        RemoveDecoration();
    }
}
