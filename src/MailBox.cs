/*
 * Controls a mailbox in the world. It shows the house number on front and back labels, and opens
 * and closes through an animator bool with a sound and UnityEvents. On enable it shows the minimap
 * icon if the player's pending deliveries include a non-package mail for this address. The
 * Animator and MailboxHandler are looked up on the same GameObject on first use and cached.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class Mailbox : MonoBehaviour
{
	private const string animatorKey_OpenClose = "Open";
	public Address Address;

	public EventReference OpenEventReference;
	public EventReference CloseEventReference;

	private MailboxHandler mMailBoxHandler;
    private MailboxHandler MailBoxHandler
    {
        get
        {
            // Unity's overloaded null check is also true for a destroyed component, which triggers
            // a new lookup.
            if( mMailBoxHandler == null )
            {
                mMailBoxHandler = GetComponent<MailboxHandler>();
            }
            return mMailBoxHandler;
        }
    }

    private Animator mAnimator;
    private Animator Animator
    {
        get
        {
            if( mAnimator == null )
            {
                mAnimator = GetComponent<Animator>();
            }
            return mAnimator;
        }
    }

    public TextMeshPro front;
    public TextMeshPro back;


	private bool m_isOpen = false;

    [Tooltip("Sprite object used to display this mailbox on the minimap.")]
    public SpriteRenderer mailboxIcon;

    public UnityEvent OnOpen = new UnityEvent();
    public UnityEvent OnClose = new UnityEvent();

    const string EVENT_OPEN  = "event:/various/mailbox/mailboxopen";
    const string EVENT_CLOSE = "event:/various/mailbox/mailboxclose";

    private void Awake()
    {
        
    }

    private void OnEnable()
    {
        // Does nothing while the application quits or the game returns to the menu.
        if (Lanmevia.Singleton<GameManager>.applicationIsQuitting == true || GameManager.IsQuittingToMenu == true)
        {
            return;
        }
        
        SetNumberLabel();
        Animator?.SetBool( "OutgoingEmpty", true );

        // Without an icon the delivery check is skipped, although the label and animator have
        // already been set.
        if (mailboxIcon == null || mailboxIcon.gameObject == null)
        {
            return;
        }

        if (PlayerManager.HasInstance && PlayerManager.Instance.DeliveryData != null && PlayerManager.Instance.DeliveryData.AddressesMailToDeliver != null)
        {
            foreach (Mail mail in PlayerManager.Instance.DeliveryData.AddressesMailToDeliver)
            {
                if (IsMailValid(mail))
                {
                    // Address == compares street and number, not references. Packages never light
                    // the icon, and this method only turns the icon on, never off.
                    if (this.Address == mail.Address && !mail.IsPackage)
                    {
                        mailboxIcon.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    private bool IsMailValid(Mail mail)
    {
        if(mail != null && mail.Address != null && this.Address != null)
        {
            return true;
        }

        return false;
    }

    private void OnValidate()
    {
        // OnValidate runs in the editor when inspector values change, so the labels follow edits
        // to Address without entering play mode.
        SetNumberLabel();
    }

    private void SetNumberLabel()
    {
        if (front != null && Address != null)
        {
            front.text = Address.Number.ToString();
        }

        if (back != null  && Address != null)
        {
            back.text = Address.Number.ToString();
        }
    }

    public bool IsOpen
    {
        get
        {
            return m_isOpen;
        }
    }

    public void UpdateAnimations()
    {
        Animator.SetBool( "OutgoingEmpty", true );
    }

    public void ToggleOpenClosed()
    {
        if (m_isOpen)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    public void Open()
    {
        // The guard turns repeated Open calls into no-ops, so the sound and OnOpen fire only when
        // the state actually changes.
        if (!m_isOpen)
        {
            m_isOpen = true;

            Animator.SetBool(animatorKey_OpenClose, m_isOpen);

            // Plays the fixed event path constants, not the OpenEventReference field.
            RuntimeManager.PlayOneShotAttached(EVENT_OPEN, gameObject);

            if (OnOpen != null)
            {
                OnOpen.Invoke();
            }
        }
    }

    public void Close()
    {
        // Like Open, this acts only on a real state change, so closing an already closed mailbox
        // plays no sound.
        if (m_isOpen)
        {
            m_isOpen = false;

            Animator.SetBool(animatorKey_OpenClose, m_isOpen);

            RuntimeManager.PlayOneShotAttached(EVENT_CLOSE, gameObject);

            if (OnClose != null)
            {
                OnClose.Invoke();
            }
        }
    }
}
