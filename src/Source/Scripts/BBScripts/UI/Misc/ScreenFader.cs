/*
 * Runs screen fades and flashes by animating the alpha and colour of one Image, offered as named
 * commands that take a dictionary of string parameters. Each command reads optional overrides from
 * the dictionary and stops coroutines running on this component. It then passes a per-step
 * delegate to BBAnimationHelper.lerpMe, with easing or with the helper's flash curve.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Globalization;
using System;

public class ScreenFader : MercuryMouseActions
{
	public Image fadeImage;
	public Color fadeColor = Color.black;

	void Awake()
	{
		extraCommands["fadeIn"] = doFadeInCommand;
		extraCommands["fadeOut"] = doFadeOutCommand;
		extraCommands["flash"] = doFlashCommand;
	}

	void doFadeInCommand(Dictionary<string, object> chunk)
	{
		float time = 2.0f;

		// A supplied value entry is the duration in seconds, parsed with invariant culture so
		// "0.5" works under any locale. The default is 2.
		if (chunk.ContainsKey("value") && chunk["value"] != (object)string.Empty)
		{
			time = float.Parse(chunk["value"] as string, CultureInfo.InvariantCulture);
		}

		if (fadeImage.color.a == 0)
		{
			return;
		}

		StopAllCoroutines();

		float startAlpha = fadeImage.color.a;

		BBAnimationHelper.lerpMe(this, time, delegate(float a)
		                         {
			Color c = fadeImage.color;
			// Keeps the image's current colour and scales the starting alpha down to 0.
			c.a = startAlpha * (1 - a);
			fadeImage.color = c;
		}, null, 	BBAnimationHelper.instance.easeInEaseOut);
	}

	void doFadeOutCommand(Dictionary<string, object> chunk)
	{
		float time = 2.0f;

		if (chunk.ContainsKey("value") && chunk["value"] != (object)string.Empty)
		{
			time = float.Parse(chunk["value"] as string, CultureInfo.InvariantCulture);
		}

		if (fadeImage.color.a == 1)
		{
			return;
		}

		StopAllCoroutines();

		float startAlpha = fadeImage.color.a;

		BBAnimationHelper.lerpMe(this, time, delegate(float a)
		                         {
			Color c = fadeColor;
			// Uses fadeColor's RGB and moves alpha from its start toward 1. Example: a start of
			// 0.25 at step 0.5 gives 0.625.
			c.a = startAlpha + ((1 - startAlpha) * a);
			fadeImage.color = c;
		}, null,	 	BBAnimationHelper.instance.easeInEaseOut);
	}

	void doFlashCommand(Dictionary<string, object> chunk)
	{
		StopAllCoroutines();

		float time = BBConfigManager.instance.floatForKey("default flash time");

		if (time == 0)
		{
			time = 0.5f;
		}

		if (chunk.ContainsKey("time") && chunk["time"] != (object)string.Empty)
		{
			time = float.Parse(chunk["time"] as string, CultureInfo.InvariantCulture);
		}

		string colorString = BBConfigManager.instance.stringForKey("default flash color");

		if (colorString == null || colorString == string.Empty)
		{
			colorString = "FFFFFF88";
		}

		if (chunk.ContainsKey("value") && chunk["value"] != (object)string.Empty)
		{
			colorString = chunk["value"] as string;
		}

		int r = 256;
		int g = 256;
		int b = 256;
		int a = 255;
		
		
		// Pairs are read as RRGGBB with an optional AA. A pair that fails to parse becomes 0, and
		// alpha stays 255 for six-character strings. Example: "00FF00" gives opaque green.
		int.TryParse(colorString.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out r);
		int.TryParse(colorString.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out g);
		int.TryParse(colorString.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b);
		
		if (colorString.Length == 8)
			int.TryParse(colorString.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out a);
		
		Color flashColor = new Color(r / 255f, g / 255f, b / 255f, a / 255f);

		Action onFinish = null;

		if (chunk.ContainsKey("onFinish"))
		{
			onFinish = chunk["onFinish"] as Action;
		}

		Action onPeak = null;
		float peakTime = 0;

		if (chunk.ContainsKey("onPeak"))
		{
			onPeak = chunk["onPeak"] as Action;

			float peakHeight = 0;

			// Finds the first keyframe with the highest value above 0. If there is none, peakTime
			// stays 0 and onPeak fires as soon as t reaches 0.
			foreach (Keyframe k in BBAnimationHelper.instance.flash.keys)
			{
				if (k.value > peakHeight)
				{
					peakHeight = k.value;
					peakTime = k.time;
				}
			}
		}

		float startAlpha = fadeImage.color.a;
		float endAlpha = flashColor.a;

		BBAnimationHelper.lerpMe(this, time, delegate(float t) {
			float alpha = BBAnimationHelper.instance.flash.Evaluate(t);

			Color c = flashColor;
			// The curve value blends from the image's current alpha (at 0) to the flash colour's
			// alpha (at 1).
			c.a = startAlpha + ((endAlpha - startAlpha) * alpha);
			fadeImage.color = c;

			if (onPeak != null && t >= peakTime)
			{
				onPeak.Invoke();
				// Cleared after one call so the peak callback fires only once.
				onPeak = null;
			}
			
		}, delegate() {
			if (onFinish != null)
			{
				onFinish.Invoke();
			}
		});
	}
}
