using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/** HubControl controls the low-level details of the Hub scene. */
public class HubControl : MonoBehaviour
{
    // VARIABLES

    /** Shared HubControl instance */
    private static HubControl sharedInstance = null;

    public GameObject buttonParent;

    public CanvasGroup titleCanvasGroup;

    public CanvasGroup episodeCanvasGroup;

    public float moveAmount = 300;

    /** Where the device unique ID is displayed */
    public Text guidText;

    public AnimationCurve curve;

    public Text popupText;

    public Text popupButton;

    /** Autoloads this story instead of using title screen. */
    public string autoLoadBook;

    /** Internal use only - caches cloud save result */
    private bool lastCloudSaveSuccess;

    /** Internal use only - shows certain buttons during development */
    public Button[] devModeButtons;

    /** Set to destroy this after loading. */
    public bool destroyAfterLoad;

    /** If present, plays this music in background. */
    public string music;

    /** Buttons that become non-interactable when leaving the title. */
    public Button[] buttons;

    // INITIALIZATION

    /** Get a reference to the shared HubControl instance. */
    public static HubControl instance
    {
        get
        {
            // if sharedInstance hasn't been set yet, go find the object that is active in the scene, if any
            if (sharedInstance == null)
            {
                // The search repeats on every access while no HubControl exists, logging and
                // returning null each time.
                sharedInstance = FindObjectOfType(typeof(HubControl)) as HubControl;

                if (sharedInstance == null)
                {
                    Debug.Log("Could not locate a HubControl object. You have to have exactly one HubControl in the scene.");
                    return null;
                }
            }

            return sharedInstance;
        }
    }

    /** When the scene starts, register observers and show the title or the cloud save check. */
    private void Start()
    {
        BBNotificationServer.instance.addObserver(gameObject, "CloudSaveAdditionalLoadDone");
        BBNotificationServer.instance.addObserver(gameObject, "BBCloudDownloadDidComplete");
        BBNotificationServer.instance.addObserver(gameObject, "ShowEpisodeSelectAndBuy");

        // When no buttons are assigned, every Button under buttonParent is toggled by showTitle
        // and hideTitle.
        if (buttons == null || buttons.Length == 0)
        {
            buttons = buttonParent.GetComponentsInChildren<Button>();
        }

        BBAnimationHelper.playOnNextFrame(this, () =>
        {
            BBNotificationServer.instance.postNotification("FadeOutLoadScreen");

            // if no auto load, show title immediately (else use CloudSaveFirstLoadDone)
            if (autoLoadBook == null || autoLoadBook == string.Empty)
            {
                // Once clickGame has run, the title must not reappear over the loading book.
                if (!isGameStarted)
                {
                    showTitle();
                }
            }

            // Registered only now, inside the next-frame callback; if the first load already
            // finished, the branch below calls the handler directly.
            BBNotificationServer.instance.addObserver(gameObject, "CloudSaveFirstLoadDone");
            // With saves disabled or auto sync off, no first-load result is awaited, so the title
            // (or the auto-loaded book, through showTitle) starts here.
            if ((CloudSave.instance.disableSave || !BBGameController.instance.autoCloudSync) && !isGameStarted)
            {
                showTitle();
            }
            else if (CloudSave.isFirstSaveLoaded)
            {
                CloudSaveFirstLoadDone();
            }
            else if (BBGameController.instance.autoCloudSync)
            {
                showPopup("CloudSaveCheck");
            }
        });

        // The key is written only by clickDyslexic, so this popup appears until a choice is made.
        if (!PlayerPrefs.HasKey("dyslexic"))
        {
            showPopup("DyslexicPopup");
        }
    }

    private bool currentDevMode;

    private void Update()
    {
        if (devModeButtons == null)
        {
            return;
        }

        var devMode = BBConfigManager.instance.boolForKey("developmentmode");
        // Acts only on a change; currentDevMode starts false, so dev buttons keep their scene
        // state until development mode first reads true.
        if (devMode != currentDevMode)
        {
            // activate any buttons in list
            foreach (var button in devModeButtons)
            {
                button.gameObject.SetActive(devMode);
            }

            currentDevMode = devMode;
        }
    }

    // JOINTED NOTIFICATIONS

    /** First cloud save load finished; compare saves and show title if auto loading. */
    public void CloudSaveFirstLoadDone()
    {
        hidePopup("CloudSaveCheck");

        if (BBGameController.instance.autoCloudSync)
        {
            if (CloudSave.isLastCloudSaveSuccessful)
            {
                compareCloudSaves();
            }
            else if (!Application.isEditor)
            {
                // device might not be connected to network
                showGenericPopup("Note: unable to access cloud saves.", "Okay");
            }
        }

        // store success state
        lastCloudSaveSuccess = CloudSave.isLastCloudSaveSuccessful;

        // if auto load, show title after done
        if (autoLoadBook != null && autoLoadBook != string.Empty && !isGameStarted)
        {
            // With an auto-load book, the title waits for this first result; showTitle then starts
            // that book.
            showTitle();
        }
    }

    /** Additional cloud save load finished; compare saves again. */
    public void CloudSaveAdditionalLoadDone()
    {
        hidePopup("CloudSaveCheck");

        // The failure popup shows only when the previous load succeeded, so repeated failures warn
        // once.
        if (CloudSave.isLastCloudSaveSuccessful)
        {
            compareCloudSaves();
        }
        else if (lastCloudSaveSuccess && !CloudSave.isLastCloudSaveSuccessful)
        {
            // device might switched off network
            showGenericPopup("Note: unable to access cloud saves.", "Okay");
        }

        // store success state
        lastCloudSaveSuccess = CloudSave.isLastCloudSaveSuccessful;
    }

    /** New book downloaded */
    public void BBCloudDownloadDidComplete()
    {
        BBMasterLayout.instance.startGame();

        hidePopup("NewBookCheck");

        // do any auto destroy
        if (destroyAfterLoad)
        {
            // The object is destroyed 3 seconds after the download completes, and only when
            // destroyAfterLoad is set.
            BBAnimationHelper.playAfterDelay(this, 3, () =>
            {
                Destroy(gameObject);
            });
        }
    }

    /** Open episode select */
    public void ShowEpisodeSelectAndBuy(object a)
    {
        // The notification argument is not used.
        showEpisodeSelect();
    }

    /** Are we downloading the latest book now? */
    private bool isBookDownloaded;
    /** Are we downloading the latest cloud save now? */
    private bool isSavesDownloaded;
    /** Has game started? */
    private bool isGameStarted;

    // API CALLS

    /** Waits for the named cloud save to load while showing the cloud save check. */
    public void waitForCloudSave(string saveName)
    {
        // With saves disabled, neither the popup nor a load is started.
        if (CloudSave.instance.disableSave)
        {
            return;
        }

        // wait for save to load and display loading screen
        showPopup("CloudSaveCheck");
        CloudSave.instance.LoadFromCloudWithCallback(saveName, (object saveJson) =>
        {
            // ignore result
        });
    }

    public void compareCloudSaves()
    {
        // For example, autosaveName "auto" and bookName "book1" give "auto.book1".
        string saveName = BBGameController.instance.autosaveName + "." + BBBookController.instance.bookName;

        var localSave = CloudSave.LoadFromDisk(saveName) as List<object>;
        var cloudSave = CloudSave.LoadFromCloud(saveName) as List<object>;

        // if cloud save data found, check against local
        if (cloudSave != null)
        {
            // if any difference between cloud and local, display notification
            if (localSave == null || localSave.Count != cloudSave.Count)
            {
                // Only a missing local save or a different entry count counts as newer; equal
                // counts with different contents raise no warning.
                Debug.LogWarning("Newer save found!");

                Dictionary<string, object> chunkArgs = new Dictionary<string, object>();
                chunkArgs["toggleON"] = true;
                MercuryMouseActions.doChunk("NewerSaveWarning", chunkArgs);
            }
        }
    }

    // UX

    public void hidePopup(string popupName)
    {
        Dictionary<string, object> chunkArgs = new Dictionary<string, object>();
        chunkArgs["toggleOFF"] = true;
        MercuryMouseActions.doChunk(popupName, chunkArgs);
    }

    public void showPopup(string popupName)
    {
        Dictionary<string, object> chunkArgs = new Dictionary<string, object>();
        chunkArgs["toggleON"] = true;
        MercuryMouseActions.doChunk(popupName, chunkArgs);
    }

    /** Show the device unique ID */
    public void showInfo()
    {
        guidText.text = SystemInfo.deviceUniqueIdentifier;
        guidText.transform.parent.gameObject.SetActive(true);
    }

    /** hide the device unique ID */
    public void hideInfo()
    {
        guidText.transform.parent.gameObject.SetActive(false);
    }

    /** Shows the main title menu */
    public void showTitle()
    {
        if (autoLoadBook != null && autoLoadBook != string.Empty)
        {
            clickGame(autoLoadBook);
        }
        else
        {
            // Any visible episode select is faded out so the title group regains alpha and input.
            if (episodeCanvasGroup.alpha > 0)
            {
                hideEpisodeSelect();
            }

            guidText.transform.parent.gameObject.SetActive(false);
            showPopup("TitleMenu");

            foreach (var button in buttons)
            {
                button.interactable = true;
            }

            // stop all sounds
            BBSoundFX.instance.musicAmbience(string.Empty, 1f);

            // trigger music
            if (music != null)
            {
                // Music is loaded from Resources under GAML/Music; when the clip is missing, no
                // music plays but the buttons above are already enabled.
                var clip = Resources.Load<AudioClip>("GAML/Music/" + music);
                if (clip == null)
                {
                    return;
                }

                // Starts at a random point in the first 75% of the clip; a 120 s clip starts
                // between 0 and 90 s.
                BBSoundFX.instance.musicOverplay(music, true, 1f, UnityEngine.Random.Range(0, clip.length * 0.75f), 1f);
            }
        }
    }

    public void hideTitle()
    {
        foreach (var button in buttons)
        {
            button.interactable = false;
        }

        hidePopup("TitleMenu");

        // trigger music
        if (music != null)
        {
            // Only when the title played music does leaving it call musicOverplay again.
            BBSoundFX.instance.musicOverplay(null, false, 1.5f, 0f, -1f);
        }
    }

    public void showEpisodeSelect()
    {
        // Input is blocked before the fade; the episode group accepts input only in the completion
        // callback, so neither group takes clicks mid-transition.
        titleCanvasGroup.interactable = false;
        titleCanvasGroup.blocksRaycasts = false;
        // The fade scales from the current alpha, so an interrupted transition does not jump;
        // start 0.6 at a = 0.5 gives 0.3.
        float start = titleCanvasGroup.alpha;

        BBAnimationHelper.lerpMe(this, 0.5f, (a) =>
        {
            titleCanvasGroup.alpha = start * (1f - a);
            episodeCanvasGroup.alpha = a;

            float c = curve.Evaluate(a);
            // With moveAmount 300, c = 0 puts title at 0 and episodes at 300; c = 1 puts title at
            // -300 and episodes at 0.
            titleCanvasGroup.transform.localPosition = new Vector3(-moveAmount * c, 0);
            episodeCanvasGroup.transform.localPosition = new Vector3(moveAmount * (1 - c), 0);
        }, () =>
        {
            episodeCanvasGroup.interactable = true;
            episodeCanvasGroup.blocksRaycasts = true;
        }, BBAnimationHelper.instance.easeInEaseOut);
    }

    /// <summary>
    /// Mirror of showEpisodeSelect: episodes slide right and fade while the title returns from the
    /// left.
    /// </summary>
    public void hideEpisodeSelect()
    {
        episodeCanvasGroup.interactable = false;
        episodeCanvasGroup.blocksRaycasts = false;
        float start = episodeCanvasGroup.alpha;

        BBAnimationHelper.lerpMe(this, 0.5f, (a) =>
        {
            episodeCanvasGroup.alpha = start * (1f - a);
            titleCanvasGroup.alpha = a;

            float c = curve.Evaluate(a);
            episodeCanvasGroup.transform.localPosition = new Vector3(moveAmount * c, 0);
            titleCanvasGroup.transform.localPosition = new Vector3(-moveAmount * (1 - c), 0);
        }, () =>
        {
            titleCanvasGroup.interactable = true;
            titleCanvasGroup.blocksRaycasts = true;
        }, BBAnimationHelper.instance.easeInEaseOut);
    }

    // CLICKS

    /** Set generic popup message */
    public void showGenericPopup(string message, string button = null)
    {
        popupText.text = message;

        if (button != null)
        {
            popupButton.text = button;
        }

        // The button row is hidden when no button label is given; the old label text is left as it
        // was.
        popupButton.transform.parent.gameObject.SetActive(button != null);

        showPopup("GenericPopup");
    }

    /** Hide generic popup */
    public void hideGenericPopup()
    {
        hidePopup("GenericPopup");
    }

    public void clickHideCloudSave()
    {
        showGenericPopup("Cloud save check is now running in the background.", "Okay");
        hidePopup("CloudSaveCheck");

        // if auto load, show title after done
        if (autoLoadBook != null && autoLoadBook != string.Empty && !isGameStarted)
        {
            showTitle();
        }
    }

    public void clickCancelBook()
    {
        showGenericPopup("Update cancelled.\nNote: story fixes and weekly updates are delivered through these updates, so be sure to update next time!", "Okay");
        BBCloudDownload.instance.cancelDownloads();
    }

    /** Button to advance to the game */
    public void clickGame(string bookName)
    {
        // Set first so later cloud-save handlers and clickHideCloudSave do not show the title
        // again.
        isGameStarted = true;

        showPopup("NewBookCheck");
        hideTitle();

        BBAnimationHelper.playAfterDelay(this, 1.5f, () =>
        {
            BBCloudDownload.instance.checkNewBook(bookName);
        });
    }

    public void clickDyslexic(int setting)
    {
        // Saving this key keeps Start from showing the dyslexic popup again.
        PlayerPrefs.SetInt("dyslexic", setting);
        PlayerPrefs.Save();
        BBNotificationServer.instance.postNotification("DyslexicFontChange");
    }
}
