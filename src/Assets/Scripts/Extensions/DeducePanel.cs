using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DeducePanel : MercuryMouseActions
{

	public GameObject listObject;

	/// <summary>
	/// Primary info page; during a transition, infoObject2 plays in with the new clue, and its
	/// content is then copied back here.
	/// </summary>
	public GameObjectHandler infoObject;
	public GameObjectHandler infoObject2;

	/// <summary>
	/// The two combination slots; each slot's GameObject name is the clue key it holds, or "EMPTY".
	/// </summary>
	public PhotoButton deduceItemA;
	public PhotoButton deduceItemB;

	public Button deduceButton;

	/// <summary>
	/// Placeholder shown on a list button whose clue has been taken out; doBeginDrag refuses to
	/// drag a button showing it.
	/// </summary>
	public Sprite emptyClueSprite;

	/// <summary>
	/// Flying copy of the clue being moved; doDrag only moves it while its alpha is non-zero.
	/// </summary>
	public Image particleImage;
	public ParticleSystem particleTrail;

	public ScrollRect scroll;

	public Text listTitle;

	public Text infoTitle;
	public Text infoDetail;
	public Image infoImage;

	public Text infoTitle2;
	public Text infoDetail2;
	public Image infoImage2;

	public Image selectGlow;

	public DialogBox dialog;

	/// <summary>
	/// Filled from the end: the first active key goes on the last button.
	/// </summary>
	public List<PhotoButton> listButtons = new List<PhotoButton>();

	public string pageSfx = "pageflip";
	public string writeSfx = "penwrite";

	private Vector3 dragStartPos;
	private bool listDragBegun = false;

	/// <summary>
	/// Inventory keys shown in the list, rebuilt on every activation.
	/// </summary>
	List<string> activeKeys = new List<string>();

	/// <summary>
	/// True while a clue is flying to a slot or back; addToSlot, the drag handlers and clickDeduce
	/// ignore input meanwhile.
	/// </summary>
	private bool isAnimating = false;
	/// <summary>
	/// True while the info pages are transitioning; the item callbacks ignore clicks until
	/// showInfo's completion clears it.
	/// </summary>
	private bool isAnimatingInfo = false;

	/// <summary>
	/// Section to return to after a deduction; it is also persisted as the character's
	/// "savedSection" extra state.
	/// </summary>
	int savedSection = 0;

	Dictionary<string, string> stateItem = new Dictionary<string, string>();

	/// <summary>
	/// Selected button and the index passed when it was selected; showInfo compares new indices
	/// against this one to pick the page-turn direction.
	/// </summary>
	PhotoButton currentActive = null;
	int currentActiveIndex = -1;

	GameObjectHandler handler;

	/// <summary>
	/// Resources path prefix; the sprite name comes from the config value under key + "Photo".
	/// </summary>
	string imagePathPrefix = "GAML/Images/";

	private void Awake()
	{
		handler = GetComponent<GameObjectHandler>();
		// Registers the script commands under these names so content chunks can invoke the panel.
		extraCommands["deducePanel"] = deducePanel;
		extraCommands["returnToDeducePanel"] = returnToDeducePanel;
		extraCommands["returnToSavedSection"] = returnToSavedSection;
		extraCommands["setSavedSection"] = setSavedSection;

		// Clicking a filled slot whose clue is already selected sends it back to the list;
		// otherwise it selects the list button with the same key, passing that button's position
		// in listButtons.
		deduceItemA.callback = delegate()
		{
			if (isAnimating || isAnimatingInfo) { return; }
			if (deduceItemA.name == "EMPTY") { return; }
			if (currentActive.name == deduceItemA.name) { addToSlot("FromA"); return; }
			int i = 0;
			foreach (PhotoButton pb in listButtons)
			{
				if (pb.name == deduceItemA.name) { selectItem(pb, i); return; }
				i++;
			}
		};
		deduceItemB.callback = delegate()
		{
			if (isAnimating || isAnimatingInfo) { return; }
			if (deduceItemB.name == "EMPTY") { return; }
			if (currentActive.name == deduceItemB.name) { addToSlot("FromB"); return; }
			int i = 0;
			foreach (PhotoButton pb in listButtons)
			{
				if (pb.name == deduceItemB.name) { selectItem(pb, i); return; }
				i++;
			}
		};
	}

	public void deducePanel(Dictionary<string, object> chunk)
	{
		handler.runAnimations("Default", true, true);
	}

	/// <summary>
	/// Pauses and hides the main content and hides the buttons before showing the panel;
	/// deactivateDeducePanel undoes these steps.
	/// </summary>
	public void activateDeducePanel()
	{
		ContentArea.pauseContent("main");
		ContentArea.hideContent("main");
		BBNotificationServer.instance.postNotification("HideButtons");
		handler.runAnimations("Default", true, true);

		listObject.SetActive(true);
		infoObject.gameObject.SetActive(true);
		infoObject2.gameObject.SetActive(true);
		infoObject.runAnimations("default", false, null, 0f, true);
		infoObject2.runAnimations("default", false, null, 0f, true);

		// returning is set by returnToDeducePanel; in that case the slots and selection are left
		// as they were so the player resumes where they left off.
		if (!returning)
		{
			currentActive = null;
			currentActiveIndex = -1;

			deduceItemA.image.sprite = null;
			deduceItemA.image.color = Color.clear;
			deduceItemB.image.sprite = null;
			deduceItemB.image.color = Color.clear;
			deduceItemA.name = "EMPTY";
			deduceItemB.name = "EMPTY";
		}

		deduceButton.interactable = false;

		isAnimating = false;
		isAnimatingInfo = false;
		activeKeys.Clear();
		// The glow is hidden at once; clickPage fades it in over the chosen button later.
		selectGlow.CrossFadeAlpha(0f, 0f, true);

		Dictionary<string, int> inventory = BBGameController.instance.character.inventoryDictionary();
		List<string> keys = new List<string>(inventory.Keys);

		string location = BBConfigManager.instance.stringForKey("location");
		string itemType = "Clue";

		for (var i = 0; i < keys.Count; i++)
		{
			var key = keys[i];

			// Keeps only keys that start with the location followed by "Clue"; for example, with
			// location "Hall", "HallClue3" passes and "StudyClue1" does not.
			if (!key.StartsWith(location + itemType)) { continue; }

			// A clue is skipped when the config flags key + "Old" or when its inventory count is
			// zero.
			bool isOld = BBConfigManager.instance.boolForKey(key + "Old") || inventory[key] == 0;

			if (isOld) { continue; }

			activeKeys.Add(key);
		}

		clickPage("Clue");
	}

	public void deactivateDeducePanel()
	{
		ContentArea.unpauseContent("main");
		ContentArea.unhideContent("main");
		BBNotificationServer.instance.postNotification("ShowButtons");
		handler.runAnimations("Default", false, true);
	}

	/// <summary>
	/// Reads title, details and photo from config by suffixing the key, then plays the page
	/// transition. The direction is "reverse" only when index is not -1 and lower than
	/// currentActiveIndex; for example, current 3 and new 1 gives reverse, while -1 always gives
	/// default.
	/// </summary>
	public void showInfo(string key, int index)
	{
		BBSoundFX.instance.playSound(pageSfx);

		var title = BBConfigManager.instance.stringForKey(key + "Title");
		var description = BBConfigManager.instance.stringForKey(key + "Details");
		var photo = BBConfigManager.instance.stringForKey(key + "Photo");
		var image = Resources.Load<Sprite>(imagePathPrefix + photo);

		isAnimatingInfo = true;

		// With nothing selected there is no old page to turn, so the first page is filled directly
		// and played in.
		if (currentActive == null)
		{
			infoTitle.text = title;
			infoDetail.text = description;
			infoImage.sprite = image;

			infoObject.runAnimations("default", false, null, 0f, true);
			infoObject2.runAnimations("default", false, null, 0f, true);
			infoObject.runAnimations("default", true, delegate()
			{
				isAnimatingInfo = false;
			}, -1f, true);
		}
		else
		{
			string direction = "default";
			if (index > -1 && index < currentActiveIndex) { direction = "reverse"; }

			// The new content goes on the second page; once it has played in, the content is
			// copied to the first page and the pages are reset, so infoObject always shows the
			// current clue.
			infoTitle2.text = title;
			infoDetail2.text = description;
			infoImage2.sprite = image;

			infoObject2.runAnimations(direction, false, null, 0f, true);

			infoObject.runAnimations(direction, false, true);
			infoObject2.runAnimations(direction, true, delegate ()
			{
				infoTitle.text = title;
				infoDetail.text = description;
				infoImage.sprite = image;

				isAnimatingInfo = false;

				infoObject.runAnimations(direction, true, null, 0f, true);
				infoObject2.runAnimations(direction, false, null, 0f, true);
			}, -1f, true);
		}
	}

	/// <summary>
	/// With returning set, this restores the saved selection, glow and Deduce state and clears the
	/// flag. Otherwise it hides all buttons and rebuilds them from activeKeys.
	/// </summary>
	public void clickPage(string page = "Location")
	{
		if (returning)
		{
			returning = false;
			showInfo(currentActive.name, currentActiveIndex);
			// Dims the restored selection to the button's disabled colour, which is how every
			// selected list button is marked.
			currentActive.image.color = currentActive.button.colors.disabledColor;
			BBAnimationHelper.playAfterDelay(this, 0.1f, delegate ()
			{
				selectGlow.transform.position = currentActive.transform.position;
				selectGlow.CrossFadeAlpha(1f, 0.2f, true);
			});
			deduceButton.interactable = (deduceItemA.name != "EMPTY" && deduceItemB.name != "EMPTY");

			return;
		}

		// Close any open pbs

		foreach (PhotoButton pb in listButtons)
		{
			pb.image.color = Color.white;

			if (pb.isActiveAndEnabled)
			{
				pb.StopAllCoroutines();

				// On a fresh activation nothing is selected, so the buttons are hidden instantly
				// instead of shrinking.
				if (currentActive == null)
				{
					pb.transform.localScale = Vector3.zero;
					pb.gameObject.SetActive(false);
					pb.image.sprite = null;
				}
				else
				{
					float start = pb.transform.localScale.x;
					// Each button starts its shrink after a random 0–0.1s delay, which staggers
					// the hide.
					BBAnimationHelper.playAfterDelay(this, UnityEngine.Random.Range(0f, 0.1f), delegate ()
					{
						BBAnimationHelper.lerpMe(pb, 0.2f, delegate (float a)
						{
							pb.transform.localScale = Vector3.one * (start + (0f - start) * a);
						}, delegate ()
						{
							pb.gameObject.SetActive(false);
							pb.image.sprite = null;
						}, BBAnimationHelper.instance.easeInEaseOut);
					});
				}
			}
		}

		// 0.31s covers the longest stagger (0.1s) plus the 0.2s shrink, so the buttons are fully
		// hidden before they are reused.
		BBAnimationHelper.playAfterDelay(this, 0.31f, delegate ()
		{
			int count = 0;
			string firstKey = null;
			PhotoButton firstPB = null;
			int firstPbIndex = -1;

			for (var i = 0; i < activeKeys.Count; i++)
			{
				var key = activeKeys[i];

				var photo = BBConfigManager.instance.stringForKey(key + "Photo");
				var image = Resources.Load<Sprite>(imagePathPrefix + photo);

				// Key 0 takes the last button, key 1 the one before, and so on, while pbIndex
				// counts upward. There must be at least as many buttons as active keys.
				var pb = listButtons[listButtons.Count - count - 1];
				var pbIndex = count;

				if (firstKey == null)
				{
					firstKey = key;
					firstPB = pb;
					firstPbIndex = count;
				}

				pb.name = key;
				pb.image.sprite = image;
				pb.gameObject.SetActive(true);
				// pbIndex is declared inside the loop, so each closure keeps its own value. A
				// second click on the selected button sends it to a free slot via "autofromlist".
				pb.callback = delegate ()
				{
					if (isAnimating || isAnimatingInfo) { return; }
					if (currentActive == pb) { addToSlot("autofromlist"); return; }
					selectItem(pb, pbIndex);
				};

				pb.image.color = Color.white;

				if (pb.isActiveAndEnabled)
				{
					pb.StopAllCoroutines();
					float start = pb.transform.localScale.x;
					// The first clue grows to full size and the rest to 0.8, matching the sizes
					// selectItem uses for selected and unselected buttons.
					float target = 0.8f;
					if (pb == firstPB) { target = 1f; }
					BBAnimationHelper.playAfterDelay(this, UnityEngine.Random.Range(0f, 0.1f), delegate ()
					{
						BBAnimationHelper.lerpMe(pb, 0.2f, delegate (float a)
						{
							pb.transform.localScale = Vector3.one * (start + (target - start) * a);
						}, null, BBAnimationHelper.instance.easeInEaseOut);
					});
				}

				count++;
			}

			// Auto-selects the first clue unless an info transition is still running.
			if (firstKey != null && !isAnimatingInfo)
			{
				showInfo(firstKey, -1);
				firstPB.image.color = firstPB.button.colors.disabledColor;
				currentActive = firstPB;
				currentActiveIndex = firstPbIndex;

				BBAnimationHelper.playOnNextFrame(this, delegate ()
				{
					float targetPos = 0.5f;
					// firstPbIndex is the first key's count, which is 0, so the scroll goes to 0
					// whenever there are two or more clues; with a single clue it goes to 0.5.
					if (count > 1) { targetPos = firstPbIndex / (count - 1f); }
					scroll.horizontalNormalizedPosition = targetPos;
				});
			}

			BBAnimationHelper.playAfterDelay(this, 0.1f, delegate ()
			{
				if (currentActive == null) { return; }
				selectGlow.transform.position = currentActive.transform.position;
				selectGlow.CrossFadeAlpha(1f, 0.2f, true);
			});
		});
	}

	/// <summary>
	/// showInfo runs before currentActive and currentActiveIndex are updated because it reads them
	/// to choose the direction. currentActive must already be set. The old selection shrinks to 0.8
	/// and the new one grows to 1.
	/// </summary>
	public void selectItem(PhotoButton pb, int index)
	{
		showInfo(pb.name, index);

		currentActive.image.color = Color.white;
		pb.image.color = pb.button.colors.disabledColor;

		PhotoButton previousActive = currentActive;
		currentActive = pb;
		currentActiveIndex = index;

		previousActive.StopAllCoroutines();
		float startCurrent = previousActive.transform.localScale.x;
		BBAnimationHelper.lerpMe(previousActive, 0.2f, delegate (float a)
		{
			previousActive.transform.localScale = Vector3.one * (startCurrent + (0.8f - startCurrent) * a);
		}, null, BBAnimationHelper.instance.easeInEaseOut);

		pb.StopAllCoroutines();
		float startPB = pb.transform.localScale.x;
		BBAnimationHelper.lerpMe(pb, 0.2f, delegate (float a)
		{
			pb.transform.localScale = Vector3.one * (startPB + (1f - startPB) * a);
		}, null, BBAnimationHelper.instance.easeInEaseOut);

		// The glow fades out in 0.19s, then after 0.2s jumps to the new button and fades back in,
		// so the jump happens while it is invisible.
		selectGlow.CrossFadeAlpha(0f, 0.19f, true);
		BBAnimationHelper.playAfterDelay(selectGlow, 0.2f, delegate ()
		{
			selectGlow.transform.position = currentActive.transform.position;
			selectGlow.CrossFadeAlpha(1f, 0.2f, true);
		});
	}

	/// <summary>
	/// Resolves "auto" and "autofromlist" into A, B, FromA or FromB. A and B move the selected list
	/// clue into a slot; FromA and FromB send a slot's clue back to the selected list button. If no
	/// concrete slot results, for example because both slots are full, nothing happens.
	/// </summary>
	public void addToSlot(string slotName)
	{
		if (currentActive == null) { return; }
		if (isAnimating) { return; }
		if (slotName == "auto")
		{
			if (currentActive.name == deduceItemA.name)
			{
				slotName = "FromA";
			}
			else if (currentActive.name == deduceItemB.name)
			{
				slotName = "FromB";
			}
			else
			{
				if (deduceItemA.name == "EMPTY")
				{
					slotName = "A";
				}
				else if (deduceItemB.name == "EMPTY")
				{
					slotName = "B";
				}
			}
		}
		else if (slotName == "autofromlist")
		{
			// "autofromlist" does nothing when the clue already sits in a slot, whereas "auto"
			// would send it back.
			if (currentActive.name == deduceItemA.name) { return; }
			if (currentActive.name == deduceItemB.name) { return; }

			if (deduceItemA.name == "EMPTY")
			{
				slotName = "A";
			}
			else if (deduceItemB.name == "EMPTY")
			{
				slotName = "B";
			}
		}

		if (slotName != "A" && slotName != "B" && slotName != "FromA" && slotName != "FromB") { return; }

		PhotoButton source = currentActive;
		PhotoButton target = currentActive;

		string itemName = "EMPTY";
		string keyTarget = "EMPTY";

		bool isFromList = true;

		if (slotName == "A")
		{
			target = deduceItemA;
			itemName = deduceItemA.name;
			keyTarget = currentActive.name;
		}
		else if (slotName == "B")
		{
			target = deduceItemB;
			itemName = deduceItemB.name;
			keyTarget = currentActive.name;
		}
		else if (slotName == "FromA")
		{
			source = deduceItemA;
			itemName = deduceItemA.name;
			keyTarget = "EMPTY";
			isFromList = false;
		}
		else if (slotName == "FromB")
		{
			source = deduceItemB;
			itemName = deduceItemB.name;
			keyTarget = "EMPTY";
			isFromList = false;
		}

		// Stops the move when slot A or B already holds this key, or when FromA or FromB is used
		// on an empty slot.
		if (itemName == keyTarget) { return; }

		isAnimating = true;

		target.StopAllCoroutines();
		source.StopAllCoroutines();

		particleImage.transform.position = source.image.transform.position;
		particleImage.rectTransform.sizeDelta = source.image.rectTransform.sizeDelta;
		var targetSprite = source.image.sprite;
		particleImage.sprite = targetSprite;
		particleImage.color = source.image.color;

		// A clue taken from the list leaves the placeholder on its button; a clue taken from a
		// slot makes the slot transparent.
		if (isFromList)
		{
			source.image.sprite = emptyClueSprite;
			particleImage.color = source.button.colors.disabledColor;
		}
		else
		{
			source.image.color = Color.clear;
		}

		Vector2 startSize = particleImage.rectTransform.sizeDelta;
		Color startColor = particleImage.color;
		Vector3 startScale = particleImage.transform.localScale;

		Vector3 startPos = particleImage.transform.position;

		particleTrail.Play();

		BBAnimationHelper.lerpMe(target, 0.5f, delegate (float a)
		{
			// Over 0.5s, size and colour ease toward the target while x follows easeIn and y
			// follows easeOut, which bends the path.
			particleImage.rectTransform.sizeDelta = startSize + (target.image.rectTransform.sizeDelta - startSize) * BBAnimationHelper.instance.easeInEaseOut.Evaluate(a);
			particleImage.color = startColor + (target.button.colors.disabledColor - startColor) * BBAnimationHelper.instance.easeInEaseOut.Evaluate(a);
			// linearScaleUp rises to 1 over the first quarter and falls back over the last
			// quarter, so the image dips to 1 - 0.7 = 0.3 scale mid-flight where the curve reaches
			// 1. For example, a = 0.1 gives 0.4 before easing.
			float linearScaleUp = Mathf.Clamp01(a * 4f);
			if (a > 0.5f) { linearScaleUp = Mathf.Clamp01((1f-a) * 4f); }
			var finalScale = 1f - BBAnimationHelper.instance.easeInEaseOut.Evaluate(linearScaleUp) * 0.7f;
			particleImage.transform.localScale = ((startScale + (target.transform.localScale - startScale) * BBAnimationHelper.instance.easeInEaseOut.Evaluate(a))) * finalScale;
			Vector3 linearPosition = startPos + (target.transform.position - startPos) * a;
			linearPosition.x = startPos.x + (target.transform.position.x - startPos.x) * BBAnimationHelper.instance.easeIn.Evaluate(a);
			linearPosition.y = startPos.y + (target.transform.position.y - startPos.y) * BBAnimationHelper.instance.easeOut.Evaluate(a);
			particleImage.transform.position = linearPosition;
		}, delegate ()
		{
			particleTrail.Stop();

			target.image.sprite = targetSprite;
			particleImage.sprite = null;
			particleImage.color = Color.clear;

			if (isFromList)
			{
				target.image.color = Color.white;
				source.image.sprite = emptyClueSprite;
			}
			else
			{
				target.image.color = target.button.colors.disabledColor;
				source.image.color = Color.clear;
				source.image.sprite = null;
			}

			// The target takes the moved key. The source takes keyTarget: a list button keeps its
			// own key, and a slot becomes "EMPTY".
			target.name = source.name;
			source.name = keyTarget;
			deduceButton.interactable = (deduceItemA.name != "EMPTY" && deduceItemB.name != "EMPTY");

			isAnimating = false;
		}, BBAnimationHelper.instance.linear);
	}

	/// <summary>
	/// The floating image follows the pointer so doDrag can measure the vertical offset. The scroll
	/// view gets the drag only while that offset stays under half a list button's height, so
	/// horizontal swipes scroll the list.
	/// </summary>
	public void passDrag(BaseEventData data)
	{
		var mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		mousePos.z = particleImage.transform.position.z;
		particleImage.transform.position = mousePos;

		var dy = particleImage.transform.localPosition.y - dragStartPos.y;
		if (Mathf.Abs(dy) < listButtons[0].image.rectTransform.rect.height / 2f)
		{
			scroll.OnDrag(data as PointerEventData);
		}

	}

	public void passBeginDrag(BaseEventData data)
	{
		var mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		mousePos.z = particleImage.transform.position.z;
		particleImage.transform.position = mousePos;

		// Stores the start as a local position because passDrag and doDrag compare local y against
		// it.
		dragStartPos = particleImage.transform.localPosition;
		listDragBegun = false;
		scroll.OnBeginDrag(data as PointerEventData);
	}

	public void passEndDrag(BaseEventData data)
	{
		scroll.OnEndDrag(data as PointerEventData);
	}

	/// <summary>
	/// A list drag only becomes a clue drag once the vertical offset exceeds half a button height;
	/// for example, with 100-unit buttons that is 50. After that the image follows the pointer
	/// while it is visible.
	/// </summary>
	public void doDrag(string sourceType)
	{
		if (!listDragBegun && sourceType == "list")
		{
			var dy = particleImage.transform.localPosition.y - dragStartPos.y;
			if (Mathf.Abs(dy) > listButtons[0].image.rectTransform.rect.height / 2f)
			{
				listDragBegun = true;
				doBeginDrag("list");
			}
		}

		if (isAnimating) { return; }
		if (particleImage.color.a == 0f) { return; }

		var mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		mousePos.z = particleImage.transform.position.z;
		particleImage.transform.position = mousePos;
	}

	/// <summary>
	/// Starts a drag from PhotoButton.triggered. Buttons showing the placeholder and transparent
	/// empty slots are rejected by clearing triggered. The copy then grows to 1.5 scale and turns
	/// white over 0.2s.
	/// </summary>
	public void doBeginDrag(string sourceType)
	{
		if (isAnimating) { return; }

		if (PhotoButton.triggered.image.sprite == emptyClueSprite ||
			PhotoButton.triggered.image.color.a == 0f)
		{
			PhotoButton.triggered = null;
		}

		if (PhotoButton.triggered == null) { return; }
		var source = PhotoButton.triggered;

		bool isFromList = (sourceType == "list");

		particleImage.transform.position = source.image.transform.position;
		particleImage.rectTransform.sizeDelta = source.image.rectTransform.sizeDelta;
		particleImage.transform.localScale = source.image.transform.localScale;
		var targetSprite = source.image.sprite;
		particleImage.sprite = targetSprite;
		particleImage.color = source.image.color;

		if (isFromList)
		{
			source.image.sprite = emptyClueSprite;
		}
		else
		{
			source.image.color = Color.clear;
			source.image.sprite = null;
		}

		Color startColor = particleImage.color;
		Vector3 startScale = particleImage.transform.localScale;
		
		particleImage.StopAllCoroutines();

		BBAnimationHelper.lerpMe(particleImage, 0.2f, delegate (float a)
		{
			particleImage.color = startColor + (Color.white - startColor) * a;
			particleImage.transform.localScale = startScale + (Vector3.one * 1.5f - startScale) * a;
		}, null, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void doEndDrag(string sourceType)
	{
		if (isAnimating) { return; }
		if (PhotoButton.triggered == null) { return; }
		// A list drag that never passed the vertical threshold was a scroll, not a clue drag.
		if (sourceType == "list" && !listDragBegun) { return; }
		var source = PhotoButton.triggered;

		bool isFromList = (sourceType == "list");

		float distanceToListCenter = Mathf.Abs((particleImage.transform.position - listObject.transform.position).y);
		float distanceA = (particleImage.transform.position - deduceItemA.transform.position).magnitude;
		float distanceB = (particleImage.transform.position - deduceItemB.transform.position).magnitude;

		string keyTarget = source.name;
		if (!isFromList) { keyTarget = "EMPTY"; }

		PhotoButton target = null;

		// Slot A wins only if it is strictly nearer than B and than the list's vertical distance,
		// and B wins ties. For example, A=5, B=5, list=6 picks B. Otherwise the clue returns to
		// the list button with the same key.
		if (distanceA < distanceB && distanceA < distanceToListCenter)
		{
			target = deduceItemA;
		}
		else if (distanceB <= distanceA && distanceB <= distanceToListCenter)
		{
			target = deduceItemB;
		}
		else
		{
			foreach (PhotoButton pb in listButtons)
			{
				if (pb.name == source.name) { target = pb; break; }
			}
		}

		if (target == null) { return; }
		if (target != source)
		{
			// When the target slot already holds a clue, that clue's list button shrinks over
			// 0.1s, takes the slot's current sprite, and grows back. The flight lasts 0.2s, so the
			// slot still shows the old clue at that point.
			if (target == deduceItemA || target == deduceItemB) // slot already has something in it, switch with source
			{
				if (target.image.color.a > 0)
				{
					foreach (PhotoButton pb in listButtons)
					{
						if (pb.name == target.name)
						{
							var startScaleReturn = pb.transform.localScale;
							BBAnimationHelper.lerpMe(pb, 0.1f, delegate (float a)
							{
								pb.transform.localScale = startScaleReturn * (1-a);
							}, delegate ()
							{
								pb.image.sprite = target.image.sprite;
								BBAnimationHelper.lerpMe(pb, 0.1f, delegate (float a)
								{
									pb.transform.localScale = startScaleReturn * a;
								}, null, BBAnimationHelper.instance.easeInEaseOut);
							}, BBAnimationHelper.instance.easeInEaseOut);

							break;
						}
					}
				}
			}
		}

		Vector2 startSize = particleImage.rectTransform.sizeDelta;
		Color startColor = particleImage.color;
		Vector3 startScale = particleImage.transform.localScale;

		Vector3 startPos = particleImage.transform.position;

		isAnimating = true;
		particleImage.StopAllCoroutines();
		particleTrail.Play();

		var targetSprite = particleImage.sprite;

		BBAnimationHelper.lerpMe(particleImage, 0.2f, delegate (float a)
		{
			particleImage.rectTransform.sizeDelta = startSize + (target.image.rectTransform.sizeDelta - startSize) * a;
			// The flying clue fades toward the disabled colour when it lands on the selected
			// button, and toward white otherwise.
			if (currentActive == target) { particleImage.color = startColor + (target.button.colors.disabledColor - startColor) * a; }
			else { particleImage.color = startColor + (Color.white - startColor) * a; }
			particleImage.transform.localScale = startScale + (target.transform.localScale - startScale) * a;
			particleImage.transform.position = startPos + (target.transform.position - startPos) * a;

		}, delegate ()
		{
			particleTrail.Stop();

			particleImage.sprite = null;
			particleImage.color = Color.clear;

			// On a move the names swap as in addToSlot. On a drop back onto its source, the sprite
			// is restored and a slot is made opaque again.
			if (target != source)
			{
				target.image.sprite = targetSprite;
				if (isFromList)
				{
					source.image.sprite = emptyClueSprite;
					target.image.color = Color.white;
				}
				else
				{
					source.image.sprite = null;
					source.image.color = Color.clear;

					if (currentActive == target)
					{
						target.image.color = target.button.colors.disabledColor;
					}
					else
					{
						target.image.color = Color.white;
					}
				}
				target.name = source.name;
				source.name = keyTarget;
			}
			else
			{
				source.image.sprite = targetSprite;
				if (!isFromList)
				{
					source.image.color = Color.white;
				}
			}
			deduceButton.interactable = (deduceItemA.name != "EMPTY" && deduceItemB.name != "EMPTY");

			isAnimating = false;
			// Clears triggered so the next drag needs a fresh press.
			PhotoButton.triggered = null;
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	/// <summary>
	/// Tries the config key "A+B" and then "B+A", so the slot order does not matter; 0 means the
	/// pair has no section. For example, slots "HallClue1" and "HallClue2" first try
	/// "HallClue1+HallClue2".
	/// </summary>
	public void clickDeduce()
	{
		if (isAnimating) { return; }

		if (deduceItemA.name == "EMPTY" || deduceItemB.name == "EMPTY") { return; }

		int sectionAB = BBConfigManager.instance.intForKey(deduceItemA.name + "+" + deduceItemB.name);
		if (sectionAB == 0) { sectionAB = BBConfigManager.instance.intForKey(deduceItemB.name + "+" + deduceItemA.name); }

		if (sectionAB != 0)
		{
			deactivateDeducePanel();
			// Saves the current section in memory and in the character's extra state before
			// loading, so returnToSavedSection can come back to it.
			savedSection = BBMasterLayout.instance.currentSectionID;
			BBGameController.instance.character.setExtraState("savedSection", savedSection);
			BBMasterLayout.instance.loadSection(sectionAB);
		}
		else
		{
			deactivateDeducePanel();
			dialog.titleLabel.text = "Phryne";
			dialog.textLabel.text = "No, these clues don't make sense together.";
			dialog.handler.runAnimations("Default", true, true);
			// After 2.5s the dialog closes and the panel reopens. returning is false here, so the
			// slots are cleared.
			BBAnimationHelper.playAfterDelay(this, 2.5f, delegate ()
			{
				dialog.handler.runAnimations("Default", false, true);
				activateDeducePanel();
			});
		}
	}

	/// <summary>
	/// Set by the returnToDeducePanel command and consumed by the next clickPage.
	/// </summary>
	bool returning = false;

	public void returnToDeducePanel(Dictionary<string, object> chunk)
	{
		returning = true;
	}

	/// <summary>
	/// Reads the persisted section; 0 means none. It records the current section as visited by
	/// picking up "been_" plus its ID, then loads the saved section.
	/// </summary>
	public void returnToSavedSection(Dictionary<string, object> chunk)
	{
		savedSection = BBGameController.instance.character.getExtraStateInt("savedSection");
		if (savedSection != 0)
		{
			BBGameController.instance.character.pickupItem("been_" + BBGameController.instance.character.currentSectionID, 1);
			BBMasterLayout.instance.loadSection(savedSection);
			savedSection = 0;
		}
	}

	public void setSavedSection(Dictionary<string, object> chunk)
	{
		// If "value" is missing, savedSection is left untouched. If it is present but not a
		// numeric string, int.TryParse sets savedSection to 0 and nothing is persisted.
		if (chunk != null && chunk.ContainsKey("value") && int.TryParse(chunk["value"] as string, out savedSection))
		{
			BBGameController.instance.character.setExtraState("savedSection", savedSection);
		}
	}
}
