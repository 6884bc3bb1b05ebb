using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void BootShowsSplashThenMainMenuWithContinueAndLoadHiddenWithoutSaves()
    {
        SceneManager.LoadScene(Scenes.Boot);
        Engine.Run(900);

        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
        Assert.True(StartupScreen.HasShownSplash);
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        Assert.False(menu.ContinueGameButton.gameObject.activeSelf);
        Assert.False(menu.LoadGameButton.gameObject.activeSelf);
    }
}
