/*
 * Lets dialogue Lua scripts show a text over a fade to black. While the component is enabled it
 * registers ShowDateTimeText with the Dialogue System's Lua environment. Each call sets the text
 * and runs four fades in strict sequence: image to black, text in as white, a hold of
 * ObscuredDuration, text out, then image back to clear.
 */
using System.Collections;
using Lanmevia;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

public class DialogueFadeText : MonoBehaviour
{
	[Tooltip("Dialogue/UI text used to display value")]
	public Text Text;
	[Tooltip("Image used for fade to/from black")]
	public Image Image;

	public float FadeToBlackDurationImage = 1f;
	public float FadeToBlackDurationText = 1f;
	public float ObscuredDuration = 1f;
	public float FadeFromBlackDurationImage = 1f;
	public float FadeFromBlackDurationText = 1f;

	private void OnEnable()
	{
		RegisterLuaFunctions();
	}

	private void OnDisable()
	{
		UnregisterLuaFunctions();
	}

	private void UnregisterLuaFunctions()
	{
		Lua.UnregisterFunction("ShowDateTimeText");
	}

	private void RegisterLuaFunctions()
	{
		// The lambda is never run; it only supplies the MethodInfo, and nameof keeps the
		// registered name equal to the string that OnDisable unregisters.
		Lua.RegisterFunction(nameof(ShowDateTimeText), this, SymbolExtensions.GetMethodInfo(() => ShowDateTimeText(string.Empty)));
	}

	private void ShowDateTimeText(string text)
	{
		Text.text = text;
		// Each call starts its own routine, so a second call before the first finishes runs a
		// second fade sequence on the same Text and Image.
		StartCoroutine(ShowTextRoutine());
	}

	private IEnumerator ShowTextRoutine()
	{
		var code = StartCoroutine(Fade(FadeToBlackDurationImage, Color.clear, Color.black, Image));
		yield return code;

		var code2 = StartCoroutine(Fade(FadeToBlackDurationText, Color.clear, Color.white, Text));
		yield return code2;

		yield return Yielders.Get(ObscuredDuration);

		var code3 = StartCoroutine(Fade(FadeFromBlackDurationText, Color.white, Color.clear, Text));
		yield return code3;

		var code4 = StartCoroutine(Fade(FadeFromBlackDurationImage, Color.black, Color.clear, Image));
		yield return code4;
	}

	private IEnumerator Fade(double duration, Color start, Color end, Graphic graphic)
	{
		var i = 0.0f;
		// Progress advances by deltaTime divided by duration, so a 2-second fade at 60 fps adds
		// about 0.0083 per frame and needs roughly 120 frames to pass 1.
		var rate = 1.0f / (float) duration;
		while (i <= 1.0f)
		{
			i += Time.deltaTime * rate;

			// Color.Lerp clamps the progress to 1, and once the colour equals the target it stops
			// being written while the loop runs out.
			if (graphic.color != end)
			{
				graphic.color = Color.Lerp(start, end, i);
			}

			yield return null;
		}

		yield return null;
	}
}
