using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

public class MailTests : GameTest
{
    private static readonly Address FirstStreet103 = new Address(103, Street.E_First_Street);
    private static readonly Address HeronCircle201 = new Address(201, Street.Heron_Circle);
    private static readonly Address FirstStreet104 = new Address(104, Street.E_First_Street);

    private static PlayerManager StartNewGame()
    {
        Assert.True(Scenes.LoadWorld());
        return PlayerManager.Instance;
    }

    /// <summary>The Residentials' mailbox of an address.</summary>
    private static MailboxHandler MailboxAt(Address address)
    {
        return System.Array.Find(Object.FindObjectsOfType<MailboxHandler>(), handler => handler.GetComponent<Mailbox>().Address == address);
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
        // The mailboxes of the day's letters show their minimap icons.
        Assert.Equal(new[] { "E_First_Street 103", "E_First_Street 104", "Heron_Circle 205" },
            Object.FindObjectsOfType<Mailbox>().Where(m => m.mailboxIcon.gameObject.activeSelf).Select(m => m.Address.Street + " " + m.Address.Number).OrderBy(a => a));
    }

    /// <summary>Puts the player on foot (as the end of the intro does) and walks it into a mailbox's trigger.</summary>
    private static MailboxHandler WalkToMailbox(PlayerManager player, Address address)
    {
        GameManager.Instance.EnablePlayerPostIntro();
        Lua.Run("FadeFromBlack(0.1)");
        MailboxHandler handler = MailboxAt(address);
        player.PlayerController.transform.position = handler.transform.position + new Vector3(1f, 0f, 0f);
        Engine.Run(20);
        return handler;
    }

    /// <summary>
    /// On day 2 the Interact key at the two letters' mailboxes walks the player to the spot beside
    /// each and delivers its letter: the address's variable drops, the list loses it, and the
    /// clock moves on by the delivery time when the screen next fades.
    /// </summary>
    [Fact]
    public void MailboxInteractDeliversLetterZeroesVariableAndQueuesClockTime()
    {
        SkipToDayTwo();
        PlayerManager player = PlayerManager.Instance;
        List<Mail> delivered = new List<Mail>();
        PlayerManager.OnMailDelivered += delivered.Add;
        try
        {
            MailboxHandler handler = WalkToMailbox(player, FirstStreet103);
            Assert.Equal(103, player.LastStreetNumber);
            Press(KeyCode.E);
            Assert.True(Scenes.RunUntil(() => delivered.Count == 1, 300));

            Assert.Equal(FirstStreet103, delivered[0].Address);
            Assert.Equal(1f, Vector3.Distance(player.PlayerController.transform.position, handler.transform.position), 1);
            Assert.Equal(0, DialogueLua.GetVariable("Addresses.E_First_Street_103").AsInt);
            Assert.DoesNotContain(player.DeliveryData.MailInventory, m => m.Address == FirstStreet103);
            Assert.Equal(MailboxHandler.MailboxAction.None, handler.currentActionState);

            WalkToMailbox(player, FirstStreet104);
            Press(KeyCode.E);
            Assert.True(Scenes.RunUntil(() => delivered.Count == 2, 300));
            Assert.Equal(FirstStreet104, delivered[1].Address);

            // The day's clock runs on as well: a minute at most over the fade.
            int minute = TimeManager.Instance.Timer.GameTime.Minute;
            Lua.Run("FadeToBlack(0.1)");
            Engine.Run(30);
            Assert.InRange(TimeManager.Instance.Timer.GameTime.Minute - minute, 20, 21);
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
        MailboxHandler handler = WalkToMailbox(player, FirstStreet103);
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
        Press(KeyCode.E);
        Lua.Run("FadeToBlack(0.1)");
        Engine.Run(30);

        Assert.Equal(minute, TimeManager.Instance.Timer.GameTime.Minute);
    }

    /// <summary>
    /// Driving the truck out of E First Street falls back to Main Street; driving on into Heron
    /// Circle makes it the last street.
    /// </summary>
    [Fact]
    public void DrivingIntoAStreetTriggerSetsLastStreetAndLeavingFallsBack()
    {
        StartEndlessOnFoot();
        Transform door = PlayerManager.Instance.MailTruckStatic.GetComponentInChildren<VanTransitionTrigger>().transform;
        PlayerManager.Instance.PlayerController.transform.position = door.position;
        Engine.Run(5);
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => PlayerManager.Instance.IsInVehicle && !CameraManager.Instance.IsFadeActive, 900));
        // Parked on E First Street, facing Heron Circle to the north.
        GameManager.Instance.VehicleController.transform.SetPositionAndRotation(new Vector3(-120f, 0f, 130f), Quaternion.identity);
        Engine.Run(2);
        Assert.Equal(Street.E_First_Street, PlayerManager.Instance.LastStreet);

        Input.SetKey(KeyCode.W, true);
        Assert.True(Scenes.RunUntil(() => PlayerManager.Instance.LastStreet == Street.Main_Street, 300));
        Assert.True(Scenes.RunUntil(() => PlayerManager.Instance.LastStreet == Street.Heron_Circle, 300));
        Input.SetKey(KeyCode.W, false);
    }

    // ---- cargo and inventory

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

    // ---- parcel at a door

    /// <summary>A new game with Beth's house; her parcel quest is active, as the day's dialogue sets it.</summary>
    private static PlayerManager StartAtBethsStreet()
    {
        PlayerManager player = StandAtCargoDoor();
        QuestLog.SetQuestState("Beth Parcel", QuestState.Active);
        return player;
    }

    private static InteractableDoorbell WalkToBethsDoor(PlayerManager player)
    {
        InteractableDoorbell bell = Object.FindObjectOfType<QuestDoor>().GetComponent<InteractableDoorbell>();
        player.PlayerController.transform.position = bell.transform.position + new Vector3(0.5f, 0f, -0.8f);
        Engine.Run(20);
        return bell;
    }

    /// <summary>
    /// Day 2's start-of-day conversation starts Beth's quest (SetQuestState) and dates it on
    /// her parcel's day: the agenda lists it and her door offers Ring.
    /// </summary>
    [Fact]
    public void TheParcelDaysConversationStartsBethsQuestForTheAgendaAndHerDoor()
    {
        SkipToDayTwo();
        Assert.Equal(QuestState.Active, QuestLog.GetQuestState("Beth Parcel"));
        Assert.Equal("active", Lua.Run("return CurrentQuestState(\"Beth Parcel\")").asString);

        Press(KeyCode.Tab);
        Assert.Equal("- Bring Beth her parcel.", PlayerAgenda.Instance.UIDays[1].NotesText.text);
        Press(KeyCode.Tab);
        Assert.Equal(DoorBellAction.Ring, WalkToBethsDoor(PlayerManager.Instance).GetComponent<QuestDoor>().currentActionState);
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

        // Her line ends the quest: back at her door, no ring is offered.
        Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Beth Parcel"));
        player.PlayerController.transform.position = bell.transform.position + new Vector3(0f, 0f, -10f);
        Engine.Run(20);
        Assert.Equal(DoorBellAction.None, WalkToBethsDoor(player).currentActionState);
    }

    /// <summary>
    /// Day 2 with keys and walks: its parcel from the cargo door rung in at Beth's door, its two
    /// letters into their mailboxes, the truck taken to the post office and Interact there; the
    /// evening call and the hub's going to bed lead to day 3, with its own mail and an autosave.
    /// </summary>
    [Fact]
    public void DeliveringAllTheDaysMailAndEndingTheWorkdayLeadsThroughTheEveningToDayThreesMail()
    {
        PlayerManager player = StandAtCargoDoor();
        Assert.Equal(2, Assert.Single(Metas()).Time.Day);
        OpenCargoDoor(player);
        Press(KeyCode.E);
        WaitForCargoDoorToClose();
        WalkToBethsDoor(player);
        Press(KeyCode.E);
        // Beth's conversation hands the parcel over; the door's fades then give the player back.
        Assert.True(Scenes.RunUntil(() => !player.IsHoldingPackage && !DialogueManager.isConversationActive && !CameraManager.Instance.IsFadeActive && CameraManager.Instance.CameraFade.alpha == 0f, 900));

        WalkToMailbox(player, FirstStreet103);
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => Shows("Another one delivered."), 300));
        Assert.True(Scenes.RunUntil(() => !DialogueManager.isConversationActive, 300));
        WalkToMailbox(player, FirstStreet104);
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => player.HasCompletedDailyDeliveries() && Shows("That's all the mail for today."), 300));
        Assert.True(Scenes.RunUntil(() => !DialogueManager.isConversationActive, 300));

        player.PlayerController.transform.position = player.MailTruckStatic.GetComponentInChildren<VanTransitionTrigger>().transform.position;
        Engine.Run(5);
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => player.IsInVehicle && !CameraManager.Instance.IsFadeActive, 900));
        GameManager.Instance.VehicleController.transform.position = GameObject.Find("Complete Day Zone").transform.position;
        Engine.Run(5);
        Press(KeyCode.E);
        FlowHandler flow = GameManager.Instance.FlowHandler;
        Assert.True(Scenes.RunUntil(() => flow.CurrentState == FlowHandler.State.EveningCall && Shows("Hi Mom, it's me. The day went fine."), 900));
        // The call ends by itself; the evening hub then offers going to bed.
        Assert.True(Scenes.RunUntil(() => flow.CurrentState == FlowHandler.State.EveningEvent && DialogueManager.isConversationActive && DialogueManager.conversationView.isShowingResponseMenu, 900));
        ChooseResponse("Go to bed");
        Assert.True(Scenes.RunUntil(() => flow.CurrentState == FlowHandler.State.Workday && !flow.TransitionShown, 1500));

        Assert.Equal(3, TimeManager.Instance.Timer.GameTime.Day);
        Assert.Equal(new[] { "Heron_Circle 203", "Heron_Circle 205" }, player.DeliveryData.Deliveries.Select(m => m.Address.Street + " " + m.Address.Number));
        // The day's autosave has taken the place of day 2's.
        Assert.True(Scenes.RunUntil(() => Metas().Length == 1 && Metas()[0].Time.Day == 3, 600));
        Assert.True(Metas()[0].IsAutosave);
    }

    /// <summary>
    /// An endless day with keys and walks: each letter into its address's mailbox, each parcel
    /// from the cargo door rung in at its address's door (no resident: the doorbell takes it), the
    /// truck taken to the post office and Interact there; the next day starts with its mail.
    /// The draw is the clock's (the weather reseeds Random each frame), so days go on until one
    /// has had a parcel.
    /// </summary>
    [Fact]
    public void AnEndlessDaysMailIsDeliveredAtItsAddressesAndTheDayEndsAtThePostOffice()
    {
        StartEndlessOnFoot();
        PlayerManager player = PlayerManager.Instance;
        FlowHandler flow = GameManager.Instance.FlowHandler;
        for (int parcels = 0; parcels == 0; )
        {
            parcels = player.DeliveryData.MailInTruck.Count;
            foreach (Mail letter in player.DeliveryData.MailInventory.ToList())
            {
                player.PlayerController.transform.position = MailboxAt(letter.Address).transform.position + new Vector3(1f, 0f, 0f);
                Engine.Run(20);
                Press(KeyCode.E);
                Assert.True(Scenes.RunUntil(() => player.DeliveryData.MailDelivered.Contains(letter) && !DialogueManager.isConversationActive, 600));
            }
            for (int i = 0; i < parcels; i++)
            {
                player.PlayerController.transform.position = Object.FindObjectOfType<CargoDoorHandler>().transform.position + new Vector3(0.5f, 0f, -0.8f);
                Engine.Run(20);
                OpenCargoDoor(player);
                Press(KeyCode.E);
                WaitForCargoDoorToClose();
                InteractableDoorbell bell = System.Array.Find(Object.FindObjectsOfType<InteractableDoorbell>(), b => b.Address == player.PackageHeld.Address);
                player.PlayerController.transform.position = bell.transform.position + new Vector3(0.5f, 0f, -0.8f);
                Engine.Run(20);
                Press(KeyCode.E);
                Assert.True(Scenes.RunUntil(() => !player.IsHoldingPackage && !CameraManager.Instance.IsFadeActive, 900));
            }
            Assert.True(player.HasCompletedDailyDeliveries());

            EnterTruck();
            GameManager.Instance.VehicleController.transform.position = GameObject.Find("Complete Day Zone").transform.position;
            Engine.Run(5);
            Press(KeyCode.E);
            Assert.True(Scenes.RunUntil(() => flow.CurrentState == FlowHandler.State.NextDay, 900));
            Assert.True(Scenes.RunUntil(() => flow.CurrentState == FlowHandler.State.Workday && !flow.TransitionShown && !CameraManager.Instance.IsFadeActive, 900));
            Assert.True(player.DeliveryData.Deliveries.Count > 0 && player.DeliveryData.MailDelivered.Count == 0);
        }
    }

    /// <summary>Whether the dialogue is showing the line.</summary>
    private static bool Shows(string line) => DialogueManager.isConversationActive && DialogueManager.currentConversationState.subtitle.formattedText.text == line;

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
