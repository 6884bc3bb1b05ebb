/*
 * Plays a scrolling credits sequence with music, driven by a timer that Update advances. Awake
 * records the panel's start position and scroll range. OnEnable resets the visuals and the timer,
 * then starts a coroutine that switches the music over and, for the end-game variant, silences
 * game audio. Update evaluates animation curves against the timer to fade the logo and background
 * and move the panel, then ends the run at a time that depends on the variant. StopCredits and
 * OnDisable both stop the music and clear the static AreCreditsPlaying flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using PixelCrushers;
using Lanmevia;

public class CreditsManager : MonoBehaviour
{
	/// <summary>
	/// Set only after the start coroutine resumes, and cleared when credits finish, stop or are
	/// disabled.
	/// </summary>
	public static bool AreCreditsPlaying = false;
	public bool EndGameVersion = false;

	[Header("Animation")]

	public float Timer = 0.0f;

	[SerializeField]
	private float showBackButtonDelay = 30f;
	public float EndTimeEndGameVersion = 270f;
	public float EndTimeMainMenuVersion = 265f;

	/// <summary>
	/// Maps elapsed seconds to a fraction of creditsCanvasHeight, which gives the panel's vertical
	/// position.
	/// </summary>
	public AnimationCurve CreditsYPosition;
	private float creditsCanvasHeight;

	[Header("Content")]

	public StudioEventEmitter CreditsMusicEmitter;
	public CampaignDependentReference<EventReference> CreditsEventReference;
	public CampaignDependentReference<EventReference> EndGameEventReference;
	public Image LakeLogo;
	public AnimationCurve LakeLogoFadeCurve;
	public Image BackgroundImage;
	public AnimationCurve BackgroundImageFadeCurve;
	private bool hasFinished = false;

	public RectTransform CreditsPanel;
	private Vector3 creditsPanelStartPosition;

	[Header("Menu")]
	public Button BackButton;
	public MainMenuController MenuController;
	public GameObject MainMenuMusicEventEmitter;

	public bool setTransformOffset = false;

	/// <summary>
	/// With setTransformOffset on, this scales the rect's width by min(canvas width, 1920)/1920 and
	/// copies the result to the panel width. For example, width 960 on a 1280-wide canvas gives
	/// 960/1920*1280 = 640. A canvas 1920 or wider leaves the width unchanged.
	/// </summary>
	void Awake() {
		if (setTransformOffset)
		{
			var canvasRectTransform = GetComponentInParent<Canvas>().transform as RectTransform;
			var rectTransform = transform as RectTransform;

			var sizeDelta = rectTransform.sizeDelta;
			var anchoredPosition = rectTransform.anchoredPosition;
			anchoredPosition.x = sizeDelta.x / 1920.0f * Mathf.Min(canvasRectTransform.sizeDelta.x, 1920);

			rectTransform.anchoredPosition = anchoredPosition;

			var localPosition = (Vector2)rectTransform.localPosition;
			localPosition.x = sizeDelta.x / 1920.0f * Mathf.Min(canvasRectTransform.sizeDelta.x, 1920);

			rectTransform.localPosition = anchoredPosition;
			CreditsPanel.sizeDelta = new Vector2(anchoredPosition.x, CreditsPanel.sizeDelta.y);
			sizeDelta.x = sizeDelta.x / 1920.0f * Mathf.Min(canvasRectTransform.sizeDelta.x, 1920);
			rectTransform.sizeDelta = sizeDelta;
		}

        // Captured once here so every OnEnable can put the panel back at its unscrolled position.
        creditsPanelStartPosition = CreditsPanel.localPosition;
        // Scroll range used by Update is the panel height minus 1100, so a 5100-high panel moves
        // 4000 units at curve value 1.
        creditsCanvasHeight = CreditsPanel.rect.height - 1100;
	}

	void OnEnable() {
		CreditsMusicEmitter.ChangeEvent(EndGameVersion ? EndGameEventReference.GetValue() : CreditsEventReference.GetValue());
		LakeLogo.color = new Color(1,1,1,0);
		if (BackgroundImage != null) {
			BackgroundImage.color = new Color(0,0,0,0);
		}

		CreditsPanel.localPosition = creditsPanelStartPosition;

        Timer = 0.0f;
		StartCoroutine(StartCredits());
	}

	IEnumerator StartCredits() {
		if (MainMenuMusicEventEmitter != null) {
			MainMenuMusicEventEmitter.gameObject.SetActive(false);
		}
		CreditsMusicEmitter.Play();

		if (EndGameVersion) {
			IsPlayingCreditsEndGame = true;
			Singleton<GameManager>.Instance.AudioController.DisableMusic();
			Singleton<CharacterManager>.Instance.StopDinerRadio();
			foreach (var radioEmitter in Singleton<GameManager>.Instance.AudioController.RadioController.RadioEmitters) {
				radioEmitter.Emitter.Stop();
			}
			BackButton.gameObject.SetActive(false);

			if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
			{
				CreditsMusicEmitter.EventInstance.setVolume(SEGR_END_GAME_MUSIC_VOLUME);
			}
		}

		// AreCreditsPlaying is raised only after this yield, one step after the music starts.
		yield return new WaitForSeconds(0);
		AreCreditsPlaying = true;
		hasFinished = false;

		// Turns this cancel input flag off while credits run, and StopCredits turns it back on.
		if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && PixelCrushers.DialogueSystem.DialogueManager.HasInstance)
		{
			PixelCrushers.DialogueSystem.DialogueManager.instance.displaySettings.inputSettings.cancel.useInControlSupport = false;
		}
	}

			private const float SEGR_END_GAME_MUSIC_VOLUME = 0.15f;
    public static bool IsPlayingCreditsEndGame = false;

    void Update() {
		// While a Seasons Greetings dialogue shows its continue button, the timer stays frozen,
		// which pauses fades, scrolling and the end check.
		if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && PixelCrushers.DialogueSystem.DialogueManager.HasInstance && PixelCrushers.DialogueSystem.DialogueManager.instance.standardDialogueUI.IsShowingContinueButton)
		{
			return;
		}
		Timer += Time.deltaTime;
		// Fades run only in the first six seconds, and after that the last alpha set stays.
		if (Timer >= 0 && Timer <= 6) {
			LakeLogo.color = new Color(1, 1, 1, LakeLogoFadeCurve.Evaluate(Timer));
			if (BackgroundImage != null) {
				BackgroundImage.color = new Color(0, 0, 0, BackgroundImageFadeCurve.Evaluate(Timer));
			}
		}

		CreditsPanel.anchoredPosition = new Vector3(0, CreditsYPosition.Evaluate(Timer) * creditsCanvasHeight, 0);
		if (Timer >= 1) {
			if (EndGameVersion) {
				// Show "Back" button after a bit of time.
				if (Timer >= showBackButtonDelay && !BackButton.gameObject.activeSelf) {
					BackButton.gameObject.SetActive(true);
				}
			}

			if (Timer >= (EndGameVersion ? EndTimeEndGameVersion : EndTimeMainMenuVersion)) {
				if (EndGameVersion)
				{
					// hasFinished limits this block to one pass, because the object stays enabled
					// and Update keeps running.
					if (!hasFinished)
					{
						if (GameManager.CurrentCampaign != Campaign.SeasonsGreetings)
						{
							Singleton<GameManager>.Instance.QuitToMenuCredits();
						}

						hasFinished = true;
						AreCreditsPlaying = false;
					}
				} else {
					// StopCredits deactivates this object, so Update stops and OnDisable runs.
					StopCredits();
				}
			}
		}
	}

	public void StopCredits()
	{
		CreditsMusicEmitter.Stop();
		IsPlayingCreditsEndGame = false;
		if (MainMenuMusicEventEmitter != null) {
			MainMenuMusicEventEmitter.gameObject.SetActive(true);
		}
		if (MenuController != null) {
			MenuController.Menu.gameObject.SetActive(true);
		}

		gameObject.SetActive(false);
        AreCreditsPlaying = false;

		if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && PixelCrushers.DialogueSystem.DialogueManager.HasInstance)
		{
			PixelCrushers.DialogueSystem.DialogueManager.instance.displaySettings.inputSettings.cancel.useInControlSupport = true;
		}
	}

	void OnDisable() {
		CreditsMusicEmitter.Stop();
		// OnEnable sets Timer back to 0 before the next run, so this value only holds while the
		// object is disabled.
		Timer = 4f;
		LakeLogo.color = new Color(LakeLogo.color.r, LakeLogo.color.g, LakeLogo.color.b, 0);
		if (BackgroundImage != null) {
			BackgroundImage.color = new Color(BackgroundImage.color.r, BackgroundImage.color.g, BackgroundImage.color.b, 0);
		}
        AreCreditsPlaying = false;
	}
}
