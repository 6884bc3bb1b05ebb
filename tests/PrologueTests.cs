// The prologue and the day-1 intro tutorial of a new Classic game, played from the
// dialogue data's conversations.
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

public class PrologueTests : GameTest
{
    private static GameManager Game => GameManager.Instance;

    [Fact]
    public void NewClassicGamePlaysThePrologueThenTheIntroAndTheTutorialWhoseLastStepEndsTheDayIntoDayTwo()
    {
        Assert.True(Scenes.LoadWorld());
        PlayableDirector prologue = Game.PrologueDirector;
        Assert.Equal("Prologue Sequence", prologue.name);
        Assert.Equal(PlayState.Playing, prologue.state);
        Assert.True(GameObject.Find("Meredith Weiss Prologue").activeSelf);
        GameObject receiver = GameObject.Find("Phone Receiver");
        Assert.Equal("Hand", receiver.transform.parent.name);
        Assert.False(PlayerManager.Instance.PlayerController.gameObject.activeSelf);
        // The prologue's timeline has started its conversation, whose end hands over to the intro.
        Assert.Equal("Yes, Mom. I'll be there tomorrow.", DialogueManager.currentConversationState.subtitle.formattedText.text);

        PlayableDirector intro = Game.IntroDirector.StartIntroDirector;
        Assert.True(Scenes.RunUntil(() => intro.state == PlayState.Playing, 600));
        Assert.Null(GameObject.Find("Meredith Weiss Prologue"));
        // The call's receiver has been put away.
        Assert.False(receiver.activeSelf);
        Assert.True(GameObject.Find("First Tutorial").activeSelf);

        // The intro's conversation opens the tutorial as it ends.
        IntroTutorial tutorial = Game.Tutorial.GetComponent<IntroTutorial>();
        // The first prompt shows once the intro has faded in from black.
        Assert.True(Scenes.RunUntil(() => tutorial.Text.text == "Walk", 400));
        Assert.True(tutorial.TutorialUI.activeSelf);
        Input.SetKey(KeyCode.W, true);
        Engine.Run(5);
        Input.SetKey(KeyCode.W, false);
        Assert.True(Scenes.RunUntil(() => tutorial.currentTutorialStep == 1, 300));
        Assert.False(tutorial.TutorialSteps[0].Listener.activeSelf);
        Assert.True(tutorial.TutorialSteps[1].Listener.activeSelf);
        Assert.True(Scenes.RunUntil(() => tutorial.Text.text == "Look around", 300));

        // Looking around, then entering the house ends the day: the evening call, then day 2.
        Input.SetAxis("Mouse X", 1f);
        Engine.Run(5);
        Input.SetAxis("Mouse X", 0f);
        Assert.True(Scenes.RunUntil(() => tutorial.currentTutorialStep == 2, 300));
        Assert.True(Scenes.RunUntil(() => tutorial.Text.text == "Enter the house", 300));
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => DialogueManager.isConversationActive && DialogueManager.currentConversationState.subtitle.formattedText.text == "Hi Mom, it's me. The day went fine.", 900));
        Assert.Equal(FlowHandler.State.EveningCall, Game.FlowHandler.CurrentState);
        Assert.True(Scenes.RunUntil(() => Game.FlowHandler.CurrentState == FlowHandler.State.Workday && !Game.FlowHandler.TransitionShown, 1500));

        Assert.Equal(2, TimeManager.Instance.Timer.GameTime.Day);
        // Day 2's start-of-day conversation has set its mail.
        Assert.Equal(3, PlayerManager.Instance.DeliveryData.Deliveries.Count);
    }

    /// <summary>
    /// The prologue's conversation turns the apartment laptop to its logo screen, which shows
    /// its first line and types the next; later dialogue scripts pick another screen, which shows
    /// its first line, and type its next line out.
    /// </summary>
    [Fact]
    public void DialogueScriptsShowAndTypeTextOnTheApartmentLaptop()
    {
        Assert.True(Scenes.LoadWorld());
        Laptop laptop = Object.FindObjectOfType<Laptop>();
        Assert.True(laptop.ScreenPanel[1].activeSelf);
        Assert.True(Scenes.RunUntil(() => laptop.OnScreenText[1].text.StartsWith("ADDIT\nConnecting..."), 300));

        Lua.Run("SetLaptopScreenText(3)");
        Engine.Step();
        Assert.True(laptop.ScreenPanel[2].activeSelf);
        Assert.StartsWith("1 new message", laptop.OnScreenText[1].text);

        Lua.Run("AddLaptopScreenText()");
        Assert.True(Scenes.RunUntil(() => laptop.OnScreenText[1].text.StartsWith("1 new message\nAre you coming home?"), 600));
    }
}
