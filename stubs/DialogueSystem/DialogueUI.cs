// Stand-in for the PixelCrushers Dialogue System dialogue UI (IDialogueUI, StandardDialogueUI, StandardUISubtitlePanel)
// and DialogueSystemEvents: a UI that holds what is shown (draws nothing) and UnityEvents raised by the dialogue messages.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace PixelCrushers.DialogueSystem
{
    public interface IDialogueUI
    {
        void Open();
        void Close();
        void ShowSubtitle(Subtitle subtitle);
        void HideSubtitle(Subtitle subtitle);
        void ShowResponses(Subtitle subtitle, Response[] responses, float timeout);
        void HideResponses();
    }

    public class StandardUISubtitlePanel : MonoBehaviour
    {
    }

    [Serializable]
    public class StandardUIDialogueControls
    {
        public StandardUISubtitlePanel[] subtitlePanels = new StandardUISubtitlePanel[0];
    }

    /// <summary>Holds the subtitle and responses on screen; its continue and response buttons call OnContinue / OnClick.</summary>
    public class StandardDialogueUI : MonoBehaviour, IDialogueUI
    {
        public StandardUIDialogueControls conversationUIElements = new StandardUIDialogueControls();

        public bool IsShowingContinueButton { get; internal set; }

        private Subtitle shownSubtitle;
        private Response[] shownResponses;

        public void Open() { }

        public void Close()
        {
            shownSubtitle = null;
            shownResponses = null;
            IsShowingContinueButton = false;
        }

        public void ShowSubtitle(Subtitle subtitle) => shownSubtitle = subtitle;

        public void HideSubtitle(Subtitle subtitle)
        {
            if (shownSubtitle == subtitle) shownSubtitle = null;
        }

        /// <summary>
        /// The subtitle and timeout arguments are ignored in this stub; the Dialogue System's
        /// StandardDialogueUI uses a timeout above zero to start a timer on the response menu.
        /// </summary>
        public void ShowResponses(Subtitle subtitle, Response[] responses, float timeout) => shownResponses = responses;

        public void HideResponses() => shownResponses = null;

        /// <summary>The continue button.</summary>
        public void OnContinue() => DialogueManager.conversationView?.OnContinue();

        /// <summary>A response button; data is the Response it shows.</summary>
        public void OnClick(object data) => DialogueManager.conversationView?.SelectResponse(data as Response);
    }

    [Serializable] public class TransformEvent : UnityEvent<Transform> { }
    [Serializable] public class SubtitleEvent : UnityEvent<Subtitle> { }
    [Serializable] public class ResponsesEvent : UnityEvent<Response[]> { }
    [Serializable] public class StringEvent : UnityEvent<string> { }

    /// <summary>UnityEvents raised by the dialogue messages that reach this object.</summary>
    public class DialogueSystemEvents : MonoBehaviour
    {
        [Serializable]
        public class ConversationEvents
        {
            public TransformEvent onConversationStart = new TransformEvent();
            public TransformEvent onConversationEnd = new TransformEvent();
            public TransformEvent onConversationCancelled = new TransformEvent();
            public SubtitleEvent onConversationLine = new SubtitleEvent();
            public SubtitleEvent onConversationLineEnd = new SubtitleEvent();
            public SubtitleEvent onConversationLineShowContinueButton = new SubtitleEvent();
            public ResponsesEvent onConversationResponseMenu = new ResponsesEvent();
        }

        [Serializable]
        public class QuestEvents
        {
            public StringEvent onQuestStateChange = new StringEvent();
        }

        public ConversationEvents conversationEvents = new ConversationEvents();
        public QuestEvents questEvents = new QuestEvents();

        public void OnConversationStart(Transform actor) => conversationEvents.onConversationStart.Invoke(actor);
        public void OnConversationEnd(Transform actor) => conversationEvents.onConversationEnd.Invoke(actor);
        public void OnConversationCancelled(Transform actor) => conversationEvents.onConversationCancelled.Invoke(actor);
        public void OnConversationLine(Subtitle subtitle) => conversationEvents.onConversationLine.Invoke(subtitle);
        public void OnConversationLineEnd(Subtitle subtitle) => conversationEvents.onConversationLineEnd.Invoke(subtitle);
        public void OnConversationLineShowContinueButton(Subtitle subtitle) => conversationEvents.onConversationLineShowContinueButton.Invoke(subtitle);
        public void OnConversationResponseMenu(Response[] responses) => conversationEvents.onConversationResponseMenu.Invoke(responses);
        public void OnQuestStateChange(string questName) => questEvents.onQuestStateChange.Invoke(questName);
    }
}
