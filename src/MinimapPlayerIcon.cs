using UnityEngine;

public class MinimapPlayerIcon : MinimapIcon 
{
	/// <summary>
	/// Cached on first use by the Waypoint and Follow properties.
	/// </summary>
	private MinimapWaypoint mWaypoint;
	private FollowObject mFollow;

	/// <summary>
	/// Get the corresponding game object for the vehicle the player is in.
	/// </summary>
	public GameObject Vehicle
	{
		get {
			if(PlayerManager.HasInstance) {
				// Returns null when no PlayerManager exists, so the follow target is cleared
				// instead of throwing.
				return PlayerManager.Instance.Vehicle.gameObject;
            } else {
                return null;
            }
		}
	}

	/// <summary>
	/// Get the corresponding game object the player driving the vehicle.
	/// </summary>
	public GameObject Player
	{
		get {
			if(PlayerManager.HasInstance) {
				return PlayerManager.Instance.PlayerController.gameObject;
            } else {
                return null;
            }
        }
	}

	/// <summary>
	/// Cache reference the player waypoint object
	/// </summary>
	private MinimapWaypoint Waypoint
	{
		get {
			if(mWaypoint == null)
			{
				mWaypoint = GetComponent<MinimapWaypoint>();
			}

			return mWaypoint;
		}
    }

	/// <summary>
	/// Cache reference the follow component
	/// </summary>
	/// <value>The follow.</value>
	private FollowObject Follow
	{
		get {
			if(mFollow == null)
			{
				mFollow = GetComponent<FollowObject>();
			}

			return mFollow;
		}
	}

    /// <summary>
    /// Does not call the base, because its own SetState subscription replaces the base one and
    /// adding both would register it twice.
    /// </summary>
    public override void OnEnable() 
	{
        WorldTransition.OnTransition += SetState;
		// After a new day or a load, no transition event fires, so the icon state is read from
		// GameManager instead.
		GameTimer.OnNextDay += UpdateState;
		GameManager.OnGameLoaded += UpdateState;
    }

	public override void OnDisable() 
	{
        WorldTransition.OnTransition -= SetState;
		GameTimer.OnNextDay -= UpdateState;
		GameManager.OnGameLoaded -= UpdateState;
    }

	private void UpdateState()
	{
        SetState(GameManager.Instance.playerIsOnFoot);
    }

    /// <summary>
    /// Matches the OnNextDay signature; its arguments are not needed to work out the state.
    /// </summary>
    private void UpdateState(int i, bool b)
	{
        SetState(GameManager.Instance.playerIsOnFoot);
    }

    public override void SetState(bool transitioningToPlayer)
    {
        if (transitioningToPlayer)
        {
            Image.sprite = PlayerStateSprite;
			// The follow component is optional; without it only the sprite changes.
			if(Follow != null)
			{
				Follow.Object = Player;
			}
        }
        else
        {
            Image.sprite = VehicleStateSprite;
            if (Follow != null)
            {
                // The marker follows the vehicle while driving and the player's body on foot.
                Follow.Object = Vehicle;
            }
        }
    }
}
