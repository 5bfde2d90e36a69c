/*
 * Registers for BBSectionDidChange in Start; the method of that name writes the character's
 * current section ID into the text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateSectionNumber : MonoBehaviour
{
	public Text text;

	void Start()
	{
		BBNotificationServer.instance.addObserver(this.gameObject, "BBSectionDidChange");
	}

	public void BBSectionDidChange()
	{
		this.text.text = BBGameController.instance.character.currentSectionID.ToString();
	}
}
