// Stand-in for the PixelCrushers Dialogue System conversation runtime (ConversationModel, ConversationState,
// ConversationController, ConversationView, Subtitle, Response, CharacterInfo): shows each entry, runs its userScript,
// offers the responses whose Conditions are true, follows the chosen link, and tells participants via SendMessage.
// Of an entry's Sequence only the SendMessage command is run (when the line starts).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class FormattedText
    {
        public string text;
        public FormattedText(string text) { this.text = text ?? string.Empty; }
    }

    public class CharacterInfo
    {
        public int id;
        public string nameInDatabase;
        public Transform transform;
        public bool isPlayer;

        public CharacterInfo(int id, string nameInDatabase, Transform transform, bool isPlayer)
        {
            this.id = id;
            this.nameInDatabase = nameInDatabase;
            this.transform = transform;
            this.isPlayer = isPlayer;
        }

        /// <summary>
        /// Name gives the database name here, while in the Dialogue System CharacterInfo.Name is
        /// the display name, which differs when the actor has a Display Name field.
        /// </summary>
        public string Name => nameInDatabase;
        public bool IsPlayer => isPlayer;
    }

    public class Subtitle
    {
        public CharacterInfo speakerInfo;
        public CharacterInfo listenerInfo;
        public FormattedText formattedText;
        public string sequence;
        public DialogueEntry dialogueEntry;

        public Subtitle(CharacterInfo speakerInfo, CharacterInfo listenerInfo, FormattedText formattedText, string sequence, DialogueEntry dialogueEntry)
        {
            this.speakerInfo = speakerInfo;
            this.listenerInfo = listenerInfo;
            this.formattedText = formattedText;
            this.sequence = sequence ?? string.Empty;
            this.dialogueEntry = dialogueEntry;
        }
    }

    public class Response
    {
        public FormattedText formattedText;
        public DialogueEntry destinationEntry;
        public bool enabled;

        public Response(FormattedText formattedText, DialogueEntry destinationEntry, bool enabled = true)
        {
            this.formattedText = formattedText;
            this.destinationEntry = destinationEntry;
            this.enabled = enabled;
        }
    }

    /// <summary>One entry as shown: its subtitle and the responses whose conditions were true.</summary>
    public class ConversationState
    {
        public Subtitle subtitle;
        public Response[] npcResponses;
        public Response[] pcResponses;

        public ConversationState(Subtitle subtitle, Response[] npcResponses, Response[] pcResponses)
        {
            this.subtitle = subtitle;
            this.npcResponses = npcResponses;
            this.pcResponses = pcResponses;
        }

        public bool hasNPCResponse => npcResponses.Length > 0;
        public bool hasPCResponses => pcResponses.Length > 0;
        public bool HasPCResponses => hasPCResponses;
        public bool hasAnyResponses => hasNPCResponse || hasPCResponses;
        public Response firstNPCResponse => hasNPCResponse ? npcResponses[0] : null;
    }

    /// <summary>Turns database entries into states for one conversation.</summary>
    public class ConversationModel
    {
        private readonly DialogueDatabase database;
        internal CharacterInfo actorInfo { get; }
        internal CharacterInfo conversantInfo { get; }
        internal ConversationState firstState { get; }

        internal ConversationModel(DialogueDatabase database, string title, Transform actor, Transform conversant, int initialDialogueEntryID = -1)
        {
            this.database = database;
            var conversation = database.GetConversation(title);
            if (conversation == null) return;
            actorInfo = MakeCharacterInfo(conversation.ActorID, actor);
            conversantInfo = MakeCharacterInfo(conversation.ConversantID, conversant);
            var start = initialDialogueEntryID >= 0 ? conversation.GetDialogueEntry(initialDialogueEntryID) : null;
            if (start == null) start = conversation.GetFirstDialogueEntry();
            if (start != null) firstState = GetState(start);
        }

        /// <summary>Runs the entry's userScript, then evaluates each link's destination Conditions.</summary>
        public ConversationState GetState(DialogueEntry entry)
        {
            if (entry == null) return null;
            if (!string.IsNullOrEmpty(entry.userScript)) Lua.Run(entry.userScript);
            var npc = new List<Response>();
            var pc = new List<Response>();
            foreach (var link in entry.outgoingLinks)
            {
                var destination = database.GetDialogueEntry(link);
                if (destination == null || !Lua.IsTrue(destination.conditionsString)) continue;
                var response = new Response(new FormattedText(destination.responseButtonText), destination);
                if (GetCharacterInfo(destination.ActorID).isPlayer) pc.Add(response);
                else npc.Add(response);
            }
            var subtitle = new Subtitle(GetCharacterInfo(entry.ActorID), GetCharacterInfo(entry.ConversantID),
                new FormattedText(entry.subtitleText), entry.Sequence, entry);
            return new ConversationState(subtitle, npc.ToArray(), pc.ToArray());
        }

        /// <summary>The conversation's actor and conversant get the transforms passed to StartConversation.</summary>
        internal CharacterInfo GetCharacterInfo(int actorID)
        {
            if (actorInfo != null && actorID == actorInfo.id) return actorInfo;
            if (conversantInfo != null && actorID == conversantInfo.id) return conversantInfo;
            return MakeCharacterInfo(actorID, null);
        }

        private CharacterInfo MakeCharacterInfo(int actorID, Transform transform)
        {
            var actor = database.GetActor(actorID);
            return new CharacterInfo(actorID, actor != null ? actor.Name : string.Empty, transform, actor != null && actor.IsPlayer);
        }
    }

    /// <summary>Moves through a conversation's states; asks the view to show them.</summary>
    public class ConversationController
    {
        private readonly DialogueSystemController owner;
        public ConversationModel conversationModel { get; }
        public ConversationView conversationView { get; }
        public ConversationState currentState { get; private set; }
        public bool isActive { get; private set; }

        internal ConversationController(ConversationModel model, ConversationView view, DialogueSystemController owner)
        {
            conversationModel = model;
            conversationView = view;
            this.owner = owner;
        }

        internal void Start()
        {
            isActive = true;
            conversationView.Open(this, owner);
            conversationView.Inform("OnConversationStart", conversationModel.actorInfo.transform);
            GotoState(conversationModel.firstState);
        }

        public void GotoState(ConversationState state)
        {
            if (!isActive) return;
            if (state == null)
            {
                Close();
                return;
            }
            currentState = state;
            owner.CheckLuaWatchers(LuaWatchFrequency.EveryDialogueEntry);
            conversationView.StartSubtitle(state.subtitle, NeedsContinue(state.subtitle));
        }

        private bool NeedsContinue(Subtitle subtitle)
        {
            if (string.IsNullOrEmpty(subtitle.formattedText.text)) return false;
            switch (owner.displaySettings.subtitleSettings.continueButton)
            {
                case DisplaySettings.SubtitleSettings.ContinueButtonMode.Always: return true;
                case DisplaySettings.SubtitleSettings.ContinueButtonMode.NotForPC: return !subtitle.speakerInfo.isPlayer;
                // Any other mode ends the line without a continue button in this stub, while the
                // Dialogue System has further modes, such as Optional and NotBeforeResponseMenu,
                // that can show one.
                default: return false;
            }
        }

        /// <summary>NPC responses go first; otherwise the PC responses are offered (a single one plays by itself
        /// unless alwaysForceResponseMenu); with no response left the conversation ends.</summary>
        internal void OnFinishedSubtitle()
        {
            if (!isActive) return;
            var state = currentState;
            if (state.hasNPCResponse)
                GotoState(conversationModel.GetState(state.firstNPCResponse.destinationEntry));
            else if (state.pcResponses.Length == 1 && !owner.displaySettings.inputSettings.alwaysForceResponseMenu)
                OnSelectedResponse(state.pcResponses[0]);
            else if (state.hasPCResponses)
                conversationView.StartResponses(state.subtitle, state.pcResponses);
            else
                Close();
        }

        internal void OnSelectedResponse(Response response)
        {
            if (!isActive || response == null) return;
            GotoState(conversationModel.GetState(response.destinationEntry));
        }

        /// <summary>Chooses the first PC response of the current state.</summary>
        public void GotoFirstResponse()
        {
            if (!isActive || currentState == null || !currentState.hasPCResponses) return;
            if (conversationView.isShowingResponseMenu) conversationView.SelectResponse(currentState.pcResponses[0]);
            else OnSelectedResponse(currentState.pcResponses[0]);
        }

        public void Close()
        {
            if (!isActive) return;
            isActive = false;
            conversationView.Close();
            conversationView.Inform("OnConversationEnd", conversationModel.actorInfo.transform);
            owner.OnConversationClosed(this);
        }
    }

    /// <summary>
    /// Shows subtitles and response menus: each subtitle lasts its text length / subtitleCharsPerSecond (at least
    /// minSubtitleSeconds, real time) or waits for Continue; a blank line passes on the next frame.
    /// </summary>
    public class ConversationView : MonoBehaviour
    {
        /// <summary>Project-added: while true, subtitles do not time out.</summary>
        public static bool isGamePaused;
        /// <summary>Project-added: the game day, set by the time manager.</summary>
        public static int Day;
        /// <summary>Project-added: raised when the player skips a subtitle.</summary>
        public static event EventHandler SubtitleSkippedHandler;

        private static float subtitleTimeStarted;

        /// <summary>Project-added: restarts the current subtitle's clock (Time.realtimeSinceStartup based).</summary>
        public static void SetSubtitleTimeStarted(float time) => subtitleTimeStarted = time;

        private ConversationController controller;
        private DialogueSystemController owner;
        private Subtitle currentSubtitle;
        private Response[] currentResponses;
        private bool waitForContinue;
        private float subtitleDuration;
        private float responseMenuStarted;

        public bool isShowingResponseMenu => currentResponses != null;

        internal void Open(ConversationController controller, DialogueSystemController owner)
        {
            this.controller = controller;
            this.owner = owner;
            currentSubtitle = null;
            currentResponses = null;
            owner.dialogueUI?.Open();
        }

        internal void Close()
        {
            currentSubtitle = null;
            currentResponses = null;
            owner.dialogueUI?.Close();
        }

        /// <summary>Sends a dialogue message to the actor, the conversant and the Dialogue Manager object.</summary>
        internal void Inform(string message, object argument)
        {
            var targets = new List<GameObject>();
            var model = controller.conversationModel;
            foreach (var t in new[] { model.actorInfo.transform, model.conversantInfo.transform, owner.transform })
                if (t != null && !targets.Contains(t.gameObject)) targets.Add(t.gameObject);
            foreach (var target in targets) target.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
        }

        internal void StartSubtitle(Subtitle subtitle, bool waitForContinue)
        {
            currentResponses = null;
            currentSubtitle = subtitle;
            this.waitForContinue = waitForContinue;
            var text = subtitle.formattedText.text;
            var settings = owner.displaySettings.subtitleSettings;
            subtitleDuration = string.IsNullOrEmpty(text) ? 0 : Mathf.Max(settings.minSubtitleSeconds, text.Length / Mathf.Max(1, settings.subtitleCharsPerSecond));
            subtitleTimeStarted = Time.realtimeSinceStartup;
            var show = subtitle.speakerInfo.isPlayer ? settings.showPCSubtitlesDuringLine : settings.showNPCSubtitlesDuringLine;
            if (show && !string.IsNullOrEmpty(text)) owner.dialogueUI?.ShowSubtitle(subtitle);
            RunSequence(subtitle);
            Inform("OnConversationLine", subtitle);
            if (waitForContinue && currentSubtitle == subtitle)
            {
                if (owner.standardDialogueUI != null) owner.standardDialogueUI.IsShowingContinueButton = true;
                Inform("OnConversationLineShowContinueButton", subtitle);
            }
        }

        /// <summary>
        /// Runs the sequence's SendMessage(methodName, [arg], [subject]) commands at once (subject: speaker by default,
        /// listener, or an object's name); its other sequencer commands are not run.
        /// </summary>
        private static void RunSequence(Subtitle subtitle)
        {
            foreach (var command in subtitle.sequence.Split(';'))
            {
                var text = command.Trim();
                // A command with a time suffix such as "@2" or a "required" prefix fails these
                // checks and is skipped here, whereas the Dialogue System's sequencer runs it, the
                // timed one at its given time.
                if (!text.StartsWith("SendMessage(") || !text.EndsWith(")")) continue;
                // A fourth argument (broadcast) is ignored here and every comma splits arguments;
                // in the Dialogue System, broadcast also sends the message to the subject's
                // children.
                var args = text.Substring(12, text.Length - 13).Split(',');
                string Arg(int i) => i < args.Length ? args[i].Trim() : string.Empty;
                var subjectName = Arg(2);
                Transform subject = subjectName == "" || subjectName == "speaker" ? subtitle.speakerInfo.transform
                    : subjectName == "listener" ? subtitle.listenerInfo.transform
                    : GameObject.Find(subjectName)?.transform;
                if (subject == null) continue;
                if (Arg(1) == "") subject.SendMessage(Arg(0), SendMessageOptions.DontRequireReceiver);
                else subject.SendMessage(Arg(0), Arg(1), SendMessageOptions.DontRequireReceiver);
            }
        }

        internal void StartResponses(Subtitle subtitle, Response[] responses)
        {
            currentResponses = responses;
            responseMenuStarted = Time.realtimeSinceStartup;
            owner.dialogueUI?.ShowResponses(subtitle, responses, owner.displaySettings.GetResponseTimeout());
            Inform("OnConversationResponseMenu", responses);
        }

        /// <summary>Continue: ends a subtitle that waits for the continue button.</summary>
        internal void OnContinue()
        {
            if (currentSubtitle != null && currentResponses == null) FinishSubtitle();
        }

        /// <summary>The player skipped the current subtitle.</summary>
        public void OnCancelSubtitle()
        {
            if (currentSubtitle == null || currentResponses != null) return;
            SubtitleSkippedHandler?.Invoke(this, EventArgs.Empty);
            FinishSubtitle();
        }

        public void Skip() => OnCancelSubtitle();

        internal void SelectResponse(Response response)
        {
            if (currentResponses == null || response == null || !response.enabled) return;
            currentResponses = null;
            owner.dialogueUI?.HideResponses();
            controller.OnSelectedResponse(response);
        }

        private void FinishSubtitle()
        {
            var subtitle = currentSubtitle;
            currentSubtitle = null;
            if (owner.standardDialogueUI != null) owner.standardDialogueUI.IsShowingContinueButton = false;
            owner.dialogueUI?.HideSubtitle(subtitle);
            Inform("OnConversationLineEnd", subtitle);
            controller.OnFinishedSubtitle();
        }

        private void Update()
        {
            if (controller == null || !controller.isActive || owner.isPaused || isGamePaused) return;
            var input = owner.displaySettings.inputSettings;
            if (currentSubtitle != null && currentResponses == null)
            {
                if (input.cancel.isDown) OnCancelSubtitle();
                else if (!waitForContinue && Time.realtimeSinceStartup - subtitleTimeStarted >= subtitleDuration) FinishSubtitle();
            }
            else if (currentResponses != null)
            {
                if (input.cancelConversation.isDown)
                {
                    Inform("OnConversationCancelled", controller.conversationModel.actorInfo.transform);
                    controller.Close();
                }
                else if (input.responseTimeout > 0 && Time.realtimeSinceStartup - responseMenuStarted >= input.responseTimeout)
                {
                    // Only ChooseFirstResponse picks a response here and every other action ends
                    // the conversation, while the Dialogue System also has actions such as
                    // ChooseRandomResponse that choose one.
                    if (input.responseTimeoutAction == ResponseTimeoutAction.ChooseFirstResponse) SelectResponse(currentResponses[0]);
                    else controller.Close();
                }
            }
        }
    }
}
