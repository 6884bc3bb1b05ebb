// Dialogue, NPCs and events and the dialogue-script functions the managers register.
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

public class DialogueTests : GameTest
{
    // ---- talk to an NPC

    /// <summary>
    /// Beth Parker at her house (Residentials): Interact starts her conversation and the chosen
    /// answer's script runs; her reply's script adds five minutes to the clock (TimeManager's
    /// AddTime). Talking to her again without stepping away: a press while the screen
    /// is still black from the end (the fade's flag already down) is let go and leaves the player
    /// free; once the screen is clear, Interact starts her conversation again.
    /// </summary>
    [Fact]
    public void InteractingWithAnNpcStartsItsConversationOffersTheChoicesAndFollowsTheChosenOne()
    {
        StartOnFoot();
        ConversationHandler beth = GameObject.Find("Beth Parker").GetComponent<ConversationHandler>();
        PlayerManager.Instance.PlayerController.transform.position = beth.transform.position + new Vector3(0f, 0f, 1f);
        Engine.Run(5);

        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => DialogueManager.isConversationActive, 300));
        Assert.Same(beth, ConversationManager.Instance.ActiveConversation);
        Assert.True(Scenes.RunUntil(() => DialogueManager.currentConversationState.subtitle.formattedText.text == "Morning! Anything for me today?", 60));
        // Her conversation cameras have taken over from the player's, opening on the medium shot.
        Assert.Same(beth.ConversationCameraController.Clearshot, Brain.ActiveVirtualCamera);
        Assert.Same(beth.ConversationCameraController.Mediumshot, beth.ConversationCameraController.Clearshot.LiveChild);
        Assert.True(Scenes.RunUntil(() => DialogueManager.conversationView.isShowingResponseMenu, 600));
        ChooseResponse("Ask about her eyes");
        Lanmevia.GameTime clock = TimeManager.Instance.Timer.GameTime;
        int minutes = 0;
        Assert.True(Scenes.RunUntil(() =>
        {
            if (DialogueManager.currentConversationState.subtitle.formattedText.text == "Better, thank you for asking.")
                return true;
            minutes = clock.Hour * 60 + clock.Minute;
            return false;
        }, 600));
        Assert.Equal(minutes + 5, clock.Hour * 60 + clock.Minute);
        Assert.True(Scenes.RunUntil(() => !DialogueManager.isConversationActive, 900));

        Assert.True(DialogueLua.GetVariable("BethParker.DiscussedGlaucoma").asBool);
        Assert.True(Scenes.RunUntil(() => Brain.ActiveVirtualCamera == GameManager.Instance.PlayerCamera, 300));

        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => CameraManager.Instance.CameraFade.alpha == 0f && !CameraManager.Instance.IsFadeActive, 300));
        Assert.False(PlayerManager.Instance.PlayerController.Rigidbody.isKinematic);
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => DialogueManager.isConversationActive && DialogueManager.conversationView.isShowingResponseMenu, 900));
        ChooseResponse("Move on");
        Assert.True(Scenes.RunUntil(() => !DialogueManager.isConversationActive, 900));
        Assert.False(DialogueLua.GetVariable("BethParker.DiscussedGlaucoma").asBool);
    }

    // ---- dialogue-script functions

    /// <summary>
    /// The world's door manager answers its script functions; quitting to the menu takes it away
    /// and its functions with it.
    /// </summary>
    [Fact]
    public void ScriptFunctionsActWhileTheirOwnerLivesAndAreUnregisteredWhenItGoes()
    {
        Assert.True(Scenes.LoadWorld());

        Lua.Run("SetInteriorSimple()");
        Assert.True(AudioControllerFMOD.IsInside);
        Lua.Run("SetExteriorSimple()");
        Assert.False(AudioControllerFMOD.IsInside);

        Assert.True(Scenes.RunUntil(() => GameManager.IsPauseAllowed && !CameraManager.Instance.IsFadeActive, 600));
        Press(KeyCode.Escape);
        GameManager.Instance.PauseMenu.transform.Find("Quit To Menu Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        GameManager.Instance.PopupConfirmQuit.transform.Find("Confirm Quit Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal(Scenes.MainMenu, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Lua.Run("SetInteriorSimple()");
        Assert.False(AudioControllerFMOD.IsInside);
    }

    // ---- musings and dialogue triggers

    /// <summary>
    /// The road out of Bear Creek holds a musing for the truck (DialogueTriggerVehicle): driving
    /// into it on a story day, past the first ride's weather forecast, starts the musing, which
    /// then ends by itself.
    /// </summary>
    [Fact]
    public void DrivingIntoAMusingTriggerWhoseConditionsHoldStartsTheMusing()
    {
        StartOnFoot();
        EnterTruck();

        Input.SetKey(KeyCode.W, true);
        Assert.True(Scenes.RunUntil(() => DialogueManager.currentConversationState?.subtitle.formattedText.text == "What a view.", 600));
        Input.SetKey(KeyCode.W, false);
        Assert.InRange(Truck.position.z, Scenes.RoadMusingPosition.z - 6f, Scenes.RoadMusingPosition.z + 6f);
        Assert.True(CustomDialogueManager.IsPlayingMusing);

        Assert.True(Scenes.RunUntil(() => !DialogueManager.isConversationActive, 300));
        Assert.False(CustomDialogueManager.IsPlayingMusing);
    }

    [Fact]
    public void MusingTriggerWhoseConditionFailsStaysSilent()
    {
        StartOnFoot();
        DialogueLua.SetVariable("MeredithWeiss.HasPhotoCamera", true);
        EnterTruck();

        Input.SetKey(KeyCode.W, true);
        Assert.True(Scenes.RunUntil(() => Truck.position.z > Scenes.RoadMusingPosition.z + 6f, 600));
        Input.SetKey(KeyCode.W, false);

        Assert.False(DialogueManager.isConversationActive);
    }

    /// <summary>
    /// The lake view's DialogueTrigger holds its musing for the road: walking into it stays
    /// silent, driving the truck into it on a story day starts the musing as a bark.
    /// </summary>
    [Fact]
    public void TheLakeViewMusingStaysSilentOnFootAndBarksWhenTheTruckDrivesIn()
    {
        StartOnFoot();
        Transform player = PlayerManager.Instance.PlayerController.transform;

        player.position = Scenes.LakeViewPosition;
        Engine.Run(5);
        Assert.False(DialogueManager.isConversationActive);

        EnterTruck();
        // The first ride's weather forecast plays out first.
        Assert.True(Scenes.RunUntil(() => !DialogueManager.isConversationActive, 600));
        Truck.position = Scenes.LakeViewPosition;
        Engine.Run(5);

        Assert.True(CustomDialogueManager.IsPlayingMusing);
        Assert.Equal("What a view.", DialogueManager.currentConversationState.subtitle.formattedText.text);
    }

    /// <summary>
    /// The world's sound manager and date text answer their script functions: a global sound
    /// parameter is set, and the date shows over black, then fades away.
    /// </summary>
    [Fact]
    public void DialogueScriptsSetASoundParameterAndShowTheDateOverBlack()
    {
        Assert.True(Scenes.LoadWorld());
        DialogueFadeText date = Object.FindObjectOfType<DialogueFadeText>();

        Lua.Run("SetGlobalParameter(\"Music Intensity\", 0.5)");
        Lua.Run("ShowDateTimeText(\"Tuesday, 7:00\")");

        Assert.Equal(0.5f, AudioManager.GetGlobalParameter("Music Intensity"));
        Assert.Equal("Tuesday, 7:00", date.Text.text);
        Assert.True(Scenes.RunUntil(() => date.Image.color.a > 0.99f && date.Text.color.a > 0.99f, 300));
        Assert.True(Scenes.RunUntil(() => date.Image.color.a < 0.01f, 600));
    }

    // ---- story NPCs

    /// <summary>
    /// Scripts route the Diner's story NPC to the place behind the bar, where she walks, and mark
    /// her on the map and minimap with a quest icon.
    /// </summary>
    [Fact]
    public void DialogueScriptsRouteAStoryNpcToTheNamedPlaceAndMarkHerWithAQuestIcon()
    {
        Assert.True(Scenes.LoadWorld());
        Transform kay = Kay.transform;

        Lua.Run("RouteCharacter(\"Kay Evans\", \"Diner - Maureen Behind Bar Spot\")");
        Assert.True(Scenes.RunUntil(() => Vector3.Distance(kay.position, Scenes.DinerBarSpotPosition) < 0.2f, 900));

        Lua.Run("AddQuestIcon(\"Breakfast\", \"Kay Evans\", \"Quest\")");
        GameObject icon = GameObject.Find("Quest Icon Minimap - Breakfast");
        Assert.Equal(new Vector3(kay.position.x, 500f, kay.position.z), icon.transform.position);
        Assert.Equal("Quest", icon.GetComponent<SpriteRenderer>().sprite.texture.name);
    }

    [Fact]
    public void ADialogueScriptTeleportsACharacterToTheNamedPlace()
    {
        Assert.True(Scenes.LoadWorld());

        Lua.Run("TeleportCharacter(\"Kay Evans\", \"Diner - Maureen Behind Bar Spot\")");

        Assert.Equal(Scenes.DinerBarSpotPosition, Kay.transform.position);
        Assert.Equal(90f, Kay.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void DialogueScriptsPutAHeldObjectInAStoryNpcsHandAndTakeItAway()
    {
        Assert.True(Scenes.LoadWorld());
        CharacterObjectHolder hand = Kay.transform.Find("Hand").GetComponent<CharacterObjectHolder>();

        Lua.Run("AddObjectToCharacter(\"Coffee Cup\", \"Kay Evans\", 0)");
        Assert.NotNull(hand.Object);
        Assert.Same(hand.transform, hand.Object.transform.parent);
        Assert.True(hand.Object.gameObject.activeInHierarchy);
        CharacterObject held = hand.Object;

        Lua.Run("RemoveObjectFromCharacter(\"Coffee Cup\", \"Kay Evans\")");
        Assert.Null(hand.Object);
        // Back in the object pool: hidden and off her hand.
        Assert.False(held.gameObject.activeSelf);
        Assert.NotSame(hand.transform, held.transform.parent);
    }

    /// <summary>
    /// Her walk cycle: through the door (no stop there) to the booth, where she sits; when her
    /// time there is up she leaves the pose and walks on to the counter and its pose.
    /// </summary>
    [Fact]
    public void AStoryNpcWalksItsCycleAndTakesThePoseOfEachWalkPointForItsTime()
    {
        Assert.True(Scenes.LoadWorld());
        Animator animator = KaysModel.GetComponent<Animator>();

        Lua.Run("EnableNPCBehaviour(\"Kay Evans\")");

        Assert.True(Scenes.RunUntil(() => animator.GetBool("Sitting"), 900));
        Assert.True(Vector3.Distance(Kay.transform.position, Scenes.DinerBoothPosition) < 0.2f);
        Assert.Equal(NewNPCState.OnWalkPoint, Kay.GetComponent<NPCBehaviour>().State);
        Assert.False(animator.GetBool("Walking"));

        Assert.True(Scenes.RunUntil(() => animator.GetBool("Checking"), 900));
        Assert.False(animator.GetBool("Sitting"));
        Assert.True(Vector3.Distance(Kay.transform.position, Scenes.KayEvansPosition) < 0.2f);
    }

    [Fact]
    public void ARoutedStoryNpcPlaysHerQueuedActionOnArrivalForItsTime()
    {
        Assert.True(Scenes.LoadWorld());
        Animator animator = KaysModel.GetComponent<Animator>();
        Lua.Run("EnableNPCBehaviour(\"Kay Evans\")");
        Assert.Equal(NewNPCState.Walking, Kay.GetComponent<NPCBehaviour>().State);

        Lua.Run("RouteCharacterWithAction(\"Kay Evans\", \"Diner - Maureen Behind Bar Spot\", \"Cleaning\", 2)");

        Assert.True(Scenes.RunUntil(() => animator.GetBool("Cleaning"), 900));
        Assert.True(Vector3.Distance(Kay.transform.position, Scenes.DinerBarSpotPosition) < 0.2f);
        Assert.False(animator.GetBool("Sitting"));
        // Two seconds on, the action ends.
        Assert.True(Scenes.RunUntil(() => !animator.GetBool("Cleaning"), 300));
    }

    [Fact]
    public void ADialogueScriptDressesAStoryNpcInTheOutfitOfTheGivenIndex()
    {
        Assert.True(Scenes.LoadWorld());
        SkinnedMeshRenderer body = KaysModel.GetComponent<SkinnedMeshRenderer>();
        Material skin = body.sharedMaterials[0];

        Lua.Run("SetCharacterOutfit(\"Kay Evans\", 1)");

        Assert.Same(skin, body.sharedMaterials[0]);
        Assert.Same(Outfits[1], body.sharedMaterials[1]);
    }

    [Fact]
    public void AnOutfitIndexPastTheClothesFallsBackToTheFirstOutfit()
    {
        Assert.True(Scenes.LoadWorld());
        SkinnedMeshRenderer body = KaysModel.GetComponent<SkinnedMeshRenderer>();

        Lua.Run("SetCharacterOutfit(\"Kay Evans\", 5)");

        Assert.Same(Outfits[0], body.sharedMaterials[1]);
    }

    [Fact]
    public void ADialogueScriptSwitchesAStoryNpcsAnimatorController()
    {
        Assert.True(Scenes.LoadWorld());
        RuntimeAnimatorController[] controllers = KaysModel.GetComponent<CharacterAnimatorController>().AnimatorControllers;

        Lua.Run("SetAnimator(\"Kay Evans\", 1)");

        Assert.Same(controllers[1], KaysModel.GetComponent<Animator>().runtimeAnimatorController);
    }

    [Fact]
    public void ADialogueScriptTurnsAStoryNpcsHeadLookOffAndOnAgain()
    {
        Assert.True(Scenes.LoadWorld());
        HeadLookController head = KaysModel.GetComponent<HeadLookController>();
        Engine.Run(3);
        Assert.Equal(Scenes.MenuBoardPosition, head.target);

        Lua.Run("SetHeadLookAt(\"Kay Evans\", false)");
        Engine.Run(3);
        Assert.Equal(Vector3.zero, head.target);

        Lua.Run("SetHeadLookAt(\"Kay Evans\", true)");
        Engine.Run(3);
        Assert.Equal(Scenes.MenuBoardPosition, head.target);
    }

    // ---- special and evening events

    /// <summary>
    /// Day 9, whose morning offers two events, picked in the developer window: the night's
    /// transition leads the day's flow into its morning, whose chosen event starts under the
    /// camera's fade.
    /// </summary>
    [Fact]
    public void TheMorningEventMenuOffersTheDaysEventsAsCardsAndStartsTheChosenOne()
    {
        SkipToDayTwo();
        SpecialEvent diner = SpecialEventNamed("Event Diner Breakfast"), lake = SpecialEventNamed("Event Lake Fishing");
        OpenDeveloperWindow("Time");
        GUI.SimulateClick("9");
        Engine.Step();

        Assert.True(Scenes.RunUntil(() => Object.FindObjectsOfType<EventDisplayScript>().Length == 2, 900));
        Assert.Equal((9, FlowHandler.State.MorningEvent), (TimeManager.Instance.Timer.GameTime.Day, GameManager.Instance.FlowHandler.CurrentState));
        EventDisplayScript fishing = System.Array.Find(Object.FindObjectsOfType<EventDisplayScript>(), card => card.Description.text == "Fishing at the lake");
        Vector3 start = PlayerManager.Instance.ActivePlayer.transform.position;
        fishing.SelectionButton.onClick.Invoke();

        Assert.True(Scenes.RunUntil(() => lake.EventParts[0].activeSelf, 600));
        Assert.Equal(1f, CameraManager.Instance.CameraFade.alpha);
        Assert.False(diner.gameObject.activeSelf);
        Assert.Equal(SpecialEventHandler.EventTypes.MorningEvent, SpecialEventHandler.CurrentEventType);
        // The fade then lifts on the event, which plays its conversation; at its end the day goes
        // on, with the player back where the event found her.
        Assert.True(Scenes.RunUntil(() => CameraManager.Instance.CameraFade.alpha == 0f, 120));
        Assert.True(Scenes.RunUntil(() => DialogueManager.currentConversationState?.subtitle.formattedText.text == "Not a bite.", 600));
        Assert.True(Scenes.RunUntil(() => GameManager.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday, 900));
        Assert.Equal(start, PlayerManager.Instance.ActivePlayer.transform.position);
        // The ended part no longer listens for an end of the event's current part.
        Assert.Null(SpecialEvent.OnEndCurrentPart);
    }

    [Fact]
    public void AMorningWithoutAValidEventGoesOnToTheWorkday()
    {
        Assert.True(Scenes.LoadWorld());
        GameManager.Instance.FlowHandler.Continue(FlowHandler.State.MorningEvent);

        Assert.True(Scenes.RunUntil(() => GameManager.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday, 300));
        Assert.Empty(Object.FindObjectsOfType<EventDisplayScript>());
        Assert.Equal(SpecialEventHandler.EventTypes.None, SpecialEventHandler.CurrentEventType);
    }

    [Fact]
    public void TheEveningHubOffersItsChoicesAndTheChosenEveningEventPlaysOnToTheNextMorning()
    {
        SkipToDayTwo();
        SpecialEvent movie = SpecialEventNamed("Event Movie Night");
        OpenDeveloperWindow("Time");
        GUI.SimulateClick("End Workday");
        Engine.Step();

        Assert.True(Scenes.RunUntil(() => DialogueManager.isConversationActive && DialogueManager.conversationView.isShowingResponseMenu, 1500));
        Assert.True(EveningMenu.EveningEventHubActive);
        ChooseResponse("Watch a movie");

        Assert.True(Scenes.RunUntil(() => movie.EventParts[0].activeSelf, 600));
        Assert.False(EveningMenu.EveningEventHubActive);
        Assert.Equal(SpecialEventHandler.EventTypes.EveningEvent, SpecialEventHandler.CurrentEventType);
        Assert.True(Scenes.RunUntil(() => DialogueManager.currentConversationState?.subtitle.formattedText.text == "What a film.", 600));
        Assert.True(Scenes.RunUntil(() => GameManager.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday && TimeManager.Instance.Timer.GameTime.Day == 3, 1500));
    }

    [Fact]
    public void GoingToBedFromTheEveningHubStartsTheNextDay()
    {
        Assert.True(Scenes.LoadWorld());
        TimeManager.Instance.Timer.SetCurrentTime(3, 19, 0, null);
        GameManager.Instance.FlowHandler.Continue(FlowHandler.State.EveningEvent);
        Assert.True(Scenes.RunUntil(() => DialogueManager.isConversationActive && DialogueManager.conversationView.isShowingResponseMenu, 600));

        ChooseResponse("Go to bed");

        Assert.True(Scenes.RunUntil(() => TimeManager.Instance.Timer.GameTime.Day == 4, 900));
        Assert.False(EveningMenu.EveningEventActive);
    }

    // ---- helpers

    /// <summary>The world's special event of that name (hidden until it starts).</summary>
    private static SpecialEvent SpecialEventNamed(string name) =>
        System.Linq.Enumerable.First(PlayerManager.Instance.specialEventHandler.SpecialEvents, registered => registered.specialEvent.name == name).specialEvent;

    private static GameObject Kay => GameObject.Find("Kay Evans");

    private static GameObject KaysModel => Kay.transform.Find("Model").gameObject;

    /// <summary>Her two outfits in the base game.</summary>
    private static Material[] Outfits => Kay.GetComponent<Lake.CharacterMonitor>().CampaignDependentClothesArray.GetValue();

    private static Cinemachine.CinemachineBrain Brain => Object.FindObjectOfType<Cinemachine.CinemachineBrain>();

    private static Transform Truck => GameManager.Instance.VehicleController.transform;

    /// <summary>
    /// A new game taken past its prologue by the skip-intro button: the workday of day 2, the
    /// player put out beside the truck by the day's start, and the fades over.
    /// </summary>
    private static void StartOnFoot()
    {
        SkipToDayTwo();
        Engine.Run(15);
    }
}
