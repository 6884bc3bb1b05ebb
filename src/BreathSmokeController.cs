/*
 * Plays or pauses a character's breath particle effect based on dialogue state, whether the audio
 * controller reports being indoors, the intro flag and per-object switches, and destroys itself
 * outside the SeasonsGreetings campaign. OnEnable subscribes to indoor changes, game load and
 * conversation start and end, then registers the controller under characterName with
 * CharacterManager, waiting by coroutine if the manager does not exist yet. Refresh and the two
 * conversation handlers check their stop rules before their start rules. AllowEffect and
 * DisallowEffect set a shared flag; while it is false, Refresh only pauses and clears. When
 * isPlayer is set, the controller also publishes itself on PlayerManager so trigger volumes can
 * change ActivateInside.
 */
using Lanmevia;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;

public class BreathSmokeController : MonoBehaviour
{
    [SerializeField] private ParticleSystem particleSystem;
    [SerializeField] private bool ActiveDuringConversations = true;
    [SerializeField] private bool DisableAfterConversations = true;
    [SerializeField] private bool DisableInside = true;
    [SerializeField] private bool ActivateOutside;
    public bool ActivateInside;
    [SerializeField] private string characterName = string.Empty;
    [SerializeField] private bool isPlayer;

    private bool isEffectAllowed = true;


    private void OnValidate()
    {
        if (string.IsNullOrEmpty(characterName))
        {
            // Passing true also searches inactive parents, so the name fills in even while the
            // character is disabled; it is only set when the field was left empty.
            Character speaker = GetComponentInParent<Character>(true);
            if (speaker != null)
            {
                characterName = speaker.name;
            }
        }
    }

    void Awake()
    {
        if (GameManager.CurrentCampaign != Campaign.SeasonsGreetings)
        {
            Destroy(gameObject);
            return;
        }
    }

    private void OnEnable()
    {
        AudioControllerFMOD.OnIsInsideChanged += Refresh;
        GameManager.OnGameLoaded += Refresh;
        DialogueManager.Events.conversationEvents.onConversationStart.AddListener(OnConversationStarted);
        DialogueManager.Events.conversationEvents.onConversationEnd.AddListener(OnConversationEnded);
        if (isPlayer)
        {
            PlayerManager.Instance.PlayerBreathEffect = this;
        }
        Refresh();
        RegisterSelf();
    }

    private void RegisterSelf()
    {
        if (CharacterManager.HasInstance)
        {
            CharacterManager.Instance.CharacterSmokeControllers.Add(characterName, this);
            return;
        }

        // When the manager does not exist yet, the coroutine checks every frame through WaitUntil
        // and registers once it appears.
        StartCoroutine(RegisterWaitForInstance());
    }

    private IEnumerator RegisterWaitForInstance()
    {
        yield return new WaitUntil(() => CharacterManager.HasInstance);

        CharacterManager.Instance.CharacterSmokeControllers.Add(characterName, this);
    }

    private void UnregisterSelf()
    {
        if (CharacterManager.HasInstance == true)
        {
            CharacterManager.Instance.CharacterSmokeControllers.Remove(characterName);
        }
    }

    public void AllowEffect()
    {
        isEffectAllowed = true;
        Refresh();
    }

    public void DisallowEffect()
    {
        isEffectAllowed = false;
        Refresh();
    }

    private void OnDisable()
    {
        AudioControllerFMOD.OnIsInsideChanged -= Refresh;
        GameManager.OnGameLoaded -= Refresh;
        DialogueManager.Events.conversationEvents.onConversationStart.RemoveListener(OnConversationStarted);
        DialogueManager.Events.conversationEvents.onConversationEnd.RemoveListener(OnConversationEnded);
        // Unregistration is skipped while the application is quitting or the game is returning to
        // the menu.
        if (Singleton<GameManager>.applicationIsQuitting == false && GameManager.IsQuittingToMenu == false)
        {
            UnregisterSelf();
        }
    }

    private void OnConversationStarted(Transform arg0)
    {
        // Stop rules come first: the intro, a DisableAfterConversations object with no
        // conversation active, or being inside with DisableInside set and ActivateInside clear.
        if (GameManager.IsIntroActive || (DisableAfterConversations && DialogueManager.IsConversationActive == false) || (DisableInside && AudioControllerFMOD.IsInside && ActivateInside == false))
        {
            StopEffect();
            return;
        }
        if ((ActiveDuringConversations && DialogueManager.IsConversationActive) || (ActivateInside && AudioControllerFMOD.IsInside) || (ActivateOutside && !AudioControllerFMOD.IsInside))
        {
            StartEffect();
        }
    }

    private void OnConversationEnded(Transform arg0)
    {
        isEffectAllowed = true;
        // isEffectAllowed is reset before anything else. The start check below has no return
        // before it, so it can restart what this stop just paused: with DisableAfterConversations
        // and ActivateOutside set and the player outside, the effect stops and then plays again.
        if (GameManager.IsIntroActive || DisableAfterConversations || (DisableInside && AudioControllerFMOD.IsInside && ActivateInside == false))
        {
            StopEffect();
        }
        if ((ActivateInside && AudioControllerFMOD.IsInside) || (ActivateOutside && !AudioControllerFMOD.IsInside))
        {
            StartEffect();
        }
    }

    public void RefreshIfDisabled()
    {
        //Refresh if inactive to keep playing outside once player stops playing inside
        if (!particleSystem.isPlaying)
        {
            Refresh();
        }
    }

    public void Refresh()  
    {
        // While the effect is allowed, any stop rule wins over every start rule; if neither
        // matches, the current play state is left as it is.
        if (isEffectAllowed == true)
        {
            if (GameManager.IsIntroActive || (DisableInside && AudioControllerFMOD.IsInside && ActivateInside == false))
            {
                StopEffect();
                return;
            }
            //should only start effects after disables
            if ((ActiveDuringConversations && DialogueManager.IsConversationActive)
               || (ActivateInside && AudioControllerFMOD.IsInside)
               || (ActivateOutside && !AudioControllerFMOD.IsInside))
            {
                StartEffect();
                return;
            }
        }
        else if(particleSystem.isPlaying)
        {
            particleSystem.Pause(withChildren: false);
            particleSystem.Clear(withChildren: false);
        }
    }
    private void StartEffect()
    {
        // A paused system is not playing, so Play resumes it after StopEffect.
        if (particleSystem.isPlaying == false)
        {
            particleSystem.Play(withChildren: false);
        }
    }

    private void StopEffect()
    {
        // Pause followed by Clear freezes emission and removes live particles at once; the
        // isPaused check keeps this from repeating on every call.
        if (particleSystem.isPaused == false)
        {
            particleSystem.Pause(withChildren: false);
            particleSystem.Clear(withChildren: false);
        }
    }

    private void OnConversationStateChanged(Transform transform)
    {
        Refresh();
    }
}
