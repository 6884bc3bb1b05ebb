/*
 * Tracks how long no conversation has been active. When Action1 is released after more than half a
 * second of that, it searches objects tagged "InteractableCharacter" that carry an Interactable
 * component for the nearest one within 1.5 units of this transform.
 */
using UnityEngine;
using InControl;


public class PlayerAndInteractablesManager : MonoBehaviour
{
    public GameObject[] Characters;
    float conversationDelay;
    const float MIN_TIME_FOR_NEXT_CONVERSATION = 0.5f;

    void Update()
    {

        if (CustomDialogueManager.IsConversationActive == false)
        {
            conversationDelay += Time.deltaTime;
        }
        else
        {
            // The delay restarts at zero during a conversation, so the half-second wait counts
            // from the moment it ends.
            conversationDelay = 0.0f;
        }
        if (InControl.InputManager.ActiveDevice.Action1.WasReleased && conversationDelay > MIN_TIME_FOR_NEXT_CONVERSATION)
        {
            

            if(CustomDialogueManager.IsConversationActive == false)
            {
                Characters = GameObject.FindGameObjectsWithTag("InteractableCharacter");
                // 1.5 acts as the reach limit. A character at 1.5 units or farther never becomes
                // the result.
                float intMin = 1.5f;
                float val = intMin;
                GameObject result = null;

                for (int i = 0; i < Characters.Length; ++i)
                {
                    if (Characters[i].GetComponent<Interactable>())
                    {
                        val = (float)Vector3.Distance(transform.position, Characters[i].transform.position);
                        if (val < intMin)
                        {
                            result = Characters[i];
                            intMin = val;
                        }
                    }
                }

                // The tag search is repeated on each press, so the field holds no array between
                // presses.
                Characters = null;
            }
        }
    }
}
