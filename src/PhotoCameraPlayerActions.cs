/*
 * Defines the photo camera controls: taking the camera out and putting it away, a focus axis built
 * from two directional actions, and taking a photo. It is built only through
 * CreateWithDefaultBindings. The overrides tag the five button actions with the photo camera group
 * and give each the same (0, 0) minimum-binding value, leaving the focus axis untagged.
 */
using InControl;

public class PhotoCameraPlayerActions : LakeActionSet
{
    public PlayerAction TakeOutPhotoCamera;
    public PlayerAction PutAwayPhotoCamera;
    public PlayerAction PhotoCameraFocusIn;
    public PlayerAction PhotoCameraFocusOut;
    public PlayerOneAxisAction PhotoCameraFocus;
    public PlayerAction TakePhoto;

    private PhotoCameraPlayerActions()
        : base("Photo Camera")
    {
        TakeOutPhotoCamera = CreatePlayerAction("Take Out Photo Camera");
        PutAwayPhotoCamera = CreatePlayerAction("Put Away Photo Camera");
        PhotoCameraFocusIn = CreatePlayerAction("Photo Camera Focus In");
        PhotoCameraFocusOut = CreatePlayerAction("Photo Camera Focus Out");
        // Focus out is the negative side, so W or left stick up gives a positive PhotoCameraFocus
        // value, and S or left stick down a negative one.
        PhotoCameraFocus = CreateOneAxisPlayerAction(PhotoCameraFocusOut, PhotoCameraFocusIn);
        TakePhoto = CreatePlayerAction("Take Photo");
    }

    public static PhotoCameraPlayerActions CreateWithDefaultBindings()
    {
        var playerActions = new PhotoCameraPlayerActions();
        playerActions.TakeOutPhotoCamera.AddDefaultBinding(InputControlType.Action4);
        playerActions.TakeOutPhotoCamera.AddDefaultBinding(Key.C);

        // Action4 and C are defaults of both take out and put away; put away also has ActionRight
        // and Escape as extra ways to leave.
        playerActions.PutAwayPhotoCamera.AddDefaultBinding(InputControlType.Action4);
        playerActions.PutAwayPhotoCamera.AddDefaultBinding(InputControlType.ActionRight);
        playerActions.PutAwayPhotoCamera.AddDefaultBinding(Key.C);
        playerActions.PutAwayPhotoCamera.AddDefaultBinding(Key.Escape);

        // Focus uses the left stick and W/S, the same defaults as vertical movement in
        // GhostBlastersPlayerActions.
        playerActions.PhotoCameraFocusIn.AddDefaultBinding(InputControlType.LeftStickUp);
        playerActions.PhotoCameraFocusIn.AddDefaultBinding(Key.W);
        playerActions.PhotoCameraFocusOut.AddDefaultBinding(InputControlType.LeftStickDown);
        playerActions.PhotoCameraFocusOut.AddDefaultBinding(Key.S);


        // ActionBottom and E are also the defaults of ContinueDialogueLine and PickupPackage.
        playerActions.TakePhoto.AddDefaultBinding(InputControlType.ActionBottom);
        playerActions.TakePhoto.AddDefaultBinding(Key.E);

        return playerActions;
    }

    public override void SetPlayerData()
    {
        TakeOutPhotoCamera.SetUserData(LakeExtensions.PlayerActionGroup.PhotoCamera);
        PutAwayPhotoCamera.SetUserData(LakeExtensions.PlayerActionGroup.PhotoCamera);
        PhotoCameraFocusIn.SetUserData(LakeExtensions.PlayerActionGroup.PhotoCamera);
        PhotoCameraFocusOut.SetUserData(LakeExtensions.PlayerActionGroup.PhotoCamera);
        TakePhoto.SetUserData(LakeExtensions.PlayerActionGroup.PhotoCamera);
    }

    public override void AssignMinRequiredBindings()
    {
        TakeOutPhotoCamera.SetMinRequiredBindings(0, 0);
        PutAwayPhotoCamera.SetMinRequiredBindings(0, 0);
        PhotoCameraFocusIn.SetMinRequiredBindings(0, 0);
        PhotoCameraFocusOut.SetMinRequiredBindings(0, 0);
        TakePhoto.SetMinRequiredBindings(0, 0);
    }
}
