/*
 * Delegate type for callbacks that receive a TextMeshProBarkUI instance.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using PixelCrushers.DialogueSystem.RichTextSupport;

namespace PixelCrushers.DialogueSystem.TextMeshProSupport
{
    public delegate void BarkUIDelegate(TextMeshProBarkUI barkUI);
}
