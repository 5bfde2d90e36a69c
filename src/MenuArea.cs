/*
 * Shows a section of the book as a scrolling stack of dialog boxes inside a panel that opens over
 * the main content. loadSection clears the page and walks the section's chunks, turning text,
 * turn-to and section-input chunks into staged boxes. One frame later finishTextBox either passes
 * each staged box to insertInScrollArea or adds it to the waiting queue. insertInScrollArea
 * animates one box in while relayout grows the content, then takes the next queued box or posts
 * UnlockTap when the queue is empty. The animatingDialogBox and _isMovingOut fields decide whether
 * a box starts now or waits.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MenuArea : MercuryMouseActions
{
	/// <summary>
	/// Shared by every MenuArea and keyed by the template object's name; Awake fills them, and a
	/// later template with the same name replaces an earlier one.
	/// </summary>
	public static Dictionary<string, DialogBox> dialogBoxTemplate = new Dictionary<string, DialogBox>();
	public static Dictionary<string, DialogBox> turnToTemplate = new Dictionary<string, DialogBox>();
	/// <summary>
	/// Text boxes use this template name, and turn-to boxes use it too when turnToTemplate has an
	/// entry for it.
	/// </summary>
	private static string templateName = "Plain";

	public GameObjectHandler handler;
	public GameObject turnToTemplatesObject;
	public bool showTurnTo = true;
	public bool doFromTop = false;
	public bool startMiddle = true;
	public bool isMainContent = true;
	/// <summary>
	/// Fraction of the area's height added as padding both above and below the stack: 0.1 on a
	/// 600-unit rect gives 60, so the content height is totalHeight + 120.
	/// </summary>
	public float paddingBottomScreen;
	public float timeBetweenTextBox = 0.25f;
	public float spaceBetweenTextBox = 10f;
	/// <summary>
	/// Units per second while skipping, so a 300-unit box takes 300 / 3000 = 0.1 s to slide in.
	/// </summary>
	public float speedOfSkipToEnd = 3000f;
	private float _lastScrollTime = 0f;
	private float _lastScrollValue;
	private float _paddingBottomScreen = 0f;
	private Rect _currentScreenSize;

	// instance
	private DialogBox stagingDialogBox = null;
	/// <summary>
	/// Set during an insertion once rolling through or history mode is seen, and cleared only by
	/// clearPage, so the rest of the page keeps the fast timing.
	/// </summary>
	private bool _isSkipping = false;
	/// <summary>
	/// True while clearPage's fade-out animations run; boxes that arrive in this time are queued
	/// rather than inserted.
	/// </summary>
	private bool _isMovingOut = false;
	/// <summary>
	/// Number passed to the next turn-to box; clearPage resets it to 1.
	/// </summary>
	[System.NonSerialized]
	private int turnToNumber = 1;

	// queue
	private	Queue<DialogBox> waitingDialogBoxes = new Queue<DialogBox>();
	/// <summary>
	/// Boxes on the page in order, top to bottom. The queue above holds boxes not yet shown, and a
	/// null entry in it stands for a page clear.
	/// </summary>
	private	LinkedList<DialogBox> showingDialogBoxes = new LinkedList<DialogBox>();

	// cached references
	private CanvasGroup canvasGroup;
	private ScrollRect scrollRect = null;
	private GameObject scrollContentObject = null;
	private RectTransform contentRectTransform = null;
	private RectTransform thisRectTransform = null;
	/// <summary>
	/// Height of the stacked boxes plus spacing, without padding; an insertion commits the new
	/// value only when its animation ends.
	/// </summary>
	private float totalHeight = 0f;

	/// <summary>
	/// The box being inserted now, or null when idle; a null taken from the queue makes
	/// insertInScrollArea clear the page.
	/// </summary>
	private DialogBox animatingDialogBox = null;

	void Awake()
	{
		if(handler == null)
		{
			handler = GetComponent<GameObjectHandler>();
		}

		scrollRect = GetComponent<ScrollRect>();
		thisRectTransform = GetComponent<RectTransform>();
		contentRectTransform = scrollRect.content;
		scrollContentObject = scrollRect.content.gameObject;
		canvasGroup = GetComponent<CanvasGroup>();

		// load templates
		if(turnToTemplatesObject != null)
		{
			// Passing true includes inactive children, so templates can stay disabled in the
			// scene.
			foreach(DialogBox box in turnToTemplatesObject.transform.GetComponentsInChildren<DialogBox>(true))
			{
				if(box.type == DialogBoxType.TurnToBox)
					turnToTemplate[box.name] = box;
				else
					dialogBoxTemplate[box.name] = box;
			}
		}

		// Each observed notification name matches a public method below.
		BBNotificationServer.instance.addObserver(this.gameObject, "BBSectionWillChange");
		BBNotificationServer.instance.addObserver(this.gameObject, "BBAdjustToNewResolution");
		BBNotificationServer.instance.addObserver(this.gameObject, "BBConfigDidUpdate");
	}

	void Update()
	{
		// Only a change in the area's rect recomputes the padding and resizes the content; box
		// positions are left for relayout.
		if(thisRectTransform.rect != _currentScreenSize)
		{
			_currentScreenSize = thisRectTransform.rect;
			_paddingBottomScreen = _currentScreenSize.height * paddingBottomScreen;
			contentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight + _paddingBottomScreen * 2f);
		}

		if(_lastScrollValue != scrollRect.verticalNormalizedPosition)
		{
			_lastScrollValue = scrollRect.verticalNormalizedPosition;
			_lastScrollTime = Time.timeSinceLevelLoad;
		}
	}

	public void BBSectionWillChange()
	{
		doMoveOut();
	}

	public void BBAdjustToNewResolution()
	{
		relayout();
	}

	public void BBConfigDidUpdate()
	{
		// Turns rolling through on while the "in menu" config is true; nothing here turns it off
		// again.
		if(BBConfigManager.instance.boolForKey("in menu"))
			BBMasterLayout.instance.isRollingThrough = true;
	}

	public void FreezeMainContent()
	{
		// Only the instance marked as main content, and only when it has a CanvasGroup, stops
		// taking input and raycasts.
		if(canvasGroup == null)
			return;
		
		if(!isMainContent)
			return;

		canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;
	}
	
	public void UnfreezeMainContent()
	{
		if(canvasGroup == null)
			return;

		if(!isMainContent)
			return;
		
		canvasGroup.interactable = true;
		canvasGroup.blocksRaycasts = true;
	}

	/// <summary>
	/// A positive size is used as the height as given, which the insertion animation uses to grow
	/// the height gradually; otherwise the height is rebuilt from the shown boxes. For boxes 100
	/// and 50 tall with 10 spacing, it becomes 160.
	/// </summary>
	public void relayout(float size = 0f)
	{
		totalHeight = 0f;

		if(size <= 0f)
		{
			// When the stack does not start in the middle, the height starts at one full screen
			// before the boxes are added.
			if(!startMiddle && totalHeight < _currentScreenSize.height)
			{
				totalHeight = _currentScreenSize.height;
			}

			bool isFirst = true;
			foreach(DialogBox box in showingDialogBoxes)
			{
				var edges = box.fitter.getEdges();
				totalHeight += edges.up - edges.down;
				if(isFirst)
					isFirst = false;
				else
					totalHeight += spaceBetweenTextBox;
			}
		}
		else
		{
			totalHeight = size;
		}

		contentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight + _paddingBottomScreen * 2f);

		bool isFirst2 = true;
		float pos = 0f;
		foreach(DialogBox box in showingDialogBoxes)
		{
			var edges = box.fitter.getEdges();
			pos += edges.up - edges.down;
			if(isFirst2)
				isFirst2 = false;
			else
				pos += spaceBetweenTextBox;
			Vector3 p = box.handler.relativePosition;
			// With boxes 100 then 50 tall, centred on their own origins: from the top they land at
			// y = -50 and y = -135. Centred in a 160-unit stack they land at y = 30 and y = -55,
			// 10 units apart.
			if(doFromTop)
			{
				p.y = -(pos - edges.up);
			}
			else
			{
				p.y = totalHeight / 2f - pos - edges.down;
			}
			box.handler.relativePosition = p;
		}
	}

	public void clearPage()
	{
		turnToNumber = 1;
		_isSkipping = false;
		int count = showingDialogBoxes.Count;
		// The count is captured by every fade-out callback, so the last one to finish clears
		// _isMovingOut and restarts the queue.
		_isMovingOut = count > 0;

		while(showingDialogBoxes.Count > 0)
		{
			DialogBox removeBox = showingDialogBoxes.First.Value;
			showingDialogBoxes.RemoveFirst();
			removeBox.handler.runAnimations("Default", false, () =>
				{
					count--;
					if(count <= 0)
					{
						_isMovingOut = false;
						if(waitingDialogBoxes.Count > 0)
						{
							insertInScrollArea();
						}
					}
					// A box is deactivated only after its hide animation has played.
					removeBox.gameObject.SetActive(false);
				}, -1, true);
		}

		totalHeight = 0f;
		if(!startMiddle && totalHeight < _currentScreenSize.height)
		{
			totalHeight = _currentScreenSize.height;
		}
	}

	/// <summary>
	/// Fades the page out. A chunk-driven call is ignored in history mode or while rolling through.
	/// </summary>
	public void doMoveOut(Dictionary<string, object> chunk = null)
	{
		// if coming from the history feed, do not allow the mediator to put in chunks
		if(chunk != null && (BBGameController.instance.character.historyMode || BBMasterLayout.instance.isRollingThrough) )
		{
			return;
		}

		BBAnimationHelper.playOnNextFrame(this, () =>
		{
			// While a box is animating or others wait, a null marker is queued so the page clears
			// after them, in order.
			if(animatingDialogBox == null && waitingDialogBoxes.Count == 0)
				clearPage();
			else
				waitingDialogBoxes.Enqueue(null);
		});
	}

	public void finishTextBox(Dictionary<string, object> chunk = null)
	{
		// With nothing staged, input is unlocked only when no box is waiting or animating.
		if(stagingDialogBox == null)
		{
			if(waitingDialogBoxes.Count == 0)
			{
				if(animatingDialogBox == null)
					BBNotificationServer.instance.postNotification("UnlockTap");
			}
			return;
		}

		var tempBox = stagingDialogBox;
		stagingDialogBox = null;
		// The staged field is cleared at once so the next chunk can stage its own box while this
		// one waits a frame.
		BBAnimationHelper.playOnNextFrame(this, () =>
		{
			if(animatingDialogBox == null && !_isMovingOut)
			{
				animatingDialogBox = tempBox;
				insertInScrollArea();
			}
			else
			{
				waitingDialogBoxes.Enqueue(tempBox);
			}
		});
	}

	public void insertInScrollArea()
	{
		// A box that reaches this point during a fade-out goes back into the queue; clearPage's
		// final callback calls this method again.
		if(_isMovingOut)
		{
			Debug.LogWarning("TRIED TO ADD DIALOG BOX TO QUEUE WHILE MOVING OUT.");
			waitingDialogBoxes.Enqueue(animatingDialogBox);
			animatingDialogBox = null;
			return;
		}

		if(showingDialogBoxes.Count > 0)
			showingDialogBoxes.Last.Value.handler.runAnimations("NextMessage", false, () => { }, -1, true);

		// A null box is the page-clear marker. clearPage may start a fade-out, and in that case
		// its callback resumes the queue; otherwise the next box follows after 0.5 s.
		if(animatingDialogBox == null)
		{
			clearPage();

			// reset
			if(waitingDialogBoxes.Count > 0 && !_isMovingOut)
			{
				animatingDialogBox = waitingDialogBoxes.Dequeue();
				// NOTE: WAIT a little bit before adding a new box
				BBAnimationHelper.playAfterDelay(this, 0.5f, insertInScrollArea);
			}
			return;
		}

		// Hidden turn-to boxes are skipped, and the chain moves straight on to the next queued
		// box.
		if(!showTurnTo && animatingDialogBox.type == DialogBoxType.TurnToBox)
		{
			// don't show, but keep going
			animatingDialogBox.gameObject.SetActive(false);
			// reset
			if(waitingDialogBoxes.Count > 0 && !_isMovingOut)
			{
				animatingDialogBox = waitingDialogBoxes.Dequeue();
				insertInScrollArea();
			}
			else
			{
				animatingDialogBox = null;
				BBNotificationServer.instance.postNotification("UnlockTap");
			}
			return;
		}

		var edges = animatingDialogBox.fitter.getEdges();
		// A box spanning -40 to 40 on a page 160 tall with boxes already shown gives 160 + 80 + 10
		// = 250.
		float newTotalHeight = totalHeight + edges.up - edges.down;
		if(showingDialogBoxes.Count > 0)
		{
			newTotalHeight += spaceBetweenTextBox;
		}

		AnimationCurve curve = BBAnimationHelper.instance.easeInEaseOut;
		float t = timeBetweenTextBox;

		if(BBMasterLayout.instance.isRollingThrough || BBGameController.instance.character.historyMode)
		{
			_isSkipping = true;
		}

		if(_isSkipping)
		{
			curve = BBAnimationHelper.instance.linear;
			// When skipping, a box 80 tall takes 80 / 3000 ≈ 0.027 s; history mode and "in menu"
			// make the insertion instant.
			t = (edges.up - edges.down) / speedOfSkipToEnd;
			if(BBGameController.instance.character.historyMode || BBConfigManager.instance.boolForKey("in menu"))
				t = 0f;
		}

		float startScroll = scrollRect.verticalNormalizedPosition;
		float diff = newTotalHeight - totalHeight;

		// Places the box so its bottom edge sits at the bottom of the grown stack before relayout
		// moves it.
		animatingDialogBox.handler.relativePosition = new Vector3(0f, -newTotalHeight / 2 - edges.down);
		animatingDialogBox.handler.runAnimations("Default", true, () =>
			{
				// do nothing
			}, -1, true);
		showingDialogBoxes.AddLast(animatingDialogBox);

		BBAnimationHelper.lerpMe(this, t, (float a) =>
			{
				// The height runs from the old total at a = 0 to the new total at a = 1, and
				// relayout repositions every box at each step.
				relayout(newTotalHeight - diff * (1f-a));
				if(doFromTop)
				{
					// The scroll rule depends on the mode: pinned to 0 when stacking from the top,
					// to 1 in forward history or the menu, held at 0.5 for a first box centred in
					// the middle, and otherwise eased from its start value to 0.
					scrollRect.verticalNormalizedPosition = 0f;
				}
				else if((BBGameController.instance.character.historyMode && BBGameController.instance.character.historyLastMoveIsForward) || BBConfigManager.instance.boolForKey("in menu"))
				{
					scrollRect.verticalNormalizedPosition = 1f;
				}
				else if(startMiddle && showingDialogBoxes.Count <= 1)
				{
					scrollRect.verticalNormalizedPosition = 0.5f;
				}
				else
				{
					scrollRect.verticalNormalizedPosition = startScroll * (1f-a);
				}
			}, () =>
			{
				// The height is committed and the next queued box chained here, so each insertion
				// starts only after the previous one ends.
				totalHeight = newTotalHeight;
				animatingDialogBox = null;
				if(waitingDialogBoxes.Count > 0 && !_isMovingOut)
				{
					animatingDialogBox = waitingDialogBoxes.Dequeue();
					insertInScrollArea();
					return;
				}
				else
				{
					BBNotificationServer.instance.postNotification("UnlockTap");
				}
			}, curve);
	}

	public DialogBox makeNewBox(DialogBox template)
	{
		// New boxes are parented under the scroll content.
		return template.makeDialogBox(scrollContentObject.transform);
	}

	public void insertTurnTo(Dictionary<string, object> chunk)
	{
		var data = chunk["value"] as Dictionary<string, object>;
		if(data == null)
			return;

		// A box that is still staged is handed on first, so boxes keep the order of the chunks.
		if(stagingDialogBox != null)
			finishTextBox(chunk);

		int sectionID = BBSystemHelper.intFromHashObject(data["sectionID"]);
		UnityEngine.Events.UnityAction callback = () =>
		{
			loadSection(sectionID);
		};

		var info = new Dictionary<string, object>();
		info["link"] = data["link"];
		info["callback"] = callback;

		string backgroundName = "Plain";
		// Falls back to the "Plain" turn-to template when none matches templateName.
		if(turnToTemplate.ContainsKey(templateName))
			backgroundName = templateName;
		stagingDialogBox = makeNewBox(turnToTemplate[backgroundName]);
		// Shifted 99999 units up until insertInScrollArea overwrites the position.
		stagingDialogBox.handler.relativePosition += new Vector3(0, 99999f);
		stagingDialogBox.setTurnTo(info, turnToNumber);
		turnToNumber++;

		finishTextBox(chunk);
	}

	public void insertSectionInput(Dictionary<string, object> chunk)
	{
		var data = chunk["value"] as Dictionary<string, object>;
		if(data == null)
			return;

		// Input that is not an integer loads nothing, but the panel is closed in either case.
		System.Action<string> callback = (string input) =>
		{
			int sectionID = 0;
			if(int.TryParse(input, out sectionID))
			{
				BBMasterLayout.instance.loadSection(sectionID);
			}
			deactivatePanel();
		};

		// Stores the callback in the chunk's own value dictionary, where setTurnTo receives it.
		data["inputCallback"] = callback;

		if(stagingDialogBox != null)
			finishTextBox(chunk);

		string backgroundName = "Input";
		stagingDialogBox = makeNewBox(turnToTemplate[backgroundName]);
		stagingDialogBox.handler.relativePosition += new Vector3(0, 99999f);
		stagingDialogBox.setTurnTo(data, turnToNumber);
		turnToNumber++;

		finishTextBox(chunk);
	}

	public void loadSection(int sectionID)
	{
		// If boxes are showing, clearPage starts a fade-out, so the boxes made below are queued
		// until it finishes.
		clearPage();

		BBBook book = BBBookController.instance.book;
		BBSection section = book.sectionWithID(sectionID);

		for(int i = 0; i < section.contentChunks.Count; i++)
		{
			var chunk = section.contentChunks[i] as Dictionary<string, object>;

			// Substitutions
			chunk = MercuryMouseActions.doSubstitutions(chunk);

			string chunkType = chunk["type"] as string;

			// Chunk types that match no branch are ignored.
			if(chunkType == "text")
			{
				stagingDialogBox = makeNewBox(dialogBoxTemplate[templateName]);
				stagingDialogBox.handler.relativePosition += new Vector3(0, 99999f);
				stagingDialogBox.setText(chunk["value"] as string);
				finishTextBox(chunk);
			}
			else if(chunkType == "turnto")
			{
				insertTurnTo(chunk);
			}
			else if(chunkType == "sectioninput")
			{
				insertSectionInput(chunk);
			}
			else if(chunkType == "closePanel")
			{
				deactivatePanel();
			}
			else if(chunkType == "quitApp")
			{
				// Quitting is delayed one frame.
				BBAnimationHelper.playOnNextFrame(this, () =>
					{
					Application.Quit();
					});
			}
			else if(chunkType == "resetCharacter")
			{
				BBGameController.instance.resetCharacter();
				PlayerPrefs.SetString("BBCheckpoints", string.Empty);
			}
			else if(chunkType == "restartScene")
			{
				PlayerPrefs.SetString("GameWasReloaded", "YES");
				Debug.LogWarning("MENU AREA RESTART");
				BBMasterLayout.instance.reloadBook();
			}
			else if(chunkType == "deleteBackupAndRestart")
			{
				BBGameController.instance.deleteCloudSave();
				PlayerPrefs.SetString("GameWasReloaded", "YES");
				Debug.LogWarning("DELETE BACKUP AND RESTART");
				BBMasterLayout.instance.reloadBook();
			}
			else if(chunkType == "showMenuArea")
			{
				showMenuArea (chunk);
			}
			else if(chunkType == "hideMenuArea")
			{
				hideMenuArea (chunk);
			}
		}
	}

	public void showMenuArea(Dictionary<string, object> chunk)
	{
		if(chunk != null)
			if(chunk.ContainsKey("value"))
			{
				// int.Parse throws if the value is not an integer string.
				int sectionID = int.Parse(chunk["value"] as string);
				activatePanel(sectionID);
			}
	}

	public void hideMenuArea(Dictionary<string, object> chunk)
	{
		deactivatePanel();
	}

	public void activatePanel(int sectionID)
	{
		// The main content is paused before this panel animates in and loads the section.
		ContentArea.pauseContent("main");
		handler.runAnimations("Default", true, true);
		loadSection(sectionID);
	}

	public void deactivatePanel()
	{
		Debug.LogWarning("TEST CLOSE!!!!!");
		ContentArea.unpauseContent("main");
		handler.runAnimations("Default", false, true);
	}
}
