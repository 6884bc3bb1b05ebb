// Stand-in for small PixelCrushers pieces: Tools/GameObjectUtility.GameObjectHardFind, the inspector attributes
// (ConversationPopup, QuestPopup, HelpBox), the project-added sequencer command statics, and namespace markers.
using System;
using UnityEngine;

namespace PixelCrushers
{
    public static class GameObjectUtility
    {
        /// <summary>Finds a GameObject by name, inactive ones included.</summary>
        public static GameObject GameObjectHardFind(string name)
        {
            foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>(true))
                if (go.name == name) return go;
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HelpBoxAttribute : PropertyAttribute
    {
        public string text;
        public HelpBoxAttribute(string text) { this.text = text; }
    }
}

namespace PixelCrushers.DialogueSystem
{
    public static class Tools
    {
        public static GameObject GameObjectHardFind(string name) => GameObjectUtility.GameObjectHardFind(name);
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ConversationPopupAttribute : PropertyAttribute
    {
        public bool showReferenceDatabase;
        public ConversationPopupAttribute(bool showReferenceDatabase = false) { this.showReferenceDatabase = showReferenceDatabase; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class QuestPopupAttribute : PropertyAttribute
    {
        public bool showReferenceDatabase;
        public QuestPopupAttribute(bool showReferenceDatabase = false) { this.showReferenceDatabase = showReferenceDatabase; }
    }
}

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandTimeline : MonoBehaviour
    {
        /// <summary>Project-added: the director the Timeline() sequencer command drives.</summary>
        public static UnityEngine.Playables.PlayableDirector ActivePlayableDirector;
    }

    public class SequencerCommandLipSync : MonoBehaviour
    {
        /// <summary>Project-added: the emitter playing the current lip-synced line.</summary>
        public static FMODUnity.StudioEventEmitter ActiveAudioSource;
    }
}

namespace PixelCrushers.DialogueSystem.RichTextSupport
{
    /// <summary>Marker: the namespace is only imported.</summary>
    public static class RichTextSupportMarker { }
}

namespace PixelCrushers.QuestMachine
{
    /// <summary>Marker: the namespace is only imported.</summary>
    public static class QuestMachineMarker { }
}
