/*
 * Drives a settings menu made of a main panel that slides across to named sub-panels, a yes/no
 * popup, save-slot summaries, settings toggles stored in PlayerPrefs, and a credits list built
 * from section 0 of the book. activatePanel resets the main panel and pauses the "main" content.
 * showPanel and hidePanel animate between the main panel and a sub-panel, and the panel being
 * revealed stays non-interactable until its animation ends. showPopup stores the yes and no
 * callbacks, and the matching click handler runs one of them once. Each settings change saves
 * PlayerPrefs, refreshes the controls through updateSettings and posts a notification.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(GameObjectHandler))]
public class MenuPanel : MercuryMouseActions
{
	/// <summary>
	/// Text templates shared by every MenuPanel, keyed by object name; updateCredits looks up
	/// entries named "Text" and "Title".
	/// </summary>
	public static Dictionary<string, Text> template = new Dictionary<string, Text>();

	public Text headerText;

	public CanvasGroup mainPanel;
	public CanvasGroup[] panels;
	public CanvasGroup popup;

	public Text saveAutoText;
	public Text saveManualText;
	public Button saveLoadButton;

	public Button dyslexicButton;
	public Text dyslexicText;
	public Button vfxButton;
	public Text vfxText;
	public RichTextModifier[] textModifiers;
	public Slider musicSlider;
	public Slider sfxSlider;
	public Sprite offState;
	public Sprite onState;

	public GameObject creditsObject;
	public GameObject templatesObject;

	public Text popupText;
	public Text yesText;
	public Text noText;

	public AnimationCurve curve;

	/// <summary>
	/// Horizontal slide distance, in local units, between the main panel and a sub-panel.
	/// </summary>
	public float moveAmount = 300f;

	private GameObjectHandler handler;
	private string originalHeader;

	private System.Action popupYesCallback;
	private System.Action popupNoCallback;

	void Awake()
	{
		handler = GetComponent<GameObjectHandler>();
		// When no modifiers are assigned, every RichTextModifier under this object is used,
		// inactive ones included.
		if(textModifiers == null || textModifiers.Length == 0)
			textModifiers = GetComponentsInChildren<RichTextModifier>(true);

		// Kept so hidePanel can restore the header after showPanel replaces it with a panel's
		// name.
		originalHeader = headerText.text;

		BBNotificationServer.instance.addObserver(this.gameObject, "RestoreSnapshot");

		// load templates
		if(templatesObject != null)
		{
			foreach(Text text in templatesObject.transform.GetComponentsInChildren<Text>(true))
			{
				template[text.name] = text;
			}
		}
	}

	public void activatePanel()
	{
		// Opening always starts at the main panel: every sub-panel is hidden and the main panel's
		// alpha, input and position are reset.
		foreach(CanvasGroup group in panels)
		{
			group.gameObject.SetActive(false);
		}

		mainPanel.gameObject.SetActive(true);
		mainPanel.alpha = 1f;
		mainPanel.interactable = true;
		mainPanel.transform.localPosition = Vector3.zero;

		ContentArea.pauseContent("main");
		handler.runAnimations("Default", true, true);
	}

	public void deactivatePanel()
	{
		ContentArea.unpauseContent("main");
		handler.runAnimations("Default", false, true);
	}

	public void showPanel(string panelName)
	{
		CanvasGroup panel = null;
		foreach(CanvasGroup group in panels)
		{
			// Panels are matched by GameObject name; an unknown name changes nothing.
			if(group.name == panelName)
			{
				panel = group;
				break;
			}
		}

		if(panel == null)
			return;

		headerText.text = panelName;

		// Both panels ignore input while the transition runs.
		mainPanel.interactable = false;
		panel.interactable = false;

		panel.alpha = 0f;
		panel.gameObject.SetActive(true);

		// Halfway through, with moveAmount 300, the main panel sits at x = -150 and the sub-panel
		// at x = 150, both at alpha 0.5.
		BBAnimationHelper.lerpMe(this, 0.5f, (float a) =>
		{
			panel.alpha = a;
			mainPanel.alpha = 1f - a;
			mainPanel.transform.localPosition = new Vector3(-moveAmount*a, 0);
			panel.transform.localPosition = new Vector3(moveAmount*(1f-a), 0);
		}, () =>
		{
			panel.interactable = true;
		}, curve);
	}

	public void hidePanel()
	{
		foreach(CanvasGroup group in panels)
		{
			// Each active sub-panel slides back out to the right while the main panel returns.
			if(!group.gameObject.activeInHierarchy)
				continue;

			headerText.text = originalHeader;

			group.interactable = false;

			BBAnimationHelper.lerpMe(this, 0.5f, (float a) =>
			{
				group.alpha = 1f-a;
				mainPanel.alpha = a;
				group.transform.localPosition = new Vector3(moveAmount*a, 0);
				mainPanel.transform.localPosition = new Vector3(-moveAmount*(1f-a), 0);
			},  () =>
			{
				group.gameObject.SetActive(false);
				// The main panel takes input again only after the slide ends.
				mainPanel.interactable = true;
			}, curve);
		}
	}

	public void showPopup(string message, System.Action yesCallback = null, System.Action noCallback = null, string yes = "CONTINUE", string no = "CANCEL")
	{
		popupText.text = message;
		yesText.text = yes;
		noText.text = no;

		// Both callbacks are replaced, so a no-callback left from an earlier popup does not carry
		// over.
		popupYesCallback = yesCallback;
		popupNoCallback = noCallback;

		popup.interactable = false;

		popup.alpha = 0f;
		popup.gameObject.SetActive(true);

		BBAnimationHelper.lerpMe(this, 0.3f, (float a) =>
			{
				popup.alpha = a;
			}, () =>
			{
				popup.interactable = true;
			}, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void hidePopup()
	{
		popup.interactable = false;

		popup.alpha = 1f;

		BBAnimationHelper.lerpMe(this, 0.3f, (float a) =>
			{
				popup.alpha = 1f-a;
			}, () =>
			{
				popup.gameObject.SetActive(false);
			}, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void popupYesClicked()
	{
		hidePopup();
		if(popupYesCallback != null)
		{
			var callback = popupYesCallback;
			// The field is cleared before the call, so a callback that opens another popup keeps
			// its new callback.
			popupYesCallback = null;
			callback();
		}
	}

	public void popupNoClicked()
	{
		hidePopup();
		if(popupNoCallback != null)
		{
			var callback = popupNoCallback;
			popupNoCallback = null;
			callback();
		}
	}

	public void updateSaveText()
	{
		saveAutoText.text = "No auto-save found";

		// The autosave snapshot uses an empty suffix and the manual save uses ".slot1".
		var autosave = BBGameController.instance.getSnapshot(string.Empty);
		if(autosave != null && autosave.ContainsKey("pickupConfigs") && autosave.ContainsKey("totalTime"))
		{
			var pickupConfigs = autosave["pickupConfigs"] as Dictionary<string, object>;
			if(pickupConfigs.ContainsKey("save snippet"))
			{
				saveAutoText.text = pickupConfigs["save snippet"] as string;
				System.TimeSpan playTime = System.TimeSpan.FromSeconds(System.Convert.ToDouble(autosave["totalTime"]));
				// totalTime is in seconds and shown as hours:minutes, with hours not wrapped: 5430
				// gives "01:30" and 90000 gives "25:00".
				string str = string.Format("{0:00}:{1:00}",
					(int)playTime.TotalHours,
					playTime.Minutes);
				saveAutoText.text += " — " + str;
			}
		}

		saveManualText.text = "No save found";
		// Load is enabled only when the manual save has a snippet.
		saveLoadButton.interactable = false;
		var save = BBGameController.instance.getSnapshot(".slot1");
		if(save != null && save.ContainsKey("pickupConfigs") && save.ContainsKey("totalTime"))
		{
			var pickupConfigs = save["pickupConfigs"] as Dictionary<string, object>;
			if(pickupConfigs.ContainsKey("save snippet"))
			{
				saveLoadButton.interactable = true;
				saveManualText.text = pickupConfigs["save snippet"] as string;
				System.TimeSpan playTime = System.TimeSpan.FromSeconds(System.Convert.ToDouble(save["totalTime"]));
				string str = string.Format("{0:00}:{1:00}",
					(int)playTime.TotalHours,
					playTime.Minutes);
				saveManualText.text += " — " + str;
			}
		}

		EventSystem.current.SetSelectedGameObject(this.gameObject);
	}

	public void updateSettings()
	{
		// Defaults apply when nothing is stored: dyslexic font off, effects on, music 0.65, sound
		// effects 0.5.
		bool dyslexic = PlayerPrefs.GetInt("dyslexic", 0) == 1;
		if(dyslexic)
		{
			dyslexicText.text = "ON";
			dyslexicButton.image.sprite = onState;
		}
		else
		{
			dyslexicText.text = "OFF";
			dyslexicButton.image.sprite = offState;
		}

		bool vfx = PlayerPrefs.GetInt("vfx", 1) == 1;
		// Turning the effects off pauses every text modifier, and turning them on resumes them.
		if(vfx)
		{
			foreach(RichTextModifier modifier in textModifiers)
			{
				modifier.IsPaused = false;
			}
			vfxText.text = "ON";
			vfxButton.image.sprite = onState;
		}
		else
		{
			foreach(RichTextModifier modifier in textModifiers)
			{
				modifier.IsPaused = true;
			}
			vfxText.text = "OFF";
			vfxButton.image.sprite = offState;
		}

		musicSlider.value = PlayerPrefs.GetFloat("music volume", 0.65f);
		sfxSlider.value = PlayerPrefs.GetFloat("sfx volume", 0.5f);

		EventSystem.current.SetSelectedGameObject(this.gameObject);
	}

	public void updateCredits()
	{
		// Destroy takes effect only at the end of the frame; the rebuild runs after a 0.1 s delay.
		foreach(Transform child in creditsObject.transform)
		{
			Destroy(child.gameObject);
		}

		BBAnimationHelper.playAfterDelay(this, 0.1f, () =>
			{
				BBBook book = BBBookController.instance.book;
				BBSection section = book.sectionWithID(0);

				for(int i = 0; i < section.contentChunks.Count; i++)
				{
					var chunk = section.contentChunks[i] as Dictionary<string, object>;

					string chunkType = chunk["type"] as string;

					// Only text chunks of section 0 become credit lines.
					if(chunkType != "text")
						continue;

					var rawValue = chunk["value"] as string;
					Text templateText;
					// An emphasized chunk gets an empty spacer line and uses the "Title" template.
					if(rawValue.StartsWith("{{emph:"))
					{
						GameObject newTitleObject = Instantiate(template["Text"].gameObject);
						newTitleObject.SetActive(true);
						newTitleObject.GetComponent<Text>().text = string.Empty;
						newTitleObject.transform.SetParent(creditsObject.transform);
						newTitleObject.transform.localPosition = Vector3.zero;
						newTitleObject.transform.localEulerAngles = Vector3.zero;
						newTitleObject.transform.localScale = Vector3.one;


						rawValue = rawValue.Substring("{{emph:".Length, rawValue.Length - "{{emph:".Length - "}}".Length);
						templateText = template["Title"];
					}
					else
					{
						templateText = template["Text"];
					}

					var modified = MercuryMouseActions.doSubstitutions(chunk);
					// The line shows the value after substitutions, with bold tags removed.
					string stringValue = modified["value"] as string;
					stringValue = stringValue.Replace("<b>", string.Empty);
					stringValue = stringValue.Replace("</b>", string.Empty);

					GameObject newTextObject = Instantiate(templateText.gameObject);
					newTextObject.SetActive(true);
					Text newText = newTextObject.GetComponent<Text>();
					newText.text = stringValue;
					newText.transform.SetParent(creditsObject.transform);
					// Local position, rotation and scale are reset after parenting so each line
					// lines up under the credits object.
					newText.transform.localPosition = Vector3.zero;
					newText.transform.localEulerAngles = Vector3.zero;
					newText.transform.localScale = Vector3.one;
				}
			});
	}

	public void resetGame()
	{
		// On confirmation, progress, checkpoints and the cloud save are cleared and the panel
		// closes. The book reloads 0.5 s after ResetGame is posted.
		showPopup("This will delete all progress and restart the game from the beginning. Are you sure you wish to continue?", () =>
			{
				BBGameController.instance.resetCharacter();
				PlayerPrefs.SetString("BBCheckpoints", string.Empty);
				BBGameController.instance.deleteCloudSave();
				PlayerPrefs.SetString("GameWasReloaded", "YES");
				deactivatePanel();
				BBNotificationServer.instance.postNotification("ResetGame");
				BBAnimationHelper.playAfterDelay(this, 0.5f, BBMasterLayout.instance.reloadBook);
			});
	}

	public void toggleDyslexic()
	{
		int dyslexic = PlayerPrefs.GetInt("dyslexic", 0);
		// Any stored value other than 0 toggles to 0.
		if(dyslexic == 0)
		{
			PlayerPrefs.SetInt("dyslexic", 1);
		}
		else
		{
			PlayerPrefs.SetInt("dyslexic", 0);
		}
		PlayerPrefs.Save();

		updateSettings();
		BBNotificationServer.instance.postNotification("DyslexicFontChange");
	}

	public void toggleVFX()
	{
		int vfx = PlayerPrefs.GetInt("vfx", 1);
		if(vfx == 0)
		{
			PlayerPrefs.SetInt("vfx", 1);
		}
		else
		{
			PlayerPrefs.SetInt("vfx", 0);
		}
		PlayerPrefs.Save();

		updateSettings();
		BBNotificationServer.instance.postNotification("VFXChange");
	}

	public void changeMusicVolume(float volume)
	{
		// The volume is saved at once, and VolumeChange is posted after it.
		PlayerPrefs.SetFloat("music volume", volume);
		PlayerPrefs.Save();
		BBNotificationServer.instance.postNotification("VolumeChange");
	}

	public void changeSFXVolume(float volume)
	{
		PlayerPrefs.SetFloat("sfx volume", volume);
		PlayerPrefs.Save();
		BBNotificationServer.instance.postNotification("VolumeChange");
	}
}
