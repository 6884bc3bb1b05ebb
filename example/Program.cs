// The start: the engine can't run here, so this program does the host's part. It registers the
// scene builders, loads the boot scene and runs frames until Application.Quit is called or the
// frame count given on the command line is reached.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 900;
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Boot);
        Engine.Run(frames);
        Console.WriteLine("Ran " + Time.frameCount + " frames; active scene: " + SceneManager.GetActiveScene().name);
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        if (menu != null)
            Console.WriteLine("Main menu: Continue " + Shown(menu.ContinueGameButton) + ", Load " + Shown(menu.LoadGameButton));
        return 0;
    }

    private static string Shown(Component component) => component.gameObject.activeSelf ? "shown" : "hidden";
}
