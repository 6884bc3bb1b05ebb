/*
 * Drives an in-game laptop screen that types out lines one character at a time with keypress
 * sounds, shows a blinking underscore cursor, and slides in a logo with a startup sound. AdditText
 * maps a screen index to a list of lines. InitTextOnScreen switches to that screen and shows its
 * first line at once; each AddNextOnScreenText call queues the next line into TextToAdd, and
 * Update moves it into FullText one character at a time. Both entry points are registered for
 * dialogue Lua scripts while the component is enabled.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using PlayerPrefsWrapping;
using TMPro;
using UnityEngine;
using static PixelCrushers.DialogueSystem.SymbolExtensions;

public class Laptop : MonoBehaviour
{
    public GameObject[] ScreenPanel;
    public TextMeshProUGUI[] OnScreenText;
    /// <summary>
    /// Indexed by screen index: 0 is the prompt, 1 and 2 the prologue, 3 day 7 and 4 day 14.
    /// </summary>
    public List<string>[] AdditText;
    public List<string> DOSPromptText;
    public List<string> PrologueText;
    public List<string> Day7Text;
    public List<string> Day14Text;

    public int ScreenIndex;
    public int TextIndex;
    public string TextToAdd;
    public string FullText;

    public bool showCursor;
    public float cursorTimer;

    public RectTransform AdditLogo;
    public AnimationCurve LogoAnimationCurve;
    public bool animateLogo;
    public float logoTimer;
    public bool playedStartupSound;

    private float tickerTextTimer;
    private float tickerTextDelay;

    public EventReference ONESHOT_LAPTOPKEYPRESS_EventRef;
    public EventReference ONESHOT_ADDITSTARTUPSOUND_EventRef;

    [SerializeField]
    private bool debugging;

    private const string UNDERSCORE = "_";

    private void Awake()
    {
        AdditText = new List<string>[5];
        AdditText[0] = DOSPromptText;
        AdditText[1] = PrologueText;
        // Indices 1 and 2 share the prologue lines. Only index 1 also starts the logo animation.
        AdditText[2] = PrologueText;
        AdditText[3] = Day7Text;
        AdditText[4] = Day14Text;

        InitTextOnScreen(ScreenIndex);

        // Puts the logo at the curve's value for time 0 before any animation frame runs.
        AdditLogo.anchoredPosition = new Vector3(0, LogoAnimationCurve.Evaluate(0));
    }

    private void OnEnable()
    {
        RegisterLuaFunctions();
    }

    private void OnDisable()
    {
        UnregisterLuaFunctions();
    }

    void RegisterLuaFunctions()
    {
        // Lua numbers arrive as doubles, so the registered method takes a double and converts it.
        Lua.RegisterFunction("SetLaptopScreenText", this, typeof(Laptop).GetMethod("SetLaptopScreenText", new Type[] { typeof(double) }));
        Lua.RegisterFunction("AddLaptopScreenText", this, typeof(Laptop).GetMethod("AddNextOnScreenText", new Type[] { }));
    }

    void UnregisterLuaFunctions()
    {
        Lua.UnregisterFunction("SetLaptopScreenText");
        Lua.UnregisterFunction("AddLaptopScreenText");
    }

    public void SetLaptopScreenText(double index)
    {
        InitTextOnScreen(Convert.ToInt32(index));
    }

    public void InitTextOnScreen(int screenIndex)
    {
        ScreenIndex = screenIndex;
        // Panel 0 shows the prompt, panel 1 the prologue intro, and panel 2 is shared by indices 2
        // to 4. Text goes to OnScreenText[0] for index 0 and to OnScreenText[1] for every other
        // index.
        ScreenPanel[0].SetActive(ScreenIndex == 0);
        ScreenPanel[1].SetActive(ScreenIndex == 1);
        ScreenPanel[2].SetActive(ScreenIndex > 1);

        TextIndex = 0;
        TextToAdd = String.Empty;

        // The first line appears in full rather than being typed, which requires the list for this
        // screen to be non-empty.
        FullText = AdditText[ScreenIndex][TextIndex];
        OnScreenText[ScreenIndex == 0 ? 0 : 1].text = FullText;

        if (ScreenIndex == 1)
        {
            animateLogo = true;
        }
    }

    public void AddNextOnScreenText()
    {
        TextIndex++;

        // Past the last line, TextIndex keeps rising and any characters still waiting to be typed
        // are dropped.
        if (TextIndex < AdditText[ScreenIndex].Count)
        {
            // If the previous line is still typing, its remainder is shown at once so lines stay
            // in order.
            if (TextToAdd.Length > 0)
            {
                if (debugging)
                {
                    Debug.Log("TextToAdd still contained a few characters: " + TextToAdd);
                    Debug.Log("Added them on-screen so we can move on.");
                }

                FullText += TextToAdd;
            }

            TextToAdd = AdditText[ScreenIndex][TextIndex];

            SetTickerTextDelay();
        }
        else
        {
            TextToAdd = String.Empty;
        }
    }

    private void SetTickerTextDelay()
    {
        // Each character waits a random 0.07 to 0.09 seconds, which gives an uneven typing rhythm.
        tickerTextDelay = UnityEngine.Random.Range(0.07F, 0.09F);
    }

    private void Update()
    {
        UpdateTickerText();
        UpdateCursor();

        // The label is rebuilt every frame, and the underscore is appended only while showCursor
        // is true.
        OnScreenText[ScreenIndex == 0 ? 0 : 1].text = FullText + (showCursor ? UNDERSCORE : String.Empty);

        if (animateLogo)
        {
            AdditLogo.anchoredPosition = new Vector3(0, LogoAnimationCurve.Evaluate(logoTimer));
            logoTimer += Time.deltaTime;

            // The startup sound plays once, after one second of animation, and the animation stops
            // at three seconds.
            if (!playedStartupSound && logoTimer >= 1.0F)
            {
                FMODExtensions.PlayOneShot(ONESHOT_ADDITSTARTUPSOUND_EventRef, PlayerPrefsWrapper.GetFloat("MasterVolume", 1f), transform.position);
                playedStartupSound = true;
            }

            if (logoTimer >= 3.0F)
            {
                animateLogo = false;
            }
        }
    }

    private void UpdateTickerText()
    {
        if (TextToAdd.Length > 0)
        {
            // At most one character is added per frame, so low frame rates slow the typing.
            tickerTextTimer += Time.deltaTime;

            if (tickerTextTimer >= tickerTextDelay)
            {
                tickerTextTimer = 0;

                FMODExtensions.PlayOneShot(ONESHOT_LAPTOPKEYPRESS_EventRef, PlayerPrefsWrapper.GetFloat("MasterVolume", 1f), transform.position);

                FullText += TextToAdd.Substring(0, 1);
                TextToAdd = TextToAdd.Substring(1, TextToAdd.Length - 1);
                SetTickerTextDelay();
            }
        }
    }

    private void UpdateCursor()
    {
        cursorTimer += Time.deltaTime;

        if (cursorTimer >= 0.5F)
        {
            // Subtracting instead of zeroing keeps the 0.5-second blink period steady despite
            // frame overshoot; for example, a timer of 0.52 becomes 0.02.
            cursorTimer -= 0.5F;

            showCursor = !showCursor;
        }
    }
}
