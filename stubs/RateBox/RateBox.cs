// Stand-in for PaperPlaneTools Rate Box (the "rate this app" prompt asset). Not the real asset; see README.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PaperPlaneTools
{
	/// <summary>
	/// The prompt: Instance is the scene's RateBox (a bare one if the scene has none). Show asks unless the player has
	/// rated or chosen "never" (kept in PlayerPrefs); ForceShow always asks. The texts go to the scene's prompt object;
	/// its buttons call Rate / Postpone / Reject, each of which hides the prompt and runs onDismiss (wired in the scene).
	/// Rate opens rateUrl. Without a reject text the reject button is hidden.
	/// </summary>
	public class RateBox : MonoBehaviour
	{
		public GameObject prompt;
		public Text titleText, messageText, rateText, postponeText, rejectText;
		public string rateUrl;
		public UnityEvent onDismiss = new UnityEvent();

		public bool isShowing;
		public string title, message, rateButton, postponeButton, rejectButton;

		static RateBox instance;
		public static RateBox Instance
		{
			get
			{
				if (instance == null) instance = FindObjectOfType<RateBox>();
				if (instance == null) instance = new GameObject("RateBox").AddComponent<RateBox>();
				return instance;
			}
		}

		public void Show() { Show("Rate this app", "If you enjoy it, would you take a moment to rate it?", "Rate", "Later", "Never"); }
		public void Show(string title, string message, string rateButton, string postponeButton, string rejectButton)
		{
			if (PlayerPrefs.GetInt("RateBoxRated") == 1 || PlayerPrefs.GetInt("RateBoxRejected") == 1) return;
			ForceShow(title, message, rateButton, postponeButton, rejectButton);
		}
		public void ForceShow() { ForceShow("Rate this app", "If you enjoy it, would you take a moment to rate it?", "Rate", "Later", "Never"); }
		public void ForceShow(string title, string message, string rateButton, string postponeButton, string rejectButton)
		{
			this.title = title; this.message = message; this.rateButton = rateButton; this.postponeButton = postponeButton; this.rejectButton = rejectButton;
			isShowing = true;
			if (prompt == null) return;
			titleText.text = title; messageText.text = message; rateText.text = rateButton; postponeText.text = postponeButton;
			rejectText.text = rejectButton ?? "";
			rejectText.transform.parent.gameObject.SetActive(rejectButton != null);
			prompt.SetActive(true);
		}

		public void Rate()
		{
			PlayerPrefs.SetInt("RateBoxRated", 1);
			if (!string.IsNullOrEmpty(rateUrl)) Application.OpenURL(rateUrl);
			Dismiss();
		}
		public void Postpone() { Dismiss(); }
		public void Reject()
		{
			PlayerPrefs.SetInt("RateBoxRejected", 1);
			Dismiss();
		}

		void Dismiss()
		{
			isShowing = false;
			if (prompt != null) prompt.SetActive(false);
			onDismiss.Invoke();
		}
	}
}
