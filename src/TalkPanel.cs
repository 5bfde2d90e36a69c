/*
 * Fills a fixed set of photo buttons from talk entries, each button loading a section when
 * pressed, and plays the handler's "Default" animation. activateTalkPanel and deactivateTalkPanel
 * bracket the panel's use with the HideButtons and ShowButtons notifications. A button's callback
 * calls deactivateTalkPanel before it loads its section.
 */
using System.Collections.Generic;
using UnityEngine;

public class TalkPanel : MercuryMouseActions
{
	public PhotoButton[] buttons;

	private GameObjectHandler handler;

	private string imagePathPrefix = "GAML/Images/";

	private void Awake()
	{
		this.handler = this.GetComponent<GameObjectHandler> ();

		// Registers talkPanel under the command name "talkPanel" in the inherited extraCommands
		// table.
		this.extraCommands ["talkPanel"] = this.talkPanel;
	}

	public void talkPanel(Dictionary<string, object> chunk=null)
	{
		this.handler.runAnimations ("Default", true, true);
	}

	public void activateTalkPanel(List<Dictionary<string, object>> talkList)
	{
		foreach (var button in buttons)
		{
			button.gameObject.SetActive (false);
		}

		// Entry i fills buttons[i]. Each entry's "value" dictionary supplies the sectionID, the
		// link text and an image name, which is loaded from Resources under the prefix. Buttons
		// past the end of the list stay hidden.
		for (int i = 0; i < talkList.Count; i++)
		{
			var talkdata = talkList[i];
			var talkobject = talkdata["value"] as Dictionary<string, object>;
			var button = buttons [i];

			// sectionID is declared inside the loop, so each callback captures its own value.
			int sectionID = BBSystemHelper.intFromHashObject(talkobject ["sectionID"]);
			button.text.text = talkobject ["link"] as string;

			var imagename= talkobject["image"] as string;
			var sprite= Resources.Load<Sprite>(this.imagePathPrefix + imagename);
			button.image.sprite=sprite;
			button.callback=()=>
			{
				this.deactivateTalkPanel();
				BBMasterLayout.instance.waitMode = BBWaitMode.NONE;
				BBMasterLayout.instance.loadSection(sectionID);
			};

			button.gameObject.SetActive(true);
		}

		// hide the buttons while the talk panel is shown
		BBNotificationServer.instance.postNotification("HideButtons");
		this.handler.runAnimations("Default", true, true);
	}

	public void deactivateTalkPanel()
	{
		// make the buttons visible again
		BBNotificationServer.instance.postNotification("ShowButtons");
		this.handler.runAnimations("Default", false, true);
	}
}
