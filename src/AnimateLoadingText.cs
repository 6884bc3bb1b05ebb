/*
 * Cycles a TextMeshProUGUI label through "Loading", "Loading.", "Loading.." and "Loading..." while
 * the component is enabled, holding each step for WaitTime seconds; each enable restarts the cycle
 * from the bare word.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lanmevia;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class AnimateLoadingText : MonoBehaviour
{
	private TextMeshProUGUI mText;

	private TextMeshProUGUI Text
	{
		get
		{
			if (mText == null)
				mText = GetComponent<TextMeshProUGUI>();

			return mText;
		}
	}

    public float WaitTime = 1f;

    private const string original = "Loading";
    private Coroutine routine;

    private void OnEnable()
    {
        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }

        routine = StartCoroutine(AnimateText(new string[] { "", ".", "..", "..." }));
    }

    private void OnDisable()
    {
        StopCoroutine(routine);
        routine = null;
    }

    IEnumerator AnimateText(string[] additions)
    {
        int count = 0;

        while (true)
        {
            Text.text = original + additions[count];
            yield return Yielders.Get(WaitTime);

            // Wraps after the last suffix, so four suffixes give indexes 0, 1, 2, 3, 0; the frame
            // yield below adds one frame to each step.
            if (count < additions.Length - 1)
                count++;
            else
                count = 0;

            yield return null;
        }
    }
}
