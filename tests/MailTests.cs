using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

public class MailTests : GameTest
{
    private static readonly Address FirstStreet103 = new Address(103, Street.E_First_Street);
    private static readonly Address HeronCircle201 = new Address(201, Street.Heron_Circle);

    /// <summary>
    /// The Residentials street scene: a mailbox at E First Street 103, as the scene holds it
    /// (interactable trigger, box, handler, the letter resting inside and its minimap icon), and
    /// the pool of mail prefabs the player manager draws from.
    /// </summary>
    private static void BuildStreet()
    {
        GameObject pool = new GameObject("Package Pool");
        pool.SetActive(false);
        PackagePoolManager packages = pool.AddComponent<PackagePoolManager>();
        packages.MailPrefabsList = new List<PackagePoolManager.MailPrefabItem>();
        foreach (Mail.MailType type in new[] { Mail.MailType.DefaultLetter, Mail.MailType.EnvelopeSmall_1, Mail.MailType.SmallParcel })
            packages.MailPrefabsList.Add(new PackagePoolManager.MailPrefabItem(type, Engine.NewPrefab(type.ToString())));
        pool.SetActive(true);
        SetCampaignValue(PlayerManager.Instance.PackageManager, packages);

        if (!UserInterfaceManager.HasInstance)
        {
            UserInterfaceManager prompts = new GameObject("Prompts", typeof(RectTransform)).AddComponent<UserInterfaceManager>();
            prompts.OptionPositive.root = new GameObject("Positive", typeof(RectTransform));
            prompts.OptionPositive.text = prompts.OptionPositive.root.AddComponent<TMPro.TextMeshProUGUI>();
        }

        GameObject box = new GameObject("Mailbox E First Street 103");
        box.SetActive(false);
        box.transform.position = new Vector3(50, 0, 50);
        BoxCollider trigger = box.AddComponent<BoxCollider>();
        trigger.size = new Vector3(2, 40, 2);
        trigger.isTrigger = true;
        box.AddComponent<Animator>();
        box.AddComponent<PlayerInteractable>();
        Mailbox mailbox = box.AddComponent<Mailbox>();
        mailbox.Address = FirstStreet103;
        mailbox.mailboxIcon = new GameObject("Icon").AddComponent<SpriteRenderer>();
        mailbox.mailboxIcon.transform.SetParent(box.transform, false);
        mailbox.mailboxIcon.gameObject.SetActive(false);
        MailboxHandler handler = box.AddComponent<MailboxHandler>();
        handler.LetterObject = new GameObject("Letter");
        handler.LetterObject.transform.SetParent(box.transform, false);
        box.SetActive(true);
    }

    private static void SetCampaignValue<T>(CampaignDependentReference<T> reference, T value)
    {
        typeof(CampaignDependentReference<T>).GetField("Classic", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(reference, value);
    }

    private static PlayerManager StartNewGame()
    {
        Engine.SceneBuilders["Residentials"] = BuildStreet;
        Assert.True(Scenes.LoadWorld());
        return PlayerManager.Instance;
    }

    [Fact]
    public void NewDayBuildsDeliveriesFromAddressVariablesLettersInHandParcelsInTruck()
    {
        PlayerManager player = StartNewGame();

        DeliveryData data = player.DeliveryData;
        Assert.Equal(4, data.Deliveries.Count);
        Assert.Equal(new[] { "E_First_Street 103", "E_First_Street 104", "Heron_Circle 205" },
            data.MailInventory.Select(m => m.Address.Street + " " + m.Address.Number));
        Mail parcel = Assert.Single(data.MailInTruck);
        Assert.Equal(HeronCircle201, parcel.Address);
        Assert.Equal(Mail.MailType.SmallParcel, parcel.Type);
        Assert.True(Object.FindObjectOfType<Mailbox>().mailboxIcon.gameObject.activeSelf);
    }

    /// <summary>Puts the player on foot (as the end of the intro does) and walks it into the mailbox's trigger.</summary>
    private static MailboxHandler WalkToMailbox(PlayerManager player)
    {
        GameManager.Instance.EnablePlayerPostIntro();
        Lua.Run("FadeFromBlack(0.1)");
        // The player prefab's tag and body, which the start program's prefab does not set yet.
        player.PlayerController.gameObject.tag = "Player";
        if (player.PlayerController.GetComponent<Rigidbody>() == null)
            player.PlayerController.gameObject.AddComponent<Rigidbody>().useGravity = false;
        MailboxHandler handler = Object.FindObjectOfType<MailboxHandler>();
        player.PlayerController.transform.position = handler.transform.position;
        Engine.Run(20);
        return handler;
    }

    private static void Interact(MailboxHandler handler)
    {
        handler.GetComponent<PlayerInteractable>().SendEvent(handler.GetComponent<PlayerInteractable>().OnInput, InputManager.Instance.PlayerInput.Interact.Name, handler.gameObject);
    }

    [Fact]
    public void MailboxInteractDeliversLetterZeroesVariableAndQueuesClockTime()
    {
        PlayerManager player = StartNewGame();
        MailboxHandler handler = WalkToMailbox(player);
        List<Mail> delivered = new List<Mail>();
        PlayerManager.OnMailDelivered += delivered.Add;
        try
        {
            int minute = TimeManager.Instance.Timer.GameTime.Minute;
            Interact(handler);

            Assert.Equal(FirstStreet103, Assert.Single(delivered).Address);
            Assert.Equal(0, DialogueLua.GetVariable("Addresses.E_First_Street_103").AsInt);
            Assert.DoesNotContain(player.DeliveryData.MailInventory, m => m.Address == FirstStreet103);
            Assert.Equal(MailboxHandler.MailboxAction.None, handler.currentActionState);

            Lua.Run("FadeToBlack(0.1)");
            Engine.Run(30);
            Assert.Equal(minute + 10, TimeManager.Instance.Timer.GameTime.Minute);
        }
        finally { PlayerManager.OnMailDelivered -= delivered.Add; }
    }

    [Fact]
    public void AllMailDeliveredRaisesDayCompleteAndShowsPostOfficeButNotOnIntroDay()
    {
        PlayerManager player = StartNewGame();
        int completed = 0;
        PlayerManager.MailDeliveryComplete count = () => completed++;
        PlayerManager.OnDayDeliveriesComplete += count;
        try
        {
            Lua.Run("DeliverAllMail()");
            Assert.Equal(1, completed);
            Assert.True(player.HasCompletedDailyDeliveries());
            Assert.False(player.postoffice.Icon.enabled);

            Lua.Run("AddTime(1, 0, 0)");
            Lua.Run("DeliverAllMail()");
            Assert.Equal(2, completed);
            Assert.True(player.postoffice.Icon.enabled);
        }
        finally { PlayerManager.OnDayDeliveriesComplete -= count; }
    }

    [Fact]
    public void DeliverMailFromADialogueScriptDeliversThatAddresssMail()
    {
        Assert.True(Scenes.LoadWorld());
        Lua.Run("DeliverMail(\"E_First_Street\", 103)");

        Assert.Equal(FirstStreet103, Assert.Single(PlayerManager.Instance.DeliveryData.MailDelivered).Address);
        Assert.Equal(0, DialogueLua.GetVariable("Addresses.E_First_Street_103").AsInt);
    }

    [Fact]
    public void MailboxWithNothingForItDeliversNothing()
    {
        PlayerManager player = StartNewGame();
        MailboxHandler handler = WalkToMailbox(player);
        Lua.Run("DeliverAllMail()");
        int minute = TimeManager.Instance.Timer.GameTime.Minute;
        // Walking out of the trigger and back in refreshes the mailbox's prompt.
        Vector3 at = player.PlayerController.transform.position;
        player.PlayerController.transform.position = at + new Vector3(100, 0, 0);
        Engine.Run(2);
        player.PlayerController.transform.position = at;
        Engine.Run(2);

        Assert.Equal(MailboxHandler.MailboxAction.None, handler.currentActionState);
        Assert.False(player.DeliverMail(new Mail(FirstStreet103)));
        Interact(handler);
        Lua.Run("FadeToBlack(0.1)");
        Engine.Run(30);

        Assert.Equal(minute, TimeManager.Instance.Timer.GameTime.Minute);
    }

    [Fact]
    public void DrivingIntoAStreetTriggerSetsLastStreetAndLeavingFallsBack()
    {
        Engine.SceneBuilders["Residentials"] = () =>
        {
            BuildStreet();
            GameObject street = new GameObject("Heron Circle Trigger");
            street.SetActive(false);
            street.transform.position = new Vector3(-80, 0, 0);
            street.AddComponent<BoxCollider>().size = new Vector3(10, 10, 10);
            AddressBuilder builder = street.AddComponent<AddressBuilder>();
            builder.StreetNameFromObjectName = false;
            builder.Street = Street.Heron_Circle;
            street.AddComponent<StreetChangeTrigger>();
            street.SetActive(true);
        };
        Assert.True(Scenes.LoadWorld());
        GameObject truck = GameManager.Instance.VehicleController.gameObject;
        truck.SetActive(true);
        truck.layer = LayerMask.NameToLayer("Vehicle");

        truck.transform.position = new Vector3(-80, 0, 0);
        Engine.Run(2);
        Assert.Equal(Street.Heron_Circle, PlayerManager.Instance.LastStreet);

        truck.transform.position = new Vector3(300, 0, 0);
        Engine.Run(2);
        Assert.Equal(Street.Main_Street, PlayerManager.Instance.LastStreet);
    }

    // ---- H2: cargo and inventory

    /// <summary>Puts the player on foot beside the parked truck's cargo door.</summary>
    private static PlayerManager StandAtCargoDoor()
    {
        SkipToDayTwo();
        CargoDoorHandler cargo = Object.FindObjectOfType<CargoDoorHandler>();
        PlayerManager.Instance.PlayerController.transform.position = cargo.transform.position + new Vector3(0.5f, 0f, -0.8f);
        Engine.Run(20);
        return PlayerManager.Instance;
    }

    /// <summary>
    /// Interact at the cargo door: the player steps to its spot and pulls the door up; the pull-up
    /// clip opens the door and at its end lets the player interact again.
    /// </summary>
    private static void OpenCargoDoor(PlayerManager player)
    {
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => CargoDoorHandler.InventoryOpen, 60));
        Assert.True(Scenes.RunUntil(() => !player.IsCooldownActive, 120));
    }

    /// <summary>Runs frames until the pull-down clip has closed the cargo door.</summary>
    private static void WaitForCargoDoorToClose()
    {
        Assert.True(Scenes.RunUntil(() => !Object.FindObjectOfType<CargoDoor>().IsOpen, 120));
    }

    [Fact]
    public void CargoDoorShowsTheTruckInventoryPickingPutsTheParcelInHandsAndReopeningStoresIt()
    {
        PlayerManager player = StandAtCargoDoor();
        WorldSpaceMailTruckInventory inventory = player.worldSpaceMailTruckInventory;

        OpenCargoDoor(player);
        Assert.True(inventory.IsShowingUI());
        Assert.True(Object.FindObjectOfType<CargoDoor>().IsOpen);
        Press(KeyCode.E);

        Assert.Equal(HeronCircle201, player.PackageHeld.Address);
        Assert.Empty(player.DeliveryData.MailInTruck);
        Assert.False(inventory.IsShowingUI());
        Assert.False(CargoDoorHandler.InventoryOpen);
        WaitForCargoDoorToClose();

        OpenCargoDoor(player);
        Assert.False(player.IsHoldingPackage);
        Assert.Equal(HeronCircle201, Assert.Single(player.DeliveryData.MailInTruck).Address);
    }

    [Fact]
    public void ClosingTheInventoryLeavesTheParcelAndAnEmptyTruckOffersNothing()
    {
        PlayerManager player = StandAtCargoDoor();
        WorldSpaceMailTruckInventory inventory = player.worldSpaceMailTruckInventory;
        OpenCargoDoor(player);
        Press(KeyCode.F);
        Assert.False(inventory.IsShowingUI());
        Assert.False(CargoDoorHandler.InventoryOpen);
        Assert.Single(player.DeliveryData.MailInTruck);
        Assert.False(player.IsHoldingPackage);

        WaitForCargoDoorToClose();
        Lua.Run("DeliverAllMail()");
        OpenCargoDoor(player);
        Assert.Equal("Empty", inventory.Text.text);
        Press(KeyCode.E);
        Assert.False(player.IsHoldingPackage);
        Assert.True(inventory.IsShowingUI());
    }

    // ---- H4: parcel at a door

    /// <summary>
    /// The street scene with Beth Parker's house at Heron Circle 201: Beth, her front door (ring
    /// for her quest's conversation, doorbell for the parcel, its minimap marker) and the doorstep
    /// whose musing plays when the player comes without the parcel.
    /// </summary>
    private static void BuildBethsHouse()
    {
        BuildStreet();
        GameObject beth = new GameObject("Beth Parker");
        beth.SetActive(false);
        beth.transform.position = new Vector3(60, 0, 66);
        beth.AddComponent<BoxCollider>().isTrigger = true;
        beth.AddComponent<PlayerInteractable>();
        ConversationHandler resident = beth.AddComponent<ConversationHandler>();
        resident.DialogueKey = "Beth Parker Chat";
        resident.CharacterName = "Beth Parker";
        resident.CharacterModel = new GameObject("Model").transform;
        resident.CharacterModel.SetParent(beth.transform, false);
        beth.SetActive(true);

        GameObject door = new GameObject("Front Door Heron Circle 201");
        door.SetActive(false);
        door.transform.position = new Vector3(60, 0, 60);
        SphereCollider trigger = door.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        PlayerInteractable interactable = door.AddComponent<PlayerInteractable>();
        interactable.PlayerTarget = new GameObject("PlayerTarget").transform;
        interactable.PlayerTarget.SetParent(door.transform, false);
        interactable.PlayerTarget.localPosition = new Vector3(0, 0, -1);
        InteractableDoorbell bell = door.AddComponent<InteractableDoorbell>();
        bell.Address = HeronCircle201;
        bell.ActionType = DoorBellActionType.RingDoorBell;
        bell.mailWaypoint = new GameObject("Marker").AddComponent<SpriteRenderer>();
        bell.mailWaypoint.transform.SetParent(door.transform, false);
        QuestDoor questDoor = door.AddComponent<QuestDoor>();
        questDoor.QuestKey = "Beth Parcel";
        questDoor.ConversationKey = "Beth Parker Parcel";
        questDoor.ConversationHandlerNPC = resident;
        questDoor.ConversationSpotPlayer = interactable.PlayerTarget;
        questDoor.Address = HeronCircle201;
        door.SetActive(true);

        GameObject doorstep = new GameObject("Doorstep Heron Circle 201");
        doorstep.SetActive(false);
        doorstep.transform.position = new Vector3(60, 0, 58);
        doorstep.AddComponent<BoxCollider>();
        BoxCollider step = doorstep.AddComponent<BoxCollider>();
        step.size = new Vector3(4, 4, 4);
        step.isTrigger = true;
        DoorDeliveryMusing musing = doorstep.AddComponent<DoorDeliveryMusing>();
        musing.ReferenceMode = DoorDeliveryMusing.Mode.Door;
        musing.Door = bell;
        musing.MUSING_KEY = "Musing Lake View";
        doorstep.SetActive(true);
    }

    /// <summary>A new game with Beth's house; her parcel quest is active, as the day's dialogue sets it.</summary>
    private static PlayerManager StartAtBethsStreet()
    {
        Engine.SceneBuilders["Residentials"] = BuildBethsHouse;
        PlayerManager player = StandAtCargoDoor();
        QuestLog.SetQuestState("Beth Parcel", QuestState.Active);
        return player;
    }

    private static InteractableDoorbell WalkToBethsDoor(PlayerManager player)
    {
        InteractableDoorbell bell = Object.FindObjectOfType<InteractableDoorbell>();
        player.PlayerController.transform.position = bell.transform.position + new Vector3(0.5f, 0f, -0.8f);
        Engine.Run(20);
        return bell;
    }

    [Fact]
    public void RingingWithTheParcelStartsTheResidentsConversationWhichHandsItOver()
    {
        PlayerManager player = StartAtBethsStreet();
        OpenCargoDoor(player);
        Press(KeyCode.E);
        WaitForCargoDoorToClose();
        InteractableDoorbell bell = WalkToBethsDoor(player);
        Assert.Equal(DoorBellAction.Ring, bell.currentActionState);

        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => player.ActiveDoorbell == bell, 60));
        // The parcel's musing gives way to the resident's conversation.
        Assert.True(Scenes.RunUntil(() => DialogueManager.isConversationActive && !CustomDialogueManager.IsPlayingMusing, 300));
        Assert.Same(bell.GetComponent<QuestDoor>().ConversationHandlerNPC, ConversationManager.Instance.ActiveConversation);
        // Beth's line's sequence sends DeliverMailConversation("201.<Heron Circle>") to her, which hands the parcel over.
        Assert.True(Scenes.RunUntil(() => !player.IsHoldingPackage, 120));

        Assert.False(player.IsHoldingPackage);
        Assert.Equal(HeronCircle201, Assert.Single(player.DeliveryData.MailDelivered).Address);
        Assert.Equal(0, DialogueLua.GetVariable("Addresses.Heron_Circle_201").AsInt);
        Assert.Equal(DoorBellAction.None, bell.currentActionState);

        // The conversation's end reaches the door's handler, which lets go of the doorbell.
        Assert.True(Scenes.RunUntil(() => !DialogueManager.isConversationActive, 600));
        Assert.Null(player.ActiveDoorbell);
    }

    [Fact]
    public void ComingToTheDoorWithoutTheParcelOffersNoRingLeavesItInTheTruckAndMuses()
    {
        PlayerManager player = StartAtBethsStreet();
        InteractableDoorbell bell = WalkToBethsDoor(player);

        Assert.Equal(DoorBellAction.None, bell.currentActionState);
        Assert.False(player.IsHoldingPackage);
        Assert.Equal(HeronCircle201, Assert.Single(player.DeliveryData.MailInTruck).Address);
        Assert.True(CustomDialogueManager.IsPlayingMusing);
        Assert.True(DialogueManager.isConversationActive);
    }
}
