/*
 * Drives a costume wardrobe screen that has a scrolling list of costume buttons and a detail view.
 * Awake registers wardrobePanel in extraCommands. Activation pauses and hides the main content,
 * then fills the buttons from config keys built around each costume ID. Purchase state lives in
 * PlayerPrefs under "iap" as a serialized dictionary that maps product IDs to flags, and it counts
 * only when its DeviceID matches this device. Unlocked buttons open updateDetails, and locked
 * purchasable ones start a store purchase through the matching IAPButton. Wearing posts
 * CostumeChanged, and exiting steps back from detail to list or closes the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Purchasing;


public class WardrobePanel : MercuryMouseActions {

	public PhotoButton[] buttons;
	public GameObject[] locks;
	public GameObject[] wearing;
	public IAPButton[] iaps;

	public CanvasGroup listObject;
	public CanvasGroup detailObject;
	public Image detailImage;
	public GameObject detailLock;
	public Text detailTitle;
	public Text detailDescription;
	public Button detailWear;

	public Color disableColor;

	public string wardrobeSfx="wardrobe";
	public string wearSfx="wearclothes";

	public float transitionTime=0.2f;
	public float transitionScale=0.2f;

	List<Text> lockTexts = new List<Text>();

	private string imagePathPrefix="GAML/Images/";
	private string currentCostumeID;

	private ScrollRect listScroll;
	private Text detailLockText;

	GameObjectHandler handler;

	void Awake(){

		handler = GetComponent<GameObjectHandler> ();

		extraCommands ["wardrobePanel"] = wardrobePanel;
	
		// lockTexts keeps the same index order as locks, so one index addresses a button, its lock
		// and its lock label.
		for (int i = 0; i < locks.Length; i++) {
			lockTexts.Add (locks [i].GetComponentInChildren<Text> ());
		}

		detailLockText = detailLock.GetComponentInChildren<Text> ();

		listScroll = listObject.GetComponent<ScrollRect> ();

	}

	/// <summary>
	/// A "value" entry in the command chunk names a costume, whose detail view then opens without
	/// animation. Costumes not flagged for the wardrobe leave the list showing.
	/// </summary>
	public void wardrobePanel(Dictionary<string,object > chunk=null){

		activateWardrobePanel ();

		if (chunk != null && chunk.ContainsKey ("value")) {

			string id = chunk ["value"] as string;

			updateDetails (id,true);

		}
	}

	/// <summary>
	/// The lowercased ID is posted, and the panel closes 0.1 s later. With no costume chosen, only
	/// the sound and the close happen.
	/// </summary>
	public void clickWear(){

		if (currentCostumeID != null) {
			BBNotificationServer.instance.postNotification ("CostumeChanged", currentCostumeID.ToLower ());
		}

		BBSoundFX.instance.playSound (wearSfx);

		BBAnimationHelper.playAfterDelay (this, 0.1f, deactivateWardrobePanel);

	}

	/// <summary>
	/// Exit from the detail view returns to the list, and exit from the list closes the panel.
	/// </summary>
	public void clickExit(){

		if (detailObject.gameObject.activeInHierarchy) {

			showListWindow ();

		}
		else {
		
			deactivateWardrobePanel ();

		}


	}

	/// <summary>
	/// Only the piece count decides the lock in this view. For example, pieces 5 and collected 3
	/// show "3/5 collected" and "Need to collect 2 more pieces"; with 4 collected the word stays
	/// singular.
	/// </summary>
	public void updateDetails(string costumeID,bool instant=false){

		if (BBConfigManager.instance.boolForKey("Costume"+costumeID+"Wardrobe") == false)
			return;

		string costumeName=BBConfigManager.instance.stringForKey("Costume"+costumeID+"Name");
		string costumeImage=BBConfigManager.instance.stringForKey("Costume"+costumeID+"Image");
		string costumeDescription = BBConfigManager.instance.stringForKey ("Costume" + costumeID + "Description");
		int collected=BBGameController.instance.character.inventoryItemQuantity("Costume" + costumeID + "Collected");
		int pieces = BBConfigManager.instance.intForKey ("Costume" + costumeID + "Pieces");

		// The costume being worn is found by a case-insensitive comparison with the "substitute
		// PhryneCostume" config value.
		bool isWearing = BBConfigManager.instance.stringForKey("substitute PhryneCostume").ToLower()==costumeID.ToLower();

		Sprite newSprite = Resources.Load<Sprite>(imagePathPrefix+costumeImage);

		detailImage.sprite = newSprite;

		detailTitle.text = costumeName;

		if (pieces > collected) {

			detailImage.color = disableColor;
			detailLock.SetActive (true);
			detailLockText.text = collected + "/" + pieces + " collected";
			detailDescription.text = "Need to collect <b>" + (pieces-collected) + " more piece";
			if(pieces-collected>1){
				detailDescription.text += "s";
			}
			detailDescription.text += "</b> in order unlock this outfit.";
			detailWear.interactable=false;

		} 
		else {

			detailImage.color= Color.white;
			detailLock.SetActive (false);
			detailDescription.text = costumeDescription;
			// An unlocked costume can be worn unless it is already on.
			detailWear.interactable = true && !isWearing;

		}

		if (isWearing) {

			detailDescription.text += "\n\n<b>(Currently wearing this.)</b>";

		}


		showDetailWindow(instant);

		// The ID is stored last, so clickWear acts on whichever costume this view last showed.
		currentCostumeID = costumeID;
	}

	/// <summary>
	/// The instant path sets the finished state. The animated path fades over transitionTime, and
	/// its completion calls the instant path to finish by deactivating the list.
	/// </summary>
	public void showDetailWindow(bool instant=false){
	
		if (instant) {
		
			detailObject.transform.localScale = Vector3.one;
			listObject.transform.localScale = Vector3.one;

			detailObject.alpha = 1;
			listObject.alpha = 0;

			detailObject.interactable=true;
			listObject.interactable=false;

			detailObject.gameObject.SetActive (true);
			listObject.gameObject.SetActive (false);

			return;
		
		}

		// This cancels any transition still running. It also cancels every other coroutine hosted
		// on this component, such as the delayed close from clickWear.
		StopAllCoroutines ();

		detailObject.interactable=false;
		listObject.interactable=false;

		detailObject.gameObject.SetActive (true);
		detailObject.alpha = 0;
		// With transitionScale 0.2, the detail view grows from 0.8 to 1.0 while the list grows
		// from 1.0 to 1.2 and fades out. Neither view takes input during the transition.
		detailObject.transform.localScale = Vector3.one*(1-transitionScale);

		BBAnimationHelper.lerpMe (this, transitionTime, (a) => {
			detailObject.transform.localScale = Vector3.one*((1-transitionScale) + transitionScale*a);
			listObject.transform.localScale = Vector3.one*(1+ transitionScale*a);
			detailObject.alpha=a;
			listObject.alpha = 1-a;


		}, () => {
			showDetailWindow(true);
		}, BBAnimationHelper.instance.easeIn);

	
	}

	/// <summary>
	/// This mirrors showDetailWindow: the detail view shrinks from 1.0 to 0.8 and fades, while the
	/// list settles from 1.2 to 1.0.
	/// </summary>
	public void showListWindow(bool instant=false){

		if (instant) {
			detailObject.transform.localScale = Vector3.one;
			listObject.transform.localScale = Vector3.one;

			detailObject.alpha = 0;
			listObject.alpha = 1;

			detailObject.interactable=false;
			listObject.interactable=true;

			detailObject.gameObject.SetActive (false);
			listObject.gameObject.SetActive (true);

			return;

		}

		StopAllCoroutines ();


		detailObject.interactable=false;
		listObject.interactable=false;


		listObject.gameObject.SetActive (true);
		listObject.alpha = 0;
		listObject.transform.localScale = Vector3.one*(1+transitionScale);

		BBAnimationHelper.lerpMe (this, transitionTime, (a) => {
			detailObject.transform.localScale = Vector3.one*(1-transitionScale*a);
			listObject.transform.localScale = Vector3.one*(1+ transitionScale -transitionScale*a);
			detailObject.alpha=1-a;
			listObject.alpha = a;


		}, () => {
			showListWindow(true);
		}, BBAnimationHelper.instance.easeIn);

	}

	public void activateWardrobePanel(){



		BBMasterLayout.instance.pauseLayout();

		ContentArea.pauseContent("main");
		ContentArea.hideContent("main");

		showListWindow (true);

		// Clearing the ID means clickWear on a fresh panel posts nothing.
		currentCostumeID = null;

		foreach (PhotoButton pb in buttons) {

			pb.gameObject.SetActive (false);
		
		}

		int buttonIndex = 0;

		// The list is split on commas without trimming, so each ID, spaces included, is used as is
		// in every config key.
		string costumeList = BBConfigManager.instance.stringForKey ("wardrobe list");

		string[] costumeIDs = costumeList.Split (',');

		for (int i = 0; i < costumeIDs.Length; i++) {

			string costumeID = costumeIDs [i];

			if (BBConfigManager.instance.boolForKey ("Costume" + costumeID + "Wardrobe") == false)
				continue;


			string costumeName=BBConfigManager.instance.stringForKey ("Costume" + costumeID + "Name");
			string costumeImage=BBConfigManager.instance.stringForKey ("Costume" + costumeID + "Image");
			string costumeDescription=BBConfigManager.instance.stringForKey ("Costume" + costumeID + "Description");
			int collected = BBGameController.instance.character.inventoryItemQuantity ("Costume" + costumeID + "Collected");
			int pieces = BBConfigManager.instance.intForKey ("Costume" + costumeID + "Pieces");

			bool isWearing = BBConfigManager.instance.stringForKey("substitute PhryneCostume").ToLower()==costumeID.ToLower();

			string iapID = BBConfigManager.instance.stringForKey ("Costume" + costumeID + "IAP");


			IAPButton iapButton = null;

			// A costume with no IAP key, or with no IAPButton whose productId matches, is treated
			// as free.
			if (iapID != null && iapID != string.Empty) {
		
				foreach (IAPButton i2 in iaps) {
			
					if (i2.productId == iapID) {
				
						iapButton = i2;

						break;
				
					}
			
				}
		
			}

			bool paid = false;

			string iap = PlayerPrefs.GetString ("iap");

			if (iapButton != null) {
			
				// A stored purchase counts only if the saved DeviceID equals this device's
				// identifier and the product has an entry. The entry's value then decides paid.
				if (iap != null && iap != string.Empty) {
				
					Dictionary<string,object> iapChunk = CloudSave.Deserialize(iap) as Dictionary<string,object>;

					if (iapChunk!=null && iapChunk.ContainsKey("DeviceID") && ((string)iapChunk["DeviceID"]==SystemInfo.deviceUniqueIdentifier) && iapChunk.ContainsKey(iapButton.productId)) {

						paid = (bool)iapChunk [iapButton.productId];
					
					}
				
				}
			
			}

			// Unlocked means either free or paid. Collected pieces are checked separately below.
			bool unlocked = (iapButton == null || paid);


			// Buttons are filled from the end of the array backwards, so the first listed costume
			// uses the last button. The locks, lockTexts and wearing arrays are read at the same
			// index.
			buttonIndex += 1;

			PhotoButton pb = buttons [buttons.Length - buttonIndex];
			GameObject lo = locks [buttons.Length - buttonIndex];
			Text lt = lockTexts [buttons.Length - buttonIndex];
			GameObject wr = wearing [buttons.Length - buttonIndex];

			pb.text.text = costumeName;
			Sprite imageForButton = Resources.Load<Sprite>(imagePathPrefix+costumeImage);

			pb.image.sprite = imageForButton;

			// When the costume is unpaid, the lock label shows the store price even if pieces are
			// also missing. Otherwise it shows the piece count.
			if (pieces > collected || !unlocked) {

				lo.SetActive (true);

				if (!unlocked) {
				
					lt.text = iapButton.priceText.text;

				}
				else {
				
					lt.text = collected + "/" + pieces + " collected";

				}

				pb.image.color = disableColor;
				

			} 
			else {
				lo.SetActive (false);
				lt.text = string.Empty;
				pb.image.color = Color.white;

			}

			wr.SetActive (isWearing);

			// costumeID is declared inside the loop, so each callback captures its own costume.
			if (unlocked) {
				pb.callback = ()=>{
					updateDetails(costumeID);
				};
			}
			else {

				// This callback runs the purchase. It disables the button, replaces both purchase
				// listeners on the shared IAPButton, shows a popup and starts the purchase.
				pb.callback = ()=>{

					pb.button.interactable=false;

					iapButton.onPurchaseComplete.RemoveAllListeners();
					iapButton.onPurchaseComplete.AddListener( (p) => {
						// Both listeners are removed first, so a later purchase on the same
						// IAPButton will not run this handler again.
						iapButton.onPurchaseComplete.RemoveAllListeners();
						iapButton.onPurchaseFailed.RemoveAllListeners();

						pb.button.interactable=true;

						Dictionary<string,object> iapChunk = new Dictionary<string,object>();

						string iap2 = PlayerPrefs.GetString ("iap");

						// A saved record is merged only when it belongs to this device. Otherwise
						// a new dictionary starts, and the other products stored in that record
						// are not carried over.
						if (iap2 != null && iap2 != string.Empty) {

							Dictionary<string,object> tempChunk = CloudSave.Deserialize(iap2) as Dictionary<string,object>;

							if (tempChunk!=null && tempChunk.ContainsKey("DeviceID") && ((string)tempChunk["DeviceID"]==SystemInfo.deviceUniqueIdentifier)) {

								iapChunk = tempChunk;

							}

						}

						iapChunk["DeviceID"] = SystemInfo.deviceUniqueIdentifier;
						iapChunk[iapButton.productId] = true;

						PlayerPrefs.SetString ("iap", CloudSave.Serialize(iapChunk));

						PlayerPrefs.Save ();

						lo.SetActive(false);
						lt.text=string.Empty;
						pb.image.color = Color.white;

						// The callback is rebound so the next tap opens details instead of buying.
						pb.callback = ()=>{
							updateDetails(costumeID);
						};


						HubControl.instance.hideGenericPopup();


					});

					iapButton.onPurchaseFailed.RemoveAllListeners();
					iapButton.onPurchaseFailed.AddListener( (p,pfr) => {
						iapButton.onPurchaseComplete.RemoveAllListeners();
						iapButton.onPurchaseFailed.RemoveAllListeners();


						pb.button.interactable=true;

						// A duplicate transaction is treated as already owned, so it gets the same
						// unlock and save as a completed purchase. Any other failure only
						// re-enables the button and hides the popup.
						if (pfr == PurchaseFailureReason.DuplicateTransaction) {

							lo.SetActive(false);
							lt.text=string.Empty;
							pb.image.color = Color.white;

							Dictionary<string,object> iapChunk = new Dictionary<string,object>();

							string iap2 = PlayerPrefs.GetString ("iap");

							if (iap2 != null && iap2 != string.Empty) {

								Dictionary<string,object> tempChunk = CloudSave.Deserialize(iap2) as Dictionary<string,object>;

								if (tempChunk!=null && tempChunk.ContainsKey("DeviceID") && ((string)tempChunk["DeviceID"]==SystemInfo.deviceUniqueIdentifier)) {

									iapChunk = tempChunk;

								}

							}

							iapChunk["DeviceID"] = SystemInfo.deviceUniqueIdentifier;
							iapChunk[iapButton.productId] = true;

							PlayerPrefs.SetString ("iap", CloudSave.Serialize(iapChunk));

							PlayerPrefs.Save ();

							pb.callback = ()=>{
								updateDetails(costumeID);
							};


						}

						HubControl.instance.hideGenericPopup();

					});

					HubControl.instance.showGenericPopup("Contacting the store...");

					iapButton.PurchaseProduct();

				};

			}

			pb.gameObject.SetActive(true);
			
			
			
		}

		// The list scroll resets to its left edge one frame after the buttons are shown.
		BBAnimationHelper.playOnNextFrame (this, () => {
			listScroll.horizontalNormalizedPosition = 0;
		});

		BBNotificationServer.instance.postNotification ("HideButtons");
		BBSoundFX.instance.playSound (wardrobeSfx);

		// The same "Default" animations run with true here and with false in
		// deactivateWardrobePanel.
		handler.runAnimations ("Default", true, true);

	}

	/// <summary>
	/// This undoes activateWardrobePanel: it resumes and shows the main content, unpauses the
	/// layout and brings the buttons back.
	/// </summary>
	public void deactivateWardrobePanel(){

		ContentArea.unpauseContent("main");
		ContentArea.unhideContent("main");

		BBMasterLayout.instance.unpauseLayout();

		BBNotificationServer.instance.postNotification ("ShowButtons");
		BBSoundFX.instance.playSound (wardrobeSfx);

		handler.runAnimations ("Default", false, true);
	}
}
