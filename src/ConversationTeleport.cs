/*
 * Exposes the dialogue key of a sibling ConversationHandler alongside teleport target references,
 * and adds itself to the static PublisherMenu.Teleports list whenever it is enabled. The handler
 * is looked up on first access and cached. The key is copied into a local field each time
 * Conversation is read.
 */
using System;
    using Cinemachine;
    using UnityEngine;
    
    public class ConversationTeleport : MonoBehaviour
    {
        private ConversationHandler _conversationHandler;
        public int Day = 1;
        string _conversation = string.Empty;
        public bool isExterior = true;
    
        public Transform playerInteractableLocation;
        public Transform vehicleParkedLocation;
        public WorldTransition WorldTransition;
        public InteractableDoor InteriorTransition;

        public ConversationHandler ConversationHandler
        {
            get
            {
                if (_conversationHandler == null)
                    _conversationHandler = GetComponent<ConversationHandler>();

                return _conversationHandler;
            }
        }

        public string Conversation
        {
            get
            {
                // When no handler is found, the getter keeps returning the last key it copied,
                // which starts as an empty string.
                if (ConversationHandler != null && _conversation != ConversationHandler.DialogueKey)
                    _conversation = ConversationHandler.DialogueKey;

                return _conversation;
            }
        }

        bool IsInterior => !isExterior;

        public void OnEnable()
        {
            RegisterSelf();
        }

        public void RegisterSelf()
        {
            // The Contains check keeps one entry per instance, because OnEnable runs again after
            // each disable and re-enable.
            if(!PublisherMenu.Teleports.Contains(this))
                PublisherMenu.Teleports.Add(this);
        }
    }
