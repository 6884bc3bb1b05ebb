/*
 * Handles the edge of the playable world through child trigger volumes. Each WorldEndTrigger
 * forwards a player's entry to the WorldEnd on its parent according to its type. Musing starts a
 * dialogue musing and hides its own trigger, Teleport moves the player back, and Reset shows the
 * musing trigger again. During the intro, the teleport runs a coroutine tied to a FlowHandler
 * transition instead of calling PlayerTeleport.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using PixelCrushers.DialogueSystem;
using Lanmevia;

public class WorldEnd : MonoBehaviour
{
    public Collider MusingTrigger;
    public PlayerTeleport Teleport;
    public Transform IntroBoundaryTeleport;
    public Collider ResetTrigger;
    [Tooltip("Optional: Instead of teleporting the trigger will act as a collider and block the player from going further.")]
    public bool isBlocking;
    public WorldEndTrigger TeleportWorldEndTrigger;
    public Transform TeleportTrigger;
    public Collider[] TeleportColliders;

    private Coroutine currentTeleportRoutine;

    [ConversationPopup(false)]
    public string musing_key = string.Empty;
    [Tooltip("Optional: use reset trigger to re-enable musing")]
    public bool UseResetTrigger = true;

    private float waitBetweenTeleports = 0.2f;

    private void OnEnable()
    {
        // Any inspector value of isBlocking is reset to false on each enable.
        isBlocking = false;
    }

    public void OnHitTeleport()
    {
        if (GameManager.IsIntroActive)
        {
            // While a teleport is in progress, further hits are ignored until the coroutine clears
            // the handle at its end.
            if (currentTeleportRoutine != null)
            {
                return;
            }
            currentTeleportRoutine = StartCoroutine(TeleportOurself());
        }
        else
        {
            Teleport.Teleport(true, true, true, true);
        }

        // Both teleport paths show the reset and musing triggers again, so the musing can fire on
        // the next approach.
        ResetTrigger?.gameObject.SetActive(true);
        MusingTrigger.gameObject.SetActive(true);
    }

    public void OnHitReset()
    {
        ResetTrigger?.gameObject.SetActive(true);
        MusingTrigger.gameObject.SetActive(true);
    }

    public void OnHitMusing()
    {
        CustomDialogueManager.StartMusing(musing_key);
        // Hiding the trigger makes the musing play once, until a teleport or a reset shows it
        // again.
        MusingTrigger.gameObject.SetActive(false);
    }

    private IEnumerator TeleportOurself()
    {
        // Freezes the player's body and vehicle input, requests a 0.6 transition and waits until
        // it reports enabled. It then moves the player to IntroBoundaryTeleport's pose, with a
        // waitBetweenTeleports pause on either side, before restoring control and reporting that
        // loading has finished.
        var playerRb = PlayerManager.Instance.ActivePlayer.GetComponent<Rigidbody>();
        playerRb.isKinematic = true;
        VehicleInputHandler.AllowInput = false;

        Debug.Log("Player hit world end trigger. WorldEnd calling FlowHandler.RequestTransition");
        GameManager.Instance.FlowHandler.RequestTransition(0.6f);
        yield return new WaitUntil(() => GameManager.Instance.FlowHandler.TransitionEnabled);
        yield return Yielders.Get(waitBetweenTeleports);

        PlayerManager.Instance.ActivePlayer.transform.position = IntroBoundaryTeleport.position;
        PlayerManager.Instance.ActivePlayer.transform.rotation = IntroBoundaryTeleport.transform.rotation;
        yield return Yielders.Get(waitBetweenTeleports);

        playerRb.isKinematic = false;
        VehicleInputHandler.AllowInput = true;

        Debug.Log("Finished teleport. Calling FlowHandler.StateFinishedLoading");
        GameManager.Instance.FlowHandler.StateFinishedLoading("");
        currentTeleportRoutine = null;
    }
}

[RequireComponent(typeof(Collider))]
public class WorldEndTrigger : MonoBehaviour
{
    public enum Type
    {
        Musing,
        Teleport,
        Reset
    }

    public Type type = Type.Musing;


    private const string PLAYER_TAG = "Player";

    private WorldEnd _worldEndScript;
    private Collider _collider;
    private WorldEnd WorldEndScript
    {
        get
        {
            if (_worldEndScript == null)
            {
                // The owning WorldEnd must sit on this object's direct parent.
                _worldEndScript = transform.parent.GetComponent<WorldEnd>();
            }

            return _worldEndScript;
        }
    }

    private Collider Collider
    {
        get
        {
            if (_collider == null)
            {
                _collider = GetComponent<Collider>();
            }

            return _collider;
        }
    }

    void OnEnable()
    {
        // Forces the collider into a trigger, so OnTriggerEnter fires instead of the collider
        // blocking the player.
        if(!Collider.isTrigger)
        {
            Collider.isTrigger = true;
        }
    }
    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag(PLAYER_TAG))
        {
            // Outside the intro any Player-tagged collider counts; during the intro only the
            // active player object does. Any type other than Musing or Teleport is treated as
            // Reset.
            if(GameManager.IsIntroActive == false || other.gameObject == PlayerManager.Instance.ActivePlayer)
            {
                if(type == Type.Musing)
                {
                    WorldEndScript.OnHitMusing();
                }
                else if(type == Type.Teleport)
                {
                    WorldEndScript.OnHitTeleport();
                }
                else
                {
                    WorldEndScript.OnHitReset();
                }
            }
        }
    }
}
