/*
 * Keeps a scrolling column of dialog boxes (turn-to choices and section-input boxes) that are
 * staged, queued and animated into the scroll content one at a time. A box moves from
 * stagingDialogBox through finishTextBox to either animatingDialogBox or waitingDialogBoxes.
 * insertInScrollArea animates it in, grows the content height, then takes the next box from the
 * queue. A null queue entry means the page should be cleared. clearPage animates every showing box
 * out, and _isMovingOut holds back insertion until all have finished. Each executed chunk is also
 * appended to the character's "turnTos" extra state, so RestoreSnapshot can rebuild the page.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class OptionsArea : ContentArea {

    public static Dictionary <string,DialogBox> dialogBoxTemplate = new Dictionary<string,DialogBox>();
    /// <summary>
    /// Static, so shared by every OptionsArea. Keyed by template GameObject name; later Awake calls
    /// overwrite entries with the same name.
    /// </summary>
    public static Dictionary <string,DialogBox> turnToTemplate = new Dictionary<string,DialogBox>();

	public bool showTurnTo = true;
    public bool doFromTop = false;
    public bool startMiddle = true;
    public bool isMainContent = true;

    /// <summary>
    /// When set, turn-to boxes whose button is not interactable are discarded.
    /// </summary>
    public bool onlyShowFiltered;
    /// <summary>
    /// A fraction of screen height added at both ends of the content; for example, 0.1 on a
    /// 1080-high rect adds 108 twice.
    /// </summary>
    public float paddingBottomScreen;

    public GameObject turnToTemplatesObject;

    public float timeBetweenTextBox = .25f;
    public float spaceBetweenTextBox = 10;
    /// <summary>
    /// Pixels per second when skipping: a box 300 high takes 0.1 s.
    /// </summary>
    public float speedOfSkipToEnd = 3000;
    /// <summary>
    /// A null entry is a marker that the page should be cleared at that point in the sequence.
    /// </summary>
    private Queue<DialogBox> waitingDialogBoxes = new Queue<DialogBox>();
    
    LinkedList<DialogBox> showingDialogBoxes = new LinkedList<DialogBox>();

    /// <summary>
    /// Updated in Update whenever the scroll position changes.
    /// </summary>
    private float _lastScrollTime;
    private float _lastScrollValue;

    private float _paddingBottomScreen;
    private Rect _currentScreenSize;

    private bool _isSkipping;
    private bool _isMovingOut;

    /// <summary>
    /// Template used for turn-tos; insertTurnTo falls back to "Plain" when this name has no entry.
    /// </summary>
    static string templateName = "Plain";
    GameObjectHandler handler;
    DialogBox stagingDialogBox;

    CanvasGroup canvasGroup;
    ScrollRect scrollRect;
    GameObject scrollContentObject;
    RectTransform contentRectTransform;
    RectTransform thisRectTransform;
    /// <summary>
    /// Summed height of the showing boxes plus spacing, without the padding.
    /// </summary>
    float totalHeight;
	/// <summary>
	/// The box being animated in; non-null means an insertion is in progress.
	/// </summary>
	DialogBox animatingDialogBox;

    void Awake()
    {
        handler = GetComponent<GameObjectHandler>();
        scrollRect = GetComponent<ScrollRect>();
        thisRectTransform = GetComponent<RectTransform>();
        contentRectTransform = scrollRect.content;
        scrollContentObject = scrollRect.content.gameObject;
        canvasGroup = GetComponent<CanvasGroup>();

        if (turnToTemplatesObject != null)
        {
            // The true argument includes inactive children, so disabled templates are found; only
            // TurnToBox types are kept.
            DialogBox[] templates = turnToTemplatesObject.transform.GetComponentsInChildren<DialogBox>(true);
            foreach (DialogBox template in templates)
            {
                if (template.type == DialogBoxType.TurnToBox)
                {
                    turnToTemplate[template.gameObject.name] = template;
                }
            }
        }
        BBNotificationServer.instance.addObserver(gameObject, "BBSectionWillChange");
        BBNotificationServer.instance.addObserver(gameObject, "BBAdjustToNewResolution");
        BBNotificationServer.instance.addObserver(gameObject, "FreezeMainContent");
        BBNotificationServer.instance.addObserver(gameObject, "UnfreezeMainContent");
        BBNotificationServer.instance.addObserver(gameObject, "BBConfigDidUpdate");
        BBNotificationServer.instance.addObserver(gameObject, "RestoreSnapshot");
        // Script commands "sectioninput" and "hideOptions" are dispatched to these methods.
        extraCommands["sectioninput"] = insertSectionInput;
        extraCommands["hideOptions"] = doMoveOut;
    }

    void Update()
    {
        // Padding and content size are recomputed whenever this rect changes size, including the
        // first frame.
        if (thisRectTransform.rect != _currentScreenSize)
        {
            _currentScreenSize = thisRectTransform.rect;
            _paddingBottomScreen = _currentScreenSize.height * paddingBottomScreen;
            contentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight + _paddingBottomScreen*2);
        }

        if(_lastScrollValue != scrollRect.verticalNormalizedPosition){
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
        // The rolling-through flag makes insertInScrollArea skip its animations.
        if (BBConfigManager.instance.boolForKey("in menu"))
            BBMasterLayout.instance.isRollingThrough = true;
    }
    public void FreezeMainContent()
    {
        // Only the main content area responds to freeze and unfreeze.
        if (canvasGroup == null || !isMainContent)
            return;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }
    public void UnfreezeMainContent()
    {
        if (canvasGroup == null || !isMainContent)
            return;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }

    public void RestoreSnapshot()
    {
        // With no saved turn-tos, the page is simply cleared.
        List<object> turnTos = BBGameController.instance.character.getExtraState("turnTos") as List<object>;
        if (turnTos == null)
        {
            doMoveOut();
            return;
        }
        // Copied so the loop works on a separate list from the state that doMoveOut removes and
        // the loop appends to again.
        turnTos = new List<object>(turnTos);
        doMoveOut();
        // The delay gives the move-out, which doMoveOut schedules for the next frame, time to
        // begin before the boxes are re-inserted.
        BBAnimationHelper.playAfterDelay(this, .1f, delegate()
        {
            for (int i = 0; i < turnTos.Count; i++)
            {
                Dictionary<string, object> chunk = turnTos[i] as Dictionary<string, object>;
                BBGameController.instance.character.appendToListExtraState("turnTos", chunk);
                insertTurnTo(chunk);
            }
        });
    }

	/// <summary>
	/// With size &gt; 0 the given height is used as-is (this is how the insertion animation passes
	/// an in-between height). Otherwise the height is summed from the showing boxes.
	/// </summary>
	public void relayout(float size= 0){
		totalHeight = 0;
		if (size <= 0)
		{   
            // totalHeight is 0 here, so when startMiddle is off the sum starts from a full screen
            // height.
            if (!startMiddle && totalHeight < _currentScreenSize.height)
            {
                totalHeight = _currentScreenSize.height;
            }
		    bool first = true;
		    foreach (DialogBox box in showingDialogBoxes)
		    {
		        ElementSpacing edges = box.fitter.getEdges();
		        totalHeight += (edges.up - edges.down);
		        if (!first)
		        {
		            totalHeight += spaceBetweenTextBox;
		        }else{
		            first = false;
		        }
		    }
		}else{
			totalHeight = size;
		}
        // Padding is added at both the top and the bottom.
        contentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight + _paddingBottomScreen * 2);
        bool firstBox = true;
		float height = 0;
		foreach (DialogBox box in showingDialogBoxes)
		{
			ElementSpacing edges = box.fitter.getEdges();
			height += (edges.up-edges.down);
			if (!firstBox)
			{
                height += spaceBetweenTextBox;
			}
			else{
				firstBox = false;
			}
			Vector3 pt = box.handler.relativePosition;
			if (doFromTop)
			{
                // When centred, boxes 100 high with edges ±50 and spacing 10 give totalHeight 210.
                // The first box gets y 55 (spanning 5..105) and the second gets y -55, leaving a
                // 10-unit gap.
                pt.y = -(height-edges.up);
			}
			else{
                pt.y = totalHeight / 2 - height - edges.down;
			}
			box.handler.relativePosition = pt;
		}
	}

	public void clearPage(){
        // Turn-to numbering restarts with each page.
        turnToNumber = 1;
		_isSkipping = false;
		int count = showingDialogBoxes.Count;
		// _isMovingOut is set only when there are boxes to animate out, so clearing an empty page
		// never blocks insertion.
		_isMovingOut = (count > 0);
		while (showingDialogBoxes.Count > 0)
		{
			DialogBox box = showingDialogBoxes.First.Value;
			showingDialogBoxes.RemoveFirst();
			// Each completion decrements count. The last one clears _isMovingOut and resumes any
			// queued insertion.
			box.handler.runAnimations("Default",false, delegate{
                if(--count <= 0)
                {
                    _isMovingOut = false;
                    if(waitingDialogBoxes.Count > 0)
                    {
                        insertInScrollArea();
                    }
                }
				box.gameObject.SetActive(false);
			}, -1, true);
		}
        totalHeight = 0;
        if (!startMiddle && totalHeight < _currentScreenSize.height)
        {
            totalHeight = _currentScreenSize.height;
        }
	}

	/// <summary>
	/// Calls that come as a script command (chunk non-null) are ignored in history mode or while
	/// rolling through. Direct calls always clear the page.
	/// </summary>
	public void doMoveOut(Dictionary<string, object> chunk = null){
		if (chunk != null)
		{
			if (BBGameController.instance.character.historyMode || BBMasterLayout.instance.isRollingThrough)
			{
				return;
			}
		}
		BBGameController.instance.character.removeExtraState("turnTos");
		BBAnimationHelper.playOnNextFrame(this, delegate {
            // If an insertion is running or queued, a null marker is queued instead, so the clear
            // happens after the earlier boxes.
            if (animatingDialogBox == null && waitingDialogBoxes.Count == 0)
            {
				clearPage();
			}else{
				waitingDialogBoxes.Enqueue(null);
			}
		});
	}

	public void finishTextBox(Dictionary<string, object> chunk=null){
		// With nothing staged, tapping is unlocked only when no box is queued or animating.
		if(stagingDialogBox==null){
			if(waitingDialogBoxes.Count==0 && animatingDialogBox==null)
			    BBNotificationServer.instance.postNotification("UnlockTap");
			return;
		}

		DialogBox tempBox = stagingDialogBox;
		stagingDialogBox = null;

		// Deferred one frame. The box becomes the animating one if nothing is in progress;
		// otherwise it joins the queue.
		BBAnimationHelper.playOnNextFrame(this, delegate {
			if (animatingDialogBox == null && !_isMovingOut)
			{
				animatingDialogBox = tempBox;
				insertInScrollArea();
			}else{
				waitingDialogBoxes.Enqueue(tempBox);
			}
		});
	}

	public void insertInScrollArea(){
        // The box is put back at the end of the queue and is picked up again once the move-out
        // completes.
        if (_isMovingOut)
        {
            Debug.LogWarning("TRIED TO ADD DIALOG BOX TO QUEUE WHILE MOVING OUT.");
			waitingDialogBoxes.Enqueue(animatingDialogBox);
            animatingDialogBox = null;
            return;
        }
		if (showingDialogBoxes.Count > 0)
		{
		    // The previous last box plays "NextMessage" in reverse.
		    showingDialogBoxes.Last.Value.handler.runAnimations("NextMessage", false, delegate
		    {
		    }, -1, true);
		}
		// A null box here is the clear marker. If boxes were showing, clearPage sets _isMovingOut
		// and its last completion calls back here. Otherwise the next queued box starts after 0.5
		// s.
		if (animatingDialogBox == null)
		{
			clearPage();
			if (waitingDialogBoxes.Count > 0 && !_isMovingOut)
			{
				animatingDialogBox = waitingDialogBoxes.Dequeue();
				BBAnimationHelper.playAfterDelay(this, .5f, insertInScrollArea);
			}
			return;
		}
		// With showTurnTo off, turn-to boxes are dropped, this area's own "Default" animation
		// plays, and the next box is processed.
		if (!showTurnTo && animatingDialogBox.type == DialogBoxType.TurnToBox)
			{
				handler.runAnimations("Default", true,true);
				animatingDialogBox.gameObject.SetActive(false);
				if (waitingDialogBoxes.Count > 0 && !_isMovingOut)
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
		ElementSpacing edges = animatingDialogBox.fitter.getEdges();
        float newTotalHeight = totalHeight + (edges.up-edges.down);
		if (showingDialogBoxes.Count > 0)
		{
            newTotalHeight += spaceBetweenTextBox;
		}
        AnimationCurve curve = BBAnimationHelper.instance.easeInEaseOut;
		float time = timeBetweenTextBox;
		// Skipping is not turned off again until clearPage runs.
		if (BBMasterLayout.instance.isRollingThrough || BBGameController.instance.character.historyMode)
		{
			_isSkipping = true;
		}
		if (_isSkipping){
			curve = BBAnimationHelper.instance.linear;
			// Duration scales with box height, and drops to 0 in history mode or the menu.
			time = (edges.up - edges.down)/speedOfSkipToEnd;
			if (BBGameController.instance.character.historyMode || BBConfigManager.instance.boolForKey("in menu")){
				time = 0;
			}
		}
        float startScroll = scrollRect.verticalNormalizedPosition;
        float diff = newTotalHeight - totalHeight;
        // The box starts centred just below the current content.
        animatingDialogBox.handler.relativePosition = new Vector3 (0,-newTotalHeight/2 - edges.down);
        animatingDialogBox.handler.runAnimations("Default",true,delegate(){},-1,true);
        showingDialogBoxes.AddLast(animatingDialogBox);
        BBAnimationHelper.lerpMe(this,time,delegate(float a){
            // At a=0 this passes the old totalHeight, and at a=1 the new one. Passing 0 on the
            // first box makes relayout sum the heights itself.
            relayout(newTotalHeight - (diff * (1-a)));
			if (doFromTop)
			{
                scrollRect.verticalNormalizedPosition = 0;
			}else
			{
				// History moving forward or the menu jumps to the top (1). A lone first box with
				// startMiddle sits at 0.5. Otherwise the view eases from its start position down
				// to 0.
				if ((BBGameController.instance.character.historyMode && BBGameController.instance.character.historyLastMoveIsForward) || BBConfigManager.instance.boolForKey("in menu"))
				{
					scrollRect.verticalNormalizedPosition = 1;
				}
				else
				{
				    if(startMiddle && showingDialogBoxes.Count == 1){
						scrollRect.verticalNormalizedPosition = 0.5f;
				    }else{
						scrollRect.verticalNormalizedPosition = startScroll*(1 - a);
				    }
				}
			}
        },delegate(){
			// Only now is the new height committed, before the next queued box is started.
			totalHeight = newTotalHeight;
            animatingDialogBox = null;
			if(waitingDialogBoxes.Count > 0 && !_isMovingOut)
			{
                animatingDialogBox = waitingDialogBoxes.Dequeue();
                insertInScrollArea();
			}else{
                BBNotificationServer.instance.postNotification("UnlockTap");
			}
        },curve);

	}

	public DialogBox makeNewBox(DialogBox template)
	{
		// New boxes are parented under the scroll content.
		DialogBox newObject = template.makeDialogBox(scrollContentObject.transform);
		return newObject;
	}

    /// <summary>
    /// Incremented for every turn-to or input box created, including boxes later discarded by
    /// onlyShowFiltered.
    /// </summary>
    private int turnToNumber = 1;
	public void insertTurnTo(Dictionary<string, object> chunk){

		Dictionary<string, object> turnToValue = chunk["value"] as Dictionary<string, object>;
		if (turnToValue == null){
			return;
		}

		// Any box already staged is flushed first so the order is kept.
		if (stagingDialogBox != null)
		{
			finishTextBox(chunk);
		}

		// turnToTemplate must contain "Plain" when templateName is missing, or this lookup throws.
		string type = "Plain";
		if (turnToTemplate.ContainsKey(templateName)){
			type = templateName;
		}
		stagingDialogBox = makeNewBox(turnToTemplate[type]);
        // Pushed far off the visible area until insertInScrollArea sets its real position.
        stagingDialogBox.handler.relativePosition += new Vector3(0, 99999);
		stagingDialogBox.setTurnTo(turnToValue, turnToNumber++);
        if (onlyShowFiltered && !stagingDialogBox.button.interactable)
		{
			stagingDialogBox.gameObject.SetActive(false);
			stagingDialogBox = null;
		}
		else
		{
			finishTextBox(chunk);
		}
	}

	public void insertSectionInput(Dictionary<string, object> chunk){
		Dictionary<string, object> inputValue = chunk["value"] as Dictionary<string, object>;
		if (inputValue == null){
			return;
		}

        // Non-numeric input is ignored; a number loads that section.
        Action<string> inputCallback = delegate(string input)
        {
			int section;
			if (Int32.TryParse(input, out section))
			{
				BBMasterLayout.instance.loadSection(section);
			}
        };
        
		// Travels to the box inside the value dictionary handed to setTurnTo.
		inputValue["inputCallback"] = inputCallback;

		if (stagingDialogBox != null)
		{
			finishTextBox(chunk);
		}

		// Requires an "Input" entry in turnToTemplate.
		stagingDialogBox = makeNewBox(turnToTemplate["Input"]);
        stagingDialogBox.handler.relativePosition += new Vector3(0, 99999);
		stagingDialogBox.setTurnTo(inputValue, turnToNumber++);
		finishTextBox(chunk);
	}
		

    public override void onContentPause()
    {
    }

    public override void onContentUnpause()
    {
    }
    public override void onContentPrepare(DialogBox box)
    {
        if (box != null)
            box.activateDialogBox(scrollContentObject.transform);
    }
    public override void onContentShow(DialogBox box)
    {
        // Any staged box is submitted first. A null box instead clears the page.
        if (stagingDialogBox != null)
        {
            finishTextBox();
        }
        if (box != null)
        {
            stagingDialogBox = box;
            finishTextBox();
        }
        else
        {
            doMoveOut();
        }
    }
	public override void executeCommand(Dictionary<string, object> chunk){
		// The chunk is recorded in "turnTos" before insertion so that RestoreSnapshot can replay
		// it.
		BBNotificationServer.instance.postNotification("EnableButtons");
		BBGameController.instance.character.appendToListExtraState("turnTos", chunk);
		insertTurnTo(chunk);
	}
}
