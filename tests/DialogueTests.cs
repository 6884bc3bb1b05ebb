// Dialogue, NPCs and events (issue 17, I1–I5) and the dialogue-script functions the managers register (issue 7).
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

public class DialogueTests : GameTest
{
    // ---- I1: talk to an NPC

    /// <summary>
    /// Beth Parker at her house (Residentials): Interact starts her conversation and the chosen
    /// answer's script runs. Talking to her again without stepping away: a press while the screen
    /// is still black from the end (the fade's flag already down) is let go and leaves the player
    /// free; once the screen is clear, Interact starts her conversation again.
    /// </summary>
    [Fact]
    public void InteractingWithAnNpcStartsItsConversationOffersTheChoicesAndFollowsTheChosenOne()
    {
        StartOnFoot();
        ConversationHandler beth = Object.FindObjectOfType<ConversationHandler>();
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
        Assert.True(Scenes.RunUntil(() => !DialogueManager.isConversationActive, 900));

        Assert.True(DialogueLua.GetVariable("BethParker.DiscussedGlaucoma").asBool);
        Assert.True(Scenes.RunUntil(() => Brain.ActiveVirtualCamera == GameManager.Instance.PlayerCamera && !CameraManager.Instance.IsFadeActive, 300));

        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => CameraManager.Instance.CameraFade.alpha == 0f, 300));
        Assert.False(PlayerManager.Instance.PlayerController.Rigidbody.isKinematic);
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => DialogueManager.isConversationActive && DialogueManager.conversationView.isShowingResponseMenu, 900));
        ChooseResponse("Move on");
        Assert.True(Scenes.RunUntil(() => !DialogueManager.isConversationActive, 900));
        Assert.False(DialogueLua.GetVariable("BethParker.DiscussedGlaucoma").asBool);
    }

    // ---- I3: dialogue-script functions

    [Fact]
    public void DialogueEntryScriptCallsTimeManagersRegisteredAddTime()
    {
        DialogueManagerObject();
        TimeManager time = Scene(() => new GameObject("TimeManager").AddComponent<TimeManager>());
        Engine.Step();
        int minute = time.Timer.GameTime.Minute;

        DialogueManager.StartConversation("Beth Parker Chat");
        Engine.Run(200);
        ChooseResponse("Ask about her eyes");
        Engine.Run(300);

        Assert.True(DialogueLua.GetVariable("BethParker.DiscussedGlaucoma").asBool);
        Assert.Equal(minute + 5, time.Timer.GameTime.Minute);
    }

    [Fact]
    public void ScriptFunctionsActWhileTheirOwnerLivesAndAreUnregisteredWhenItGoes()
    {
        DialogueManagerObject();
        DoorManager doors = Scene(() => new GameObject("DoorManager").AddComponent<DoorManager>());
        Engine.Step();
        AudioControllerFMOD.IsInside = false;

        Lua.Run("SetInteriorSimple()");
        Assert.True(AudioControllerFMOD.IsInside);
        Lua.Run("SetExteriorSimple()");
        Assert.False(AudioControllerFMOD.IsInside);

        Object.Destroy(doors.gameObject);
        Engine.Step();
        Lua.Run("SetInteriorSimple()");
        Assert.False(AudioControllerFMOD.IsInside);
    }

    // ---- I2: musings and dialogue triggers

    [Fact]
    public void DrivingIntoAMusingTriggerWhoseConditionsHoldStartsTheMusing()
    {
        DialogueManagerObject();
        MusingTrigger(new Vector3(0, 0, 10));
        Rigidbody truck = Truck();
        Engine.Step();

        truck.position = new Vector3(0, 0, 10);
        Engine.Run(5);

        Assert.True(DialogueManager.isConversationActive);
        Assert.Equal("What a view.", DialogueManager.currentConversationState.subtitle.formattedText.text);
        Assert.True(CustomDialogueManager.IsPlayingMusing);

        Engine.Run(150);
        Assert.False(DialogueManager.isConversationActive);
        Assert.False(CustomDialogueManager.IsPlayingMusing);
    }

    [Fact]
    public void MusingTriggerWhoseConditionFailsStaysSilent()
    {
        DialogueManagerObject();
        MusingTrigger(new Vector3(0, 0, 10));
        Rigidbody truck = Truck();
        Engine.Step();
        DialogueLua.SetVariable("MeredithWeiss.HasPhotoCamera", true);

        truck.position = new Vector3(0, 0, 10);
        Engine.Run(5);

        Assert.False(DialogueManager.isConversationActive);
    }

    /// <summary>
    /// The on-foot DialogueTrigger holds its musings for the road: walking into it stays silent,
    /// driving the truck into it starts the musing as a bark.
    /// </summary>
    [Fact]
    public void AMusingDialogueTriggerStaysSilentOnFootAndBarksWhenTheTruckDrivesIn()
    {
        StartOnFoot();
        Transform player = PlayerManager.Instance.PlayerController.transform;
        GameObject zone = new GameObject("Lake View Musing");
        zone.transform.position = player.position + new Vector3(30f, 0f, 0f);
        zone.AddComponent<BoxCollider>().isTrigger = true;
        DialogueTrigger trigger = zone.AddComponent<DialogueTrigger>();
        trigger.Key = "Musing Lake View";
        trigger.Mode = DialogueTrigger.DialogueTriggerType.OnTriggerEnter;
        trigger.conversationType = DialogueTrigger.ConversationType.Musing;
        trigger.DatabaseConditions = new List<LuaBase> { NoPhotoCamera() };
        Engine.Step();

        player.position = zone.transform.position;
        Engine.Run(5);
        Assert.False(DialogueManager.isConversationActive);

        player.position = zone.transform.position + new Vector3(30f, 0f, 0f);
        Engine.Run(5);
        Object.FindObjectOfType<WorldTransition>().TransitionToVehicle(null, false);
        Assert.True(Scenes.RunUntil(() => PlayerManager.Instance.IsInVehicle && !CameraManager.Instance.IsFadeActive, 600));
        GameManager.Instance.VehicleController.transform.position = zone.transform.position;
        Engine.Run(5);

        Assert.True(CustomDialogueManager.IsPlayingMusing);
        Assert.Equal("What a view.", DialogueManager.currentConversationState.subtitle.formattedText.text);
    }

    // ---- I4: story NPCs

    [Fact]
    public void ADialogueScriptRoutesAStoryNpcAndItWalksToTheNamedPlace()
    {
        Engine.SceneBuilders["Diner"] = () =>
        {
            NpcBeth();
            new GameObject("Diner Counter").AddComponent<ArticyTeleport>().transform.position = new Vector3(36f, 0f, 30f);
        };
        Assert.True(Scenes.LoadWorld());
        Transform beth = DinerBeth.transform;

        Lua.Run("RouteCharacter(\"Beth Parker\", \"Diner Counter\")");

        Assert.True(Scenes.RunUntil(() => Vector3.Distance(beth.position, new Vector3(36f, 0f, 30f)) < 0.2f, 900));
    }

    [Fact]
    public void ADialogueScriptTeleportsACharacterToTheNamedPlace()
    {
        Engine.SceneBuilders["Diner"] = () =>
        {
            BuildBethParker();
            DinerBeth.AddComponent<Lake.CharacterMonitor>();
            GameObject counter = new GameObject("Diner Counter");
            counter.transform.position = new Vector3(36f, 0f, 30f);
            counter.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            counter.AddComponent<ArticyTeleport>();
        };
        Assert.True(Scenes.LoadWorld());
        Transform beth = DinerBeth.transform;

        Lua.Run("TeleportCharacter(\"Beth Parker\", \"Diner Counter\")");

        Assert.Equal(new Vector3(36f, 0f, 30f), beth.position);
        Assert.Equal(90f, beth.eulerAngles.y, 2);
    }

    [Fact]
    public void DialogueScriptsPutAHeldObjectInAStoryNpcsHandAndTakeItAway()
    {
        Engine.SceneBuilders["Diner"] = () =>
        {
            BuildBethParker();
            Transform beth = DinerBeth.transform;
            GameObject hand = new GameObject("Hand");
            hand.transform.SetParent(beth, false);
            hand.AddComponent<CharacterObjectHolder>().boneIndex = 0;
            beth.gameObject.AddComponent<Character>().bones.Add(hand.GetComponent<CharacterObjectHolder>());
        };
        Assert.True(Scenes.LoadWorld());
        GameObject cup = Engine.NewPrefab("Coffee Cup");
        cup.AddComponent<CharacterObject>().objectName = "Coffee Cup";
        CharacterManager.Instance.ObjectManager.ItemPrefabs.Add(cup.GetComponent<CharacterObject>());
        CharacterObjectHolder hand = GameObject.Find("Hand").GetComponent<CharacterObjectHolder>();

        Lua.Run("AddObjectToCharacter(\"Coffee Cup\", \"Beth Parker\", 0)");
        Assert.NotNull(hand.Object);
        Assert.Same(hand.transform, hand.Object.transform.parent);
        Assert.True(hand.Object.gameObject.activeInHierarchy);
        CharacterObject held = hand.Object;

        Lua.Run("RemoveObjectFromCharacter(\"Coffee Cup\", \"Beth Parker\")");
        Assert.Null(hand.Object);
        // Back in the object pool: hidden and off her hand.
        Assert.False(held.gameObject.activeSelf);
        Assert.NotSame(hand.transform, held.transform.parent);
    }

    [Fact]
    public void AStoryNpcWalksItsCycleAndTakesThePoseOfTheWalkPointItStopsAt()
    {
        Engine.SceneBuilders["Diner"] = () =>
        {
            NpcBeth();
            WalkCycle cycle = new GameObject("Beth Morning Cycle").AddComponent<WalkCycle>();
            cycle.WalkPoints.Add(Point("Door", new Vector3(34f, 0f, 30f), "", 0f));
            cycle.WalkPoints.Add(Point("Booth", new Vector3(34f, 0f, 34f), "Sitting", 60f));
            DinerBeth.GetComponent<NPCBehaviour>().WalkCycles = new[] { cycle };
        };
        Assert.True(Scenes.LoadWorld());
        Transform beth = DinerBeth.transform;
        Animator animator = beth.Find("Model").GetComponent<Animator>();

        Lua.Run("EnableNPCBehaviour(\"Beth Parker\")");

        // Through the door (no stop there) to the booth, where she sits.
        Assert.True(Scenes.RunUntil(() => animator.GetBool("Sitting"), 900));
        Assert.True(Vector3.Distance(beth.position, new Vector3(34f, 0f, 34f)) < 0.2f);
        Assert.Equal(NewNPCState.OnWalkPoint, beth.GetComponent<NPCBehaviour>().State);
        Assert.False(animator.GetBool("Walking"));
    }

    [Fact]
    public void WhenHerTimeAtAWalkPointIsUpTheNpcLeavesItsPoseAndWalksOnRoundTheCycle()
    {
        Engine.SceneBuilders["Diner"] = () =>
        {
            NpcBeth();
            WalkCycle cycle = new GameObject("Beth Morning Cycle").AddComponent<WalkCycle>();
            cycle.WalkPoints.Add(Point("Booth", new Vector3(34f, 0f, 30f), "Sitting", 1f));
            cycle.WalkPoints.Add(Point("Counter", new Vector3(30f, 0f, 30f), "Checking", 60f));
            DinerBeth.GetComponent<NPCBehaviour>().WalkCycles = new[] { cycle };
        };
        Assert.True(Scenes.LoadWorld());
        Animator animator = BethsModel.GetComponent<Animator>();
        Lua.Run("EnableNPCBehaviour(\"Beth Parker\")");
        Assert.True(Scenes.RunUntil(() => animator.GetBool("Sitting"), 900));

        Assert.True(Scenes.RunUntil(() => animator.GetBool("Checking"), 900));
        Assert.False(animator.GetBool("Sitting"));
        Assert.True(Vector3.Distance(DinerBeth.transform.position, new Vector3(30f, 0f, 30f)) < 0.2f);
    }

    [Fact]
    public void ARoutedStoryNpcPlaysHerQueuedActionOnArrivalForItsTime()
    {
        Engine.SceneBuilders["Diner"] = () =>
        {
            NpcBeth();
            WalkCycle cycle = new GameObject("Beth Morning Cycle").AddComponent<WalkCycle>();
            cycle.WalkPoints.Add(Point("Booth", new Vector3(30f, 0f, 40f), "Sitting", 60f));
            DinerBeth.GetComponent<NPCBehaviour>().WalkCycles = new[] { cycle };
            new GameObject("Diner Counter").AddComponent<ArticyTeleport>().transform.position = new Vector3(36f, 0f, 30f);
        };
        Assert.True(Scenes.LoadWorld());
        Transform beth = DinerBeth.transform;
        Animator animator = BethsModel.GetComponent<Animator>();
        Lua.Run("EnableNPCBehaviour(\"Beth Parker\")");
        Assert.Equal(NewNPCState.Walking, beth.GetComponent<NPCBehaviour>().State);

        Lua.Run("RouteCharacterWithAction(\"Beth Parker\", \"Diner Counter\", \"Cleaning\", 2)");

        Assert.True(Scenes.RunUntil(() => animator.GetBool("Cleaning"), 900));
        Assert.True(Vector3.Distance(beth.position, new Vector3(36f, 0f, 30f)) < 0.2f);
        Assert.False(animator.GetBool("Sitting"));
        // Two seconds on, the action ends.
        Assert.True(Scenes.RunUntil(() => !animator.GetBool("Cleaning"), 300));
    }

    [Fact]
    public void ADialogueScriptDressesAStoryNpcInTheOutfitOfTheGivenIndex()
    {
        Material[] outfits = BethInOutfits();
        Assert.True(Scenes.LoadWorld());
        SkinnedMeshRenderer body = BethsModel.GetComponent<SkinnedMeshRenderer>();
        Material skin = body.sharedMaterials[0];

        Lua.Run("SetCharacterOutfit(\"Beth Parker\", 1)");

        Assert.Same(skin, body.sharedMaterials[0]);
        Assert.Same(outfits[1], body.sharedMaterials[1]);
    }

    [Fact]
    public void AnOutfitIndexPastTheClothesFallsBackToTheFirstOutfit()
    {
        Material[] outfits = BethInOutfits();
        Assert.True(Scenes.LoadWorld());
        SkinnedMeshRenderer body = BethsModel.GetComponent<SkinnedMeshRenderer>();

        Lua.Run("SetCharacterOutfit(\"Beth Parker\", 5)");

        Assert.Same(outfits[0], body.sharedMaterials[1]);
    }

    [Fact]
    public void ADialogueScriptSwitchesAStoryNpcsAnimatorController()
    {
        RuntimeAnimatorController[] controllers = { new RuntimeAnimatorController(), new RuntimeAnimatorController() };
        Engine.SceneBuilders["Diner"] = () =>
        {
            BuildBethParker();
            GameObject model = BethsModel;
            model.AddComponent<Animator>().runtimeAnimatorController = controllers[0];
            CharacterAnimatorController animators = model.AddComponent<CharacterAnimatorController>();
            Scenes.SetField(animators, "characterName", "Beth Parker");
            animators.AnimatorControllers = controllers;
        };
        Assert.True(Scenes.LoadWorld());

        Lua.Run("SetAnimator(\"Beth Parker\", 1)");

        Assert.Same(controllers[1], BethsModel.GetComponent<Animator>().runtimeAnimatorController);
    }

    [Fact]
    public void ADialogueScriptTurnsAStoryNpcsHeadLookOffAndOnAgain()
    {
        Engine.SceneBuilders["Diner"] = () =>
        {
            BuildBethParker();
            DinerBeth.AddComponent<Lake.CharacterMonitor>();
            GameObject model = BethsModel;
            model.AddComponent<Animator>();
            model.AddComponent<HeadLookController>();
            Scenes.SetField(model.AddComponent<HeadLookControllerExtension>(), "unallowedAnimationStates", new string[0]);
            GameObject menu = new GameObject("Menu Board");
            menu.tag = "EyeControllerTarget";
            menu.transform.position = new Vector3(30f, 1.8f, 33f);
            // A scene object the scripts can switch on and off.
            menu.AddComponent<GameObjectMonitor>();
        };
        Assert.True(Scenes.LoadWorld());
        HeadLookController head = BethsModel.GetComponent<HeadLookController>();
        Engine.Run(3);
        Assert.Equal(new Vector3(30f, 1.8f, 33f), head.target);

        Lua.Run("SetHeadLookAt(\"Beth Parker\", false)");
        Engine.Run(3);
        Assert.Equal(Vector3.zero, head.target);

        Lua.Run("SetHeadLookAt(\"Beth Parker\", true)");
        Engine.Run(3);
        Assert.Equal(new Vector3(30f, 1.8f, 33f), head.target);
    }

    // ---- I5: special and evening events

    [Fact]
    public void TheMorningEventMenuOffersTheDaysEventsAsCardsAndStartsTheChosenOne()
    {
        SpecialEvent diner = null, lake = null;
        Engine.SceneBuilders["Diner"] = () =>
        {
            diner = SpecialEventObject("Event Diner Breakfast");
            lake = SpecialEventObject("Event Lake Fishing");
        };
        Assert.True(Scenes.LoadWorld());
        // Past the prologue, whose conversation hands over to the intro.
        Assert.True(Scenes.RunUntil(() => GameManager.Instance.IntroDirector.StartIntroDirector.state == UnityEngine.Playables.PlayState.Playing, 600));
        DialogueLua.SetVariable("GameState.CurrentDay", 9);
        GameManager.Instance.FlowHandler.Continue(FlowHandler.State.MorningEvent);

        Assert.True(Scenes.RunUntil(() => Object.FindObjectsOfType<EventDisplayScript>().Length == 2, 300));
        EventDisplayScript fishing = System.Array.Find(Object.FindObjectsOfType<EventDisplayScript>(), card => card.Description.text == "Fishing at the lake");
        fishing.SelectionButton.onClick.Invoke();

        Assert.True(Scenes.RunUntil(() => lake.EventParts[0].activeSelf, 600));
        Assert.False(diner.gameObject.activeSelf);
        Assert.Equal(SpecialEventHandler.EventTypes.MorningEvent, SpecialEventHandler.CurrentEventType);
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
    public void TheEveningHubOffersItsChoicesAndStartsTheChosenEveningEvent()
    {
        SpecialEvent movie = null;
        Engine.SceneBuilders["Diner"] = () => movie = SpecialEventObject("Event Movie Night");
        Assert.True(Scenes.LoadWorld());
        TimeManager.Instance.Timer.SetCurrentTime(3, 19, 0, null);
        GameManager.Instance.FlowHandler.Continue(FlowHandler.State.EveningEvent);

        Assert.True(Scenes.RunUntil(() => DialogueManager.isConversationActive && DialogueManager.conversationView.isShowingResponseMenu, 600));
        Assert.True(EveningMenu.EveningEventHubActive);
        ChooseResponse("Watch a movie");

        Assert.True(Scenes.RunUntil(() => movie.EventParts[0].activeSelf, 600));
        Assert.False(EveningMenu.EveningEventHubActive);
        Assert.Equal(SpecialEventHandler.EventTypes.EveningEvent, SpecialEventHandler.CurrentEventType);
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

    /// <summary>
    /// A special event as its scene holds it: named by its conversation, one part (hidden until
    /// the event starts); it registers with the handler and hides on its first enable.
    /// </summary>
    private static SpecialEvent SpecialEventObject(string conversation)
    {
        GameObject root = new GameObject(conversation);
        GameObject part = new GameObject("Part 1");
        part.transform.SetParent(root.transform, false);
        part.SetActive(false);
        SpecialEvent specialEvent = root.AddComponent<SpecialEvent>();
        specialEvent.EventParts = new[] { part };
        return specialEvent;
    }

    /// <summary>The diner's scene: Beth Parker, who talks on Interact.</summary>
    private static void BuildBethParker()
    {
        GameObject beth = new GameObject("Beth Parker");
        beth.transform.position = new Vector3(30f, 0f, 30f);
        beth.AddComponent<BoxCollider>().size = new Vector3(3f, 2f, 3f);
        beth.GetComponent<BoxCollider>().isTrigger = true;
        PlayerInteractable interactable = beth.AddComponent<PlayerInteractable>();
        interactable.PlayerTarget = new GameObject("PlayerTarget").transform;
        interactable.PlayerTarget.SetParent(beth.transform, false);
        interactable.PlayerTarget.localPosition = new Vector3(0f, 0f, 1.5f);
        ConversationHandler handler = beth.AddComponent<ConversationHandler>();
        handler.DialogueKey = "Beth Parker Chat";
        handler.CharacterName = "Beth Parker";
        handler.CharacterModel = new GameObject("Model").transform;
        handler.CharacterModel.SetParent(beth.transform, false);
        // Her conversation cameras: the controller makes its shots around the head, eye and shoulder targets.
        ConversationCameraController cameras = beth.AddComponent<ConversationCameraController>();
        cameras.CameraTargetEyes = CameraTarget("Eyes", handler.CharacterModel, 1.7f);
        cameras.CameraTargetHead = CameraTarget("Head", handler.CharacterModel, 1.6f);
        cameras.CameraTargetShoulders = CameraTarget("Shoulders", handler.CharacterModel, 1.4f);
        handler.ConversationCameraController = cameras;
    }

    /// <summary>Beth Parker as a story NPC: her model animated, a NavMesh agent and her NPC behaviour.</summary>
    private static void NpcBeth()
    {
        BuildBethParker();
        GameObject beth = DinerBeth;
        beth.transform.Find("Model").gameObject.AddComponent<Animator>();
        beth.AddComponent<UnityEngine.AI.NavMeshAgent>();
        beth.AddComponent<NPCBehaviour>();
        beth.AddComponent<Lake.CharacterMonitor>();
    }

    /// <summary>The story NPC that these tests build in the Diner, beside the program's Beth Parker at her house.</summary>
    private static GameObject DinerBeth => System.Array.Find(Object.FindObjectsOfType<ConversationHandler>(), handler => handler.gameObject.scene.name == "Diner").gameObject;

    private static GameObject BethsModel => DinerBeth.transform.Find("Model").gameObject;

    /// <summary>
    /// Beth's diner scene with her body renderer (a skin and a cloth material) and her two
    /// outfits for the base game; returns the outfits.
    /// </summary>
    private static Material[] BethInOutfits()
    {
        Material[] clothes = { new Material((Shader)null) { name = "Beth_Cloth_Apron" }, new Material((Shader)null) { name = "Beth_Cloth_Coat" } };
        Engine.SceneBuilders["Diner"] = () =>
        {
            BuildBethParker();
            Lake.CharacterMonitor monitor = DinerBeth.AddComponent<Lake.CharacterMonitor>();
            SkinnedMeshRenderer body = BethsModel.AddComponent<SkinnedMeshRenderer>();
            body.sharedMaterials = new[] { new Material((Shader)null) { name = "Beth_Skin" }, new Material((Shader)null) { name = "Beth_Cloth_Old" } };
            monitor.SkinnedMeshRendererArray = new[] { body };
            monitor.CampaignDependentClothesArray = new CampaignDependentReference<Material[]>();
            monitor.CampaignDependentClothesArray.SetValue(clothes, Campaign.Classic);
        };
        return clothes;
    }

    private static WalkPoint Point(string name, Vector3 position, string pose, float duration)
    {
        WalkPoint point = new GameObject(name).AddComponent<WalkPoint>();
        point.transform.position = position;
        point.AnimatorBool = pose;
        point.AnimatorTrigger = "";
        point.Duration = duration;
        return point;
    }

    private static Transform CameraTarget(string name, Transform model, float height)
    {
        Transform target = new GameObject("CameraTarget" + name).transform;
        target.SetParent(model, false);
        target.localPosition = new Vector3(0f, height, 0f);
        return target;
    }

    private static Cinemachine.CinemachineBrain Brain => Object.FindObjectOfType<Cinemachine.CinemachineBrain>();

    /// <summary>
    /// A new game taken past its prologue by the skip-intro button: the workday of day 2, the
    /// player put out beside the truck by the day's start, and the fades over.
    /// </summary>
    private static void StartOnFoot()
    {
        SkipToDayTwo();
        Engine.Run(15);
    }

    /// <summary>Builds objects as one scene load would: Awake and OnEnable run once all are built.</summary>
    private static T Scene<T>(System.Func<T> build)
    {
        using (Engine.DeferLifecycle())
            return build();
    }

    /// <summary>The scene's Dialogue Manager: the dialogue system and the game's CustomDialogueManager.</summary>
    private static void DialogueManagerObject()
    {
        Scene(() =>
        {
            GameObject dialogue = new GameObject("Dialogue Manager");
            // The game's own dialogue settings (DialogueManagerSettingsManager) never force a menu for one response.
            dialogue.AddComponent<DialogueSystemController>().displaySettings.inputSettings.alwaysForceResponseMenu = false;
            CustomDialogueManager custom = dialogue.AddComponent<CustomDialogueManager>();
            custom.classicDialogueDatabase = new AssetReference(Scenes.ClassicDialogueKey);
            custom.dlcDialogueDatabase = new AssetReference(Scenes.SegrDialogueKey);
            return custom;
        });
    }

    private static DialogueTriggerVehicle MusingTrigger(Vector3 position)
    {
        return Scene(() =>
        {
            GameObject zone = new GameObject("Lake View Musing");
            zone.transform.position = position;
            zone.AddComponent<BoxCollider>().isTrigger = true;
            DialogueTriggerVehicle trigger = zone.AddComponent<DialogueTriggerVehicle>();
            trigger.Key = "Musing Lake View";
            trigger.Mode = DialogueTriggerVehicle.DialogueTriggerType.OnTriggerEnter;
            trigger.conversationType = DialogueTriggerVehicle.ConversationType.Musing;
            trigger.DatabaseConditions = new List<LuaBase> { NoPhotoCamera() };
            return trigger;
        });
    }

    /// <summary>The lake-view musing's condition: Meredith has no photo camera yet.</summary>
    private static LuaBool NoPhotoCamera()
    {
        LuaBool noCamera = ScriptableObject.CreateInstance<LuaBool>();
        noCamera.Name = "MeredithWeiss.HasPhotoCamera";
        noCamera.Value = false;
        return noCamera;
    }

    private static Rigidbody Truck()
    {
        return Scene(() =>
        {
            GameObject truck = new GameObject("MailTruck");
            truck.tag = "Player";
            truck.AddComponent<BoxCollider>();
            Rigidbody body = truck.AddComponent<Rigidbody>();
            body.isKinematic = true;
            return body;
        });
    }
}
