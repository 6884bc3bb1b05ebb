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
        Assert.Equal(5, data.Deliveries.Count);
        Assert.Equal(new[] { "E_First_Street 103", "E_First_Street 104", "E_First_Street 104", "Heron_Circle 205" },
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

    private static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Step();
        Input.SetKey(key, false);
        Engine.Step();
    }

    /// <summary>Puts the player on foot beside the parked truck's cargo door.</summary>
    private static CargoDoorHandler StandAtCargoDoor()
    {
        GameManager.Instance.EnablePlayerPostIntro();
        Lua.Run("FadeFromBlack(0.1)");
        CargoDoorHandler cargo = Object.FindObjectOfType<CargoDoorHandler>();
        PlayerManager.Instance.PlayerController.transform.position = cargo.GetComponent<PlayerInteractable>().PlayerTarget.position;
        Engine.Run(20);
        return cargo;
    }

    [Fact]
    public void DraftCargo()
    {
        Assert.True(Scenes.LoadWorld());
        PlayerManager player = PlayerManager.Instance;
        CargoDoorHandler cargo = StandAtCargoDoor();
        PlayerAnimationController animation = player.PlayerController.GetComponentInChildren<PlayerAnimationController>();
        System.Console.WriteLine("inrange " + cargo.GetComponent<PlayerInteractable>().InRange + " state " + cargo.currentActionState);
        Press(KeyCode.E);
        Engine.Run(60);
        System.Console.WriteLine("open " + CargoDoorHandler.InventoryOpen);
        animation.AnimateCargoOpen();
        animation.AnimateCargoOpenDone();
        Engine.Run(5);
        System.Console.WriteLine("ui " + player.worldSpaceMailTruckInventory.IsShowingUI() + " truck " + player.DeliveryData.MailInTruck.Count + " hands " + player.DeliveryData.MailInventory.Count);
        Press(KeyCode.E);
        Engine.Run(5);
        System.Console.WriteLine("ui " + player.worldSpaceMailTruckInventory.IsShowingUI() + " truck " + player.DeliveryData.MailInTruck.Count + " hands " + player.IsHoldingPackage);
    }
}
