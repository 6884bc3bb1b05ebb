// Stand-in for the Dialogue System's Timeline support: the Start Conversation clip, which starts its
// conversation when the timeline reaches the clip (as the prologue's timeline does in its scene).
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace PixelCrushers.DialogueSystem
{
    public class StartConversationClip : PlayableAsset
    {
        public StartConversationBehaviour template = new StartConversationBehaviour();

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return ScriptPlayable<StartConversationBehaviour>.Create(graph, template);
        }
    }

    [Serializable]
    public class StartConversationBehaviour : PlayableBehaviour
    {
        public string conversation;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            DialogueManager.StartConversation(conversation);
        }
    }
}
