/*
 * Holds the current conversation's handler, speaker and listener for other code to read and set.
 * It also owns a depth-of-field volume made at run time. SetDepthOfField either tears that volume
 * down, or creates it on first use and then overrides its focus, focal length, aperture and blur
 * kernel. Because disabling destroys the volume, the next enable always builds a fresh one.
 */
using Lanmevia;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// The conversation in progress: its handler, who speaks and who listens, the conversation's depth
/// of field and its UI.
/// </summary>
public class ConversationManager : Singleton<ConversationManager>
{
    public ConversationHandler ActiveConversation { get; set; }

    public GameObject Speaker { get; set; }

    public GameObject Listener { get; set; }

    [Tooltip("The conversation's on-screen UI, hidden by HideUI")]
    public GameObject conversationUI;

    /// <summary>
    /// Read only when EnableDepthOfField creates the volume, so a change takes effect after the
    /// next disable and enable.
    /// </summary>
    public float depthOfFieldPriority = 100f;

    public DepthOfField m_DepthOfField;
    private PostProcessVolume depthOfFieldVolume;

    public void SetDepthOfField(bool enable, float focusDistance, float focalLength, float aperture, KernelSize maxBlur, GameObject owner)
    {
        if (!enable)
        {
            DisableDepthOfField();
            return;
        }

        EnableDepthOfField(owner);
        // Override both sets the value and marks it as overridden; otherwise the volume would
        // leave the setting to volumes of lower priority.
        m_DepthOfField.focusDistance.Override(focusDistance);
        m_DepthOfField.focalLength.Override(focalLength);
        m_DepthOfField.aperture.Override(aperture);
        m_DepthOfField.kernelSize.Override(maxBlur);
    }

    public void EnableDepthOfField(GameObject owner)
    {
        if (m_DepthOfField == null)
        {
            m_DepthOfField = ScriptableObject.CreateInstance<DepthOfField>();
            // QuickVolume makes a global volume on the PostProcessingVolumes layer at
            // depthOfFieldPriority. m_DepthOfField being non-null is what marks that the volume
            // exists.
            depthOfFieldVolume = PostProcessManager.instance.QuickVolume(LayerMask.NameToLayer("PostProcessingVolumes"), depthOfFieldPriority, m_DepthOfField);
        }
        m_DepthOfField.enabled.Override(true);
    }

    public void DisableDepthOfField()
    {
        if (depthOfFieldVolume != null)
            RuntimeUtilities.DestroyVolume(depthOfFieldVolume, true, true);
        depthOfFieldVolume = null;
        // Clearing the field makes the next EnableDepthOfField create a new volume instead of
        // touching destroyed settings.
        m_DepthOfField = null;
    }

    public bool IsDepthOfFieldEnabled()
    {
        // False both when no volume exists and when the settings are disabled.
        return m_DepthOfField != null && m_DepthOfField.enabled.value;
    }

    public void HideUI()
    {
        if (conversationUI != null)
            conversationUI.SetActive(false);
    }
}
