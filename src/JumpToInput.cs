/*
 * Loads the section number typed into the field and ignores text that isn't a number or is below
 * 1. Outside the menu, it first picks up a "been_" item for the current section.
 */
using UnityEngine;
using UnityEngine.UI;

public class JumpToInput : MonoBehaviour {
	public InputField inputField;

	public void jump(){
		int val = 0;
		int.TryParse(inputField.text, out val);
		if(val < 1){
			return;
		}

		if(!BBConfigManager.instance.boolForKey("in menu")){
			BBGameController.instance.character.pickupItem("been_"+BBGameController.instance.character.currentSectionID, 1);
		}

		BBMasterLayout.instance.loadSection(val);
	}
}
