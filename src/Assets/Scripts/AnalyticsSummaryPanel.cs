/*
 * Shows a modal panel whose rows (text, loading indicator, spacer, button, dial) are cloned at run
 * time from hidden templates under content. A TriggerAnalyticsSummaryPanel notification freezes
 * the main content and animates the panel in. It then clears old rows and adds a waiting message,
 * a loading row and a Close button. Close clears the rows again, and only then animates the panel
 * out and posts UnfreezeMainContent. Each builder parents its clone under content, resets its
 * local position and scale, and activates it; all but the spacer then start their "Default"
 * animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AnalyticsSummaryPanel : MonoBehaviour {

    private static AnalyticsSummaryPanel sharedInstance = null;

	/// <summary>
	/// Finds the panel in the scene on first access and caches it; if none exists it logs a message
	/// and returns null.
	/// </summary>
	public static AnalyticsSummaryPanel instance
	{
		get {
			if(sharedInstance == null)
			{
				sharedInstance = FindObjectOfType(typeof(AnalyticsSummaryPanel)) as AnalyticsSummaryPanel;
				if(sharedInstance == null)
					Debug.Log("Could not locate a AnalyticsSummaryPanel object. You have to have exactly one AnalyticsSummaryPanel in the scene.");
			}

			return sharedInstance;
		}
	}
	
	/// <summary>
	/// Handler on this object that animates the whole panel in and out.
	/// </summary>
	GameObjectHandler handler = null;
	
	
	public GameObject content;
	public GameObject templates;
	
	Text textTemplate;
	Button buttonTemplate;
	Dial dialTemplate;
	GameObject loadingTemplate;
	GameObject spaceTemplate;

    /// <summary>
    /// The templates object must hold at least one Text, Button and Dial plus children named
    /// "Loading" and "Space", since each lookup takes the first match or the named child unchecked.
    /// The observer is registered here so the panel can answer the notification before Start.
    /// </summary>
    void Awake()
    {
		handler = GetComponent<GameObjectHandler>();
        if (templates != null)
        {
            textTemplate = templates.GetComponentsInChildren<Text>(true)[0];
            buttonTemplate = templates.GetComponentsInChildren<Button>(true)[0];
            loadingTemplate = templates.transform.FindChild("Loading").gameObject;
            spaceTemplate = templates.transform.FindChild("Space").gameObject;
            dialTemplate = templates.GetComponentsInChildren<Dial>(true)[0];
        }

        BBNotificationServer.instance.addObserver(gameObject, "TriggerAnalyticsSummaryPanel");
    }

    void Start () {
		
	}

    bool isShowing = false;
    public void TriggerAnalyticsSummaryPanel()
    {
        isShowing = true;
        BBNotificationServer.instance.postNotification("FreezeMainContent");
        handler.runAnimations("Default", true);

        // Old rows are animated out and destroyed before the new ones are added, so a second
        // trigger does not stack rows.
        clearPanel(() =>
        {
            makeNewText("Checking subscription status. Hang on while I look this up...");
            makeLoading();
            makeNewButton("Close", closePanel);
        });
    }

    void closePanel()
    {
        // The panel hides and the main content unfreezes only after every row has been removed.
        clearPanel(() =>
        {
            handler.runAnimations("Default", false);
            isShowing = false;
            BBNotificationServer.instance.postNotification("UnfreezeMainContent");
        });
    }

    /// <summary>
    /// Plays the hiding "Default" animation on each GameObjectHandler under content and destroys
    /// its object when that animation ends. The counter drops once per finished row, so three rows
    /// count 3, 2, 1, 0 and the callback runs on the 0. With no rows the callback runs at once.
    /// </summary>
    public void clearPanel(Action callback = null)
    {
        GameObjectHandler[] handlers = content.GetComponentsInChildren<GameObjectHandler>();
        if (handlers.Length == 0 && callback != null)
        {
            callback();
            return;
        }

        int finishingCount = handlers.Length;
        foreach (GameObjectHandler goHandler in handlers)
        {
            goHandler.runAnimations("Default", false, () =>
            {
                Destroy(goHandler.gameObject);
                finishingCount--;
                if (finishingCount == 0 && callback != null)
                {
                    callback();
                }
            }, -1);
        }
    }

    public void makeNewText(string message, System.Action callback = null)
    {
        GameObject newTextObject = Instantiate(textTemplate.gameObject);

        newTextObject.transform.SetParent(content.transform);
        newTextObject.transform.localPosition = Vector3.zero;
        newTextObject.transform.localScale = Vector3.one;

        Text newText = newTextObject.GetComponent<Text>();
        newText.text = message;

        newTextObject.SetActive(true);

        GameObjectHandler handler = newTextObject.GetComponent<GameObjectHandler>();
		handler.forceStart ();
        // Without a callback the bool overload is used; otherwise the callback is passed to
        // runAnimations.
        if (callback == null)
        {
            handler.runAnimations("Default", true, true);
        }
        else
        {
            handler.runAnimations("Default", true, callback);
        }
    }

    public void makeSpace()
    {
        GameObject newTextObject = Instantiate(spaceTemplate.gameObject);
        newTextObject.transform.SetParent(content.transform);
        newTextObject.transform.localPosition = Vector3.zero;
        newTextObject.transform.localScale = Vector3.one;
        newTextObject.SetActive(true);
    }

    public void makeLoading(System.Action callback = null)
    {
        // A loading row is always preceded by a spacer row.
        makeSpace();

        GameObject newTextObject = Instantiate(loadingTemplate);

        newTextObject.transform.SetParent(content.transform);
        newTextObject.transform.localPosition = Vector3.zero;
        newTextObject.transform.localScale = Vector3.one;

        newTextObject.SetActive(true);

        GameObjectHandler handler = newTextObject.GetComponent<GameObjectHandler>();
		handler.forceStart ();
        if (callback == null)
        {
            handler.runAnimations("Default", true, true);
        }
        else
        {
            handler.runAnimations("Default", true, callback);
        }
    }

    public void makeNewButton(string message, UnityAction action)
    {
        GameObject newButtonObject = Instantiate(buttonTemplate.gameObject);

        newButtonObject.transform.SetParent(content.transform);
        newButtonObject.transform.localPosition = Vector3.zero;
        newButtonObject.transform.localScale = Vector3.one;

        Button newButton = newButtonObject.GetComponent<Button>();
        // The label is the first Text under the clone, inactive ones included.
        newButton.onClick.AddListener(action);
        Text newText = newButtonObject.GetComponentsInChildren<Text>(true)[0];
        newText.text = message;

        

        newButtonObject.SetActive(true);

        GameObjectHandler handler = newButtonObject.GetComponent<GameObjectHandler>();
		handler.forceStart ();
        handler.runAnimations("Default", true, true);
    }

    public void makeNewDial(float value, System.Action action)
    {
        GameObject newDialObject = Instantiate(dialTemplate.gameObject);

        newDialObject.transform.SetParent(content.transform);
        newDialObject.transform.localPosition = Vector3.zero;
        newDialObject.transform.localScale = Vector3.one;

        Dial newDial = newDialObject.GetComponent<Dial>();
        
        newDialObject.SetActive(true);

        GameObjectHandler handler = newDialObject.GetComponent<GameObjectHandler>();
		handler.forceStart ();
        // The needle starts moving only after the dial's entry animation finishes, and action is
        // passed on to animateNeedle.
        handler.runAnimations("Default", true, () => { 
            newDial.animateNeedle(value, action); 
        }, -1, true);
    }

}
