/*
 * Runs a tabbed journal that lists the player's inventory entries for the current location as
 * photo buttons, and shows one entry's title, details and photo in an info area.
 * activateJournalPanel pauses main content, builds activeKeys for each tab from the inventory and
 * then calls clickPage. clickPage rescales the tabs, clears the old photo buttons, and after a
 * delay fills the buttons for the chosen tab and opens one entry through showInfo. Two info areas
 * take turns so a new entry can animate over the old one. The isAnimating and isAnimatingInfo
 * flags block page or entry changes until the running transition ends, and stateItem remembers the
 * last entry for each tab.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class JournalPanel : MercuryMouseActions {
	public List<PhotoButton> listButtons = new List<PhotoButton>();
	public string pageSfx = "pageflip";
	public string writeSfx = "penwrite";
	public Button[] tabButtons;
	public GameObject listObject;
	public GameObjectHandler infoObject;
	public GameObjectHandler infoObject2;
	public ScrollRect scroll;
	public Text listTitle;
	public Text infoTitle;
	public Text infoDetail;
	public Image infoImage;
	public Text infoTitle2;
	public Text infoDetail2;
	public Image infoImage2;
    public Image selectGlow;
	bool isAnimating;
	bool isAnimatingInfo;
	string state;
	PhotoButton currentActive;
	int currentActiveIndex;
	/// <summary>
	/// Maps a tab key, which is a button name minus its last three characters, to the inventory
	/// keys listed under that tab; it is rebuilt on every activation.
	/// </summary>
	Dictionary<string, List<string>> activeKeys = new Dictionary<string, List<string>>();
	/// <summary>
	/// Last entry opened in each tab, so returning to a tab reopens it.
	/// </summary>
	Dictionary<string, string> stateItem = new Dictionary<string, string>();
	GameObjectHandler handler;
	string imagePathPrefix = "GAML/Images/";

	void Awake(){
		handler = GetComponent<GameObjectHandler>();
		// Registers journalPanel under the "journalPanel" key in the inherited extraCommands
		// table.
		extraCommands["journalPanel"] = journalPanel;
	}

	public void journalPanel(Dictionary<string, object> chunk){
		handler.runAnimations("Default", true, true);
	}

	public void activateJournalPanel(){
        ContentArea.pauseContent("main");
        ContentArea.hideContent("main");

		BBNotificationServer.instance.postNotification("HideButtons");
		handler.runAnimations("Default", true, true);
		listObject.SetActive(true);
		infoObject.gameObject.SetActive(true);
		infoObject2.gameObject.SetActive(true);
		// Both info areas start in their hidden state so that showInfo can bring in the first
		// entry.
		infoObject.runAnimations("default", false, null, 0, true);
		infoObject2.runAnimations("default", false, null, 0, true);
		isAnimating = false;
		isAnimatingInfo = false;
		activeKeys.Clear();

        // The selection glow goes invisible at once; clickPage fades it back in over the chosen
        // photo.
        selectGlow.CrossFadeAlpha(0f, 0f, true);

        Dictionary<string, int> inventory = BBGameController.instance.character.inventoryDictionary();
		List<string> inventoryKeys = new List<string>(inventory.Keys);
		string location = BBConfigManager.instance.stringForKey("location");

		foreach(Button button in tabButtons){
			// For example, a button named "ClueTab" yields the key "Clue".
			string key = button.name.Substring(0, button.name.Length-3);
			activeKeys[key] = new List<string>();

			for(int i = 0; i < inventoryKeys.Count; i++){
				string iKey = inventoryKeys[i];
				// A key belongs to a tab when it starts with the configured location followed by
				// the tab key; for example, location "Park" and tab "Clue" accept "ParkClue3".
				if(!iKey.StartsWith(location + key)){
					continue;
				}

				// Entries flagged in config as <key>Old, or held with a count of zero, are left
				// out.
				bool isOld = BBConfigManager.instance.boolForKey(iKey+"Old");
				if(isOld || inventory[iKey] == 0){
					continue;
				}

				activeKeys[key].Add(iKey);
			}
		}

		foreach(Button button in tabButtons){
			string key = button.name.Substring(0, button.name.Length - 3);
			// Tabs with nothing to show are hidden.
			button.gameObject.SetActive(activeKeys[key].Count > 0);
		}

		// Reopens the last tab, or Location on the first activation.
		if(state == null){
			clickPage("Location");
		} else {
			clickPage(state);
		}
	}

	public void deactivateJournalPanel(){
        ContentArea.unpauseContent("main");
        ContentArea.unhideContent("main");

		currentActive = null;
		// With currentActive cleared, the next clickPage resets the photo buttons at once instead
		// of animating them out, and showInfo brings the first entry in fresh.
		currentActiveIndex = -1;

		BBNotificationServer.instance.postNotification("ShowButtons");
		handler.runAnimations("Default", false, true);
	}

	public void showInfo(string key, int index){
		// state must already have been set by clickPage, since the entry is remembered under the
		// current tab.
		stateItem[state] = key;

		BBSoundFX.instance.playSound(pageSfx);

		string title = BBConfigManager.instance.stringForKey(key+"Title");
		string description = BBConfigManager.instance.stringForKey(key+"Details");
		string photoName = BBConfigManager.instance.stringForKey(key+"Photo");
		Sprite photo = Resources.Load<Sprite>(imagePathPrefix+photoName);

		isAnimatingInfo = true;
		// With no entry shown, the text goes straight into the first area and only that area
		// animates in. Otherwise the new text goes into the second area, which animates in while
		// the first animates out. When that finishes, the text is copied back to the first area
		// and the two swap back, so the first area holds the shown entry at rest.
		if(currentActive == null){
			infoTitle.text = title;
			infoDetail.text = description;
			infoImage.sprite = photo;
			
			infoObject.runAnimations("default", false, null, 0, true);
			infoObject2.runAnimations("default", false, null, 0, true);
			infoObject.runAnimations("default", true, delegate() {
				isAnimatingInfo = false;
			}, -1f, true);
			
		} else {
			string direction = "default";
			// Picking a button with a lower index than the current one plays the reverse
			// direction; index -1, used when a page opens, plays default.
			if(index > -1 && index < currentActiveIndex){
				direction = "reverse";
			}
			infoTitle2.text = title;
			infoDetail2.text = description;
			infoImage2.sprite = photo;
			infoObject2.runAnimations(direction, false, null, 0, true);
			infoObject.runAnimations(direction, false, true);

			infoObject2.runAnimations(direction, true, delegate() {
				infoTitle.text = title;
				infoDetail.text = description;
				infoImage.sprite = photo;
				
				isAnimatingInfo = false;
				
				infoObject.runAnimations(direction, true, null, 0, true);
				infoObject2.runAnimations(direction, false, null, 0, true);
			}, -1f, true);
		}
	}

	public void clickPage(string page = "Location"){
		// Ignores clicks while a page change runs; the flag is cleared by the last delayed step
		// below.
		if(isAnimating){
			return;
		}
		isAnimating = true;
		state = page;

		Button activeButton = null;
		foreach(Button button in tabButtons){
			// The tab whose name starts with the page is disabled and grown to full scale; every
			// other tab is enabled and shrunk to 0.8.
			if(button.name.StartsWith(page)){
				activeButton = button;
				button.interactable = false;

				if(button.isActiveAndEnabled){
					button.StopAllCoroutines();
					float start = button.transform.localScale.x;
					BBAnimationHelper.lerpMe(button, 0.2f, delegate(float t) {
						button.transform.localScale = Vector3.one*(start+(1-start)*t);
					}, null, BBAnimationHelper.instance.easeInEaseOut);
				}
			} else {
				button.interactable = true;

				if(button.isActiveAndEnabled){
					button.StopAllCoroutines();
					float start = button.transform.localScale.x;
					BBAnimationHelper.lerpMe(button, 0.2f, delegate(float t) {
						button.transform.localScale = Vector3.one*(start+(0.8f-start)*t);
					}, null, BBAnimationHelper.instance.easeInEaseOut);
				}
			}
		}

		if(activeButton == null){
			return;
		}
		
		// Any page other than Clue or Location is titled PEOPLE.
		string title = "PEOPLE";
		if(page == "Clue"){
			title = "CLUES";
		} else if(page == "Location"){
			title = "LOCATIONS";
		}
		listTitle.text = title;
		
		selectGlow.CrossFadeAlpha(0f, 0.2f, true);

		foreach(PhotoButton pb in listButtons){
			pb.button.interactable = false;

			if(pb.isActiveAndEnabled){
				pb.StopAllCoroutines();

				// With no active entry, buttons are reset immediately; otherwise each one shrinks
				// to zero over 0.2 s after a random delay of up to 0.1 s, and is then hidden.
				if(currentActive == null){
					pb.transform.localScale = Vector3.zero;
					pb.gameObject.SetActive(false);
					pb.image.sprite = null;
					pb.button.interactable = true;
				} else {
					float start = pb.transform.localScale.x;
					BBAnimationHelper.playAfterDelay(pb, Random.Range(0f, 0.1f), delegate() {
						BBAnimationHelper.lerpMe(pb, 0.2f, delegate(float t) {
							pb.transform.localScale = Vector3.one*(start+(0-start)*t);
						}, delegate() {
							pb.gameObject.SetActive(false);
							pb.image.sprite = null;
							pb.button.interactable = true;
						}, BBAnimationHelper.instance.easeInEaseOut);
					});
				}
			}
		}

		// The 0.31 s wait runs just past the longest shrink (0.1 s delay plus 0.2 s) before the
		// buttons are refilled.
		BBAnimationHelper.playAfterDelay(this, 0.31f, delegate() {
			int count = 0;

			string firstKey = null;
			PhotoButton firstPB = null;
			int firstPBIndex = -1;

			for(int i = 0; i < activeKeys[state].Count; i++){
				string key = activeKeys[state][i];
				string photoName = BBConfigManager.instance.stringForKey(key+"Photo");
				Sprite photo = Resources.Load<Sprite>(imagePathPrefix+photoName);

				// Buttons are filled from the end of the list backwards, so with five buttons the
				// first key goes to listButtons[4] with index 0; a tab needs no more entries than
				// there are buttons.
				PhotoButton pb = listButtons[listButtons.Count - count-1];
				// The first key is opened unless the tab's remembered entry turns up later in the
				// list.
				if(firstKey == null){
					firstKey = key;
					firstPB = pb;
					firstPBIndex = count;
				} else if(stateItem.ContainsKey(state) && stateItem[state] == key){
					firstKey = key;
					firstPB = pb;
					firstPBIndex = count;
				}

				// Copied to a loop-local so each callback captures its own index.
				int pbIndex = count;

				pb.image.sprite = photo;
				pb.gameObject.SetActive(true);
				pb.callback = delegate() {
					// Clicks are ignored during an entry transition. The previous button is
					// re-enabled and shrunk to 0.8, the clicked one is disabled and grown to 1,
					// and the glow fades out and reappears over the new button after 0.2 s.
					if(isAnimatingInfo){
						return;
					}
					showInfo(key, pbIndex);
					currentActive.button.interactable = true;
					pb.button.interactable = false;

					PhotoButton thisActive = currentActive;
					currentActive = pb;
					currentActiveIndex = pbIndex;

					thisActive.StopAllCoroutines();
					float startCurrent = thisActive.transform.localScale.x;
					BBAnimationHelper.lerpMe(thisActive, 0.2f, delegate(float t) {
						thisActive.transform.localScale = Vector3.one*(startCurrent+(0.8f-startCurrent)*t);
					}, null, BBAnimationHelper.instance.easeInEaseOut);

					pb.StopAllCoroutines();
					float startPB = pb.transform.localScale.x;
					BBAnimationHelper.lerpMe(pb, 0.2f, delegate(float t) {
						pb.transform.localScale = Vector3.one*(startPB+(1-startPB)*t);
					}, null, BBAnimationHelper.instance.easeInEaseOut);

                    selectGlow.CrossFadeAlpha(0f, 0.19f, true);
                    BBAnimationHelper.playAfterDelay(selectGlow, 0.2f, delegate() {
                        selectGlow.transform.position = currentActive.transform.position;
                        selectGlow.CrossFadeAlpha(1f, 0.2f, true);
                    });
				};

				pb.button.interactable = true;
				if(pb.isActiveAndEnabled){
					pb.StopAllCoroutines();
					float start = pb.transform.localScale.x;
					float target = 0.8f;
					BBAnimationHelper.playAfterDelay(pb, Random.Range(0f, 0.1f), delegate() {
						BBAnimationHelper.lerpMe(pb, 0.2f, delegate(float t) {
							pb.transform.localScale = Vector3.one*(start+(target-start)*t);
						}, null, BBAnimationHelper.instance.easeInEaseOut);
					});
				}
				count++;
			}

			if(firstPB != null && firstPB.isActiveAndEnabled){
				
				// Stopping its coroutines cancels the 0.8 scaling queued on it in the loop, so it
				// grows to full size instead.
				firstPB.StopAllCoroutines();
				float start = firstPB.transform.localScale.x;
				float target = 1f;
				
				BBAnimationHelper.playAfterDelay(firstPB, Random.Range(0f, 0.1f), delegate() {
					BBAnimationHelper.lerpMe(firstPB, 0.2f, delegate(float t) {
						firstPB.transform.localScale = Vector3.one*(start+(target-start)*t);
					}, null, BBAnimationHelper.instance.easeInEaseOut);
					
				});
			}

			if(firstKey != null && !isAnimatingInfo){
				showInfo(firstKey, -1);
				firstPB.button.interactable = false;
				currentActive = firstPB;
				currentActiveIndex = firstPBIndex;
				// On the next frame the scroll position comes from the opened index; for example,
				// with count 5 and firstPBIndex 3 it is 3/4 = 0.75, and a single entry gives 0.5.
				BBAnimationHelper.playOnNextFrame(this, delegate() {
					float val = 0.5f;
					if(count > 1){
						val = firstPBIndex/(count-1f);
					}
					scroll.horizontalNormalizedPosition = val;
				});
			}

			// A second 0.31 s wait lets the button scaling finish before page clicks are allowed
			// again and the glow fades in over the active button.
			BBAnimationHelper.playAfterDelay(this, 0.31f, delegate() {
				isAnimating = false;
				if(currentActive == null){
					return;
				}
				selectGlow.transform.position = currentActive.transform.position;
				selectGlow.CrossFadeAlpha(1f, 0.2f, true);
			});
		});
	}
}
