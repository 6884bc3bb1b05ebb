// Dialogue, NPCs and events (issue 17, I1–I5) and the dialogue-script functions the managers register (issue 7).
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

public class DialogueTests : GameTest
{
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

    // ---- helpers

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
            LuaBool noCamera = ScriptableObject.CreateInstance<LuaBool>();
            noCamera.Name = "MeredithWeiss.HasPhotoCamera";
            noCamera.Value = false;
            trigger.DatabaseConditions = new List<LuaBase> { noCamera };
            return trigger;
        });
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

    private static void ChooseResponse(string menuText)
    {
        foreach (Response response in DialogueManager.currentConversationState.pcResponses)
            if (response.formattedText.text == menuText)
                GameObject.Find("Dialogue UI").GetComponent<StandardDialogueUI>().OnClick(response);
    }
}
