/*
 * Lays out a book one content chunk at a time. Chunks are dictionaries keyed by "type", taken from
 * the current section into chunksWaitingForLayout, and layoutNextChunk passes each one to
 * MercuryMouseActions, the static actionTable and the character's tag handling before calling
 * itself for the next. A non-NONE waitMode stops that loop; taps, timers and BBActionDidComplete
 * clear it and resume from chunksIndex. loadSection swaps the section and schedules
 * startDisplayCurrentSection, which resets the shared layout state, while includeSection splices
 * other sections in. Startup waits for both the book download and the first cloud-save load.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Why layout is blocked. NONE lets layoutNextChunk continue, and every other value makes it stop
/// at its first check. TAP is cleared by doTap, TIME by a delay timer, and ACTION by
/// BBActionDidComplete or by unpauseLayout restoring a saved mode. INTERRUPT is set for an unmet
/// lock level, and in this class it is cleared only by the development-mode unlock link.
/// </summary>
public enum BBWaitMode
{
    NONE,
    TIME,
    TAP,
    ACTION,
    INTERRUPT
};

public class BBMasterLayout : MonoBehaviour
{
    /// <summary>
    /// Counts taps since the last section load or back/history move: loadSection and the navigation
    /// methods set it to 0, and doTap adds one per tap.
    /// </summary>
    public int goBackToTop = 10;

    public int testSection = 0;
    /// <summary>
    /// Section whose chunks are being laid out. It is set from the book's current section when
    /// display starts or a snapshot is restored, and it is used in tagIDs, the 1100 menu check and
    /// the guards of waitForTime and getTradingCard.
    /// </summary>
    public int currentSectionID = 1;
    /// <summary>
    /// Index of the next chunk to lay out. layoutNextChunk increments it before dispatching a
    /// chunk, so while a handler runs, chunksIndex - 1 is that chunk and injected chunks go right
    /// after it. A value equal to the list count means the section is used up.
    /// </summary>
    public int chunksIndex = 0;

    public BBWaitMode waitMode = BBWaitMode.NONE;
    /// <summary>
    /// Holds waitMode between pauseLayout and unpauseLayout.
    /// </summary>
    private BBWaitMode savedWaitMode = 0;

    /// <summary>
    /// Tap lock: while true, NotifyTap ignores taps and tapIfNotBusy reports busy. It is set by
    /// LockTap and cleared by UnlockTap, which are reached through the LockTap/UnlockTap
    /// notifications or the autoUntap timer.
    /// </summary>
    private bool _tapped = false;

    /// <summary>
    /// Target of a pending tapInterruptTo chunk. While canInterrupt is true, the next doTap clears
    /// the flag and loads this section on the following frame.
    /// </summary>
    public int interruptToSection;
    public bool canInterrupt;

    // Used to cover the case of creating a character
    // (in the first section), that needs to be available after the redraw delay.
    // So we delay the layout of another chunk to give things a chance to finish properly.
    public int frameDelay = 0;

    /// <summary>
    /// Gamepad actions for the reading screen. The responder is pushed onto the GamepadController
    /// in startGame, its delegates are set in bootstrap, and its registered radio buttons are
    /// dropped on every section load and snapshot restore.
    /// </summary>
    public InputResponder inputResponder = new InputResponder();

    /// <summary>
    /// Chunks of the current section plus anything injected, in layout order. Elements are read as
    /// Dictionary&lt;string, object&gt; with a "type" key; a missing key throws
    /// KeyNotFoundException wherever the type is read.
    /// </summary>
    private List<object> chunksWaitingForLayout = new List<object>();

    /// <summary>
    /// Staging list for injectTags. It is cleared by startInjectionList and filled by the
    /// addInjectionTag overloads; injectTags does not empty it.
    /// </summary>
    private List<object> injectionList = new List<object>();

    /// <summary>
    /// Chunks laid out in the current section, excluding those whose type starts with "wait". It is
    /// cleared whenever a section starts displaying or a snapshot is restored.
    /// </summary>
    private List<object> chunksOnScreen = new List<object>();

    /// <summary>
    /// Stack of filter expressions pushed and popped by the methods below; the last element is the
    /// top.
    /// </summary>
    private List<string> filterStack = new List<string>();

    /// <summary>
    /// True after goToSectionEnd until the next section starts displaying. While it is set,
    /// waitForTap chunks do not block, so the rest of the section lays out in one pass.
    /// </summary>
    public bool isRollingThrough;

    /// <summary>
    /// Startup gate: each flag is set by its completion callback, and startGame runs when the
    /// second of the two arrives, in either order. restartApplication and reloadBook clear both
    /// flags.
    /// </summary>
    bool isBookDownloaded = false;
    bool isSavesDownloaded = false;


    static private BBMasterLayout sharedInstance = null;
    /// <summary>
    /// Lazily finds and caches the scene's BBMasterLayout. When none exists it logs and returns
    /// null on every call, so callers that dereference the result, such as registerButton, get a
    /// NullReferenceException. With more than one in the scene, FindObjectOfType picks one of them.
    /// </summary>
    static public BBMasterLayout instance
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = FindObjectOfType(typeof(BBMasterLayout)) as BBMasterLayout;
                if (sharedInstance == null)
                {
                    Debug.Log("Could not locate a BBMasterLayout object. You have to have exactly one BBMasterLayout in the scene.");
                    return null;
                }
            }
            return sharedInstance;
        }
    }

    /// <summary>
    /// Subscribes this object to the tap-lock and snapshot notifications, whose names match methods
    /// of this class, and registers text substitutions for MercuryMouseActions. DeviceID is
    /// captured once here. BookVersion, Item and Config are delegates evaluated on each use with
    /// the option text.
    /// </summary>
    void Awake()
    {
        BBNotificationServer.instance.addObserver(gameObject, "NotifyTap");

        BBNotificationServer.instance.addObserver(gameObject, "LockTap");
        BBNotificationServer.instance.addObserver(gameObject, "UnlockTap");


        BBNotificationServer.instance.addObserver(gameObject, "RestoreSnapshot");
        BBNotificationServer.instance.addObserver(gameObject, "PrepareSnapshot");

        // these init only if they don't exist.
        CloudSave.InitStringOnCloud("LockLevel");

        MercuryMouseActions.setSubstitution("DeviceID", SystemInfo.deviceUniqueIdentifier);

        MercuryMouseActions.setSubstitution("BookVersion", delegate(string option)
        {
            return BBBookController.instance.book.version.ToString();
        });

        // Returns the character's quantity of the inventory item named by the option, as text.
        MercuryMouseActions.setSubstitution("Item", delegate (string option)
        {
            return BBGameController.instance.character.inventoryItemQuantity(option).ToString();
        });

        // Looks the option up in PlayerPrefs first, trying string, then int, then float, and
        // otherwise falls back to BBConfigManager. The int and float reads use -9999 and -99.99 as
        // not-found sentinels, so a stored value exactly equal to a sentinel is skipped and the
        // lookup moves on.
        MercuryMouseActions.setSubstitution("Config", delegate (string option)
        {
            if (PlayerPrefs.HasKey(option))
            {
                if (PlayerPrefs.GetString(option, null) != null)
                {
                    return PlayerPrefs.GetString(option);
                }
                if (PlayerPrefs.GetInt(option, -9999) != -9999)
                {
                    return PlayerPrefs.GetInt(option).ToString();
                }
                if (PlayerPrefs.GetFloat(option, -99.99f) != -99.99f)
                {
                    return PlayerPrefs.GetFloat(option).ToString();
                }
            }
            return BBConfigManager.instance.stringForKey(option);
        });

    }


    /// <summary>
    /// Binds the four gamepad actions. The closures read config on every press, so toggling "show
    /// back button" or "show menu button" takes effect immediately. actionOne posts a
    /// button-release notification, which reaches doTap only while listenForInterrupts is on.
    /// </summary>
    public void bootstrap()
    {
        inputResponder.actionOne = delegate ()
        {
            BBNotificationServer.instance.postNotification("BBGamepadControllerDidRegisterButtonRelease");
        };

        inputResponder.actionFour = delegate ()
        {
            if (BBConfigManager.instance.boolForKey("show menu button") == false)
            {
                return;
            }
            BBNotificationServer.instance.postNotification("BBGamepadControllerDidRegisterMenuOpen");
        };

        // A back press runs goBack only while "show back button" is on.
        inputResponder.actionTwo = delegate ()
        {
            if (BBConfigManager.instance.boolForKey("show back button") == false)
            {
                return;
            }
            goBack();
        };

        // Menu toggle: from section 1100 it loads 1112. Elsewhere, if the back button is shown, it
        // first records a jumpback checkpoint that goToJumpback can return to and then opens 1100.
        // If only "in menu" is set, it opens 1100 without recording one, and with neither set it
        // does nothing.
        inputResponder.actionThree = delegate ()
        {
            if (currentSectionID == 1100)
            {
                loadSection(1112);
            }
            else if (BBConfigManager.instance.boolForKey("show back button"))
            {
                rememberSectionForJumpback();
                loadSection(1100);
            }
            else if (BBConfigManager.instance.boolForKey("in menu"))
            {
                loadSection(1100);
            }
        };
    }

    /// <summary>
    /// Marks the cloud saves as loaded and starts the game only if the book download has already
    /// finished. BBCloudDownloadDidComplete is the mirror image.
    /// </summary>
    public void CloudSaveFirstLoadDone()
    {
        isSavesDownloaded = true;
        if (isBookDownloaded)
        {
            startGame();
        }
    }

    public void BBCloudDownloadDidComplete()
    {
        isBookDownloaded = true;
        if (isSavesDownloaded)
        {
            startGame();
        }
    }

    /// <summary>
    /// Writes the layout position into the character's extra state: wait mode, section, chunk index
    /// and a new list holding the pending chunks, so later changes to the live list do not alter
    /// the saved one. Play time accumulates since lastTime. For example, a stored total of 100 with
    /// lastTime 10 and 70 seconds since level load gives 160, and lastTime becomes 70, so the next
    /// snapshot adds only the new interval.
    /// </summary>
    public void PrepareSnapshot()
    {
        BBGameController.instance.character.setExtraState("waitMode", (int)waitMode);
        BBGameController.instance.character.setExtraState("sectionID", BBBookController.instance.currentSection.sectionID);
        BBGameController.instance.character.setExtraState("chunksIndex", chunksIndex);
        BBGameController.instance.character.setExtraState("chunksWaitingForLayout", new List<object>(chunksWaitingForLayout));
        float totalTimePlayed = BBGameController.instance.character.getExtraStateFloat("totalTime");
        BBGameController.instance.character.setExtraState("totalTime", totalTimePlayed + Time.timeSinceLevelLoad - lastTime);
        lastTime = Time.timeSinceLevelLoad;
    }

    /// <summary>
    /// Rebuilds layout state from a snapshot taken by PrepareSnapshot. It clears input and chunk
    /// lists and moves the book to the saved section, falling back to section 1 when that ID yields
    /// no section. It then reloads the saved chunk list or the section's own chunks and restores
    /// the index and wait mode. Finally it re-arms whatever would end the saved wait; it does not
    /// itself call layoutNextChunk.
    /// </summary>
    public void RestoreSnapshot()
    {
        inputResponder.deregisterAll();

        chunksWaitingForLayout.Clear();
        chunksOnScreen.Clear();

        waitMode = BBWaitMode.NONE;

        BBBookController.instance.changeSection(BBGameController.instance.character.getExtraStateInt("sectionID"));
        if (BBBookController.instance.currentSection == null)
        {
            BBBookController.instance.changeSection(1);
        }

        BBGameController.instance.character.currentSectionID = BBBookController.instance.currentSection.sectionID;
        currentSectionID = BBBookController.instance.currentSection.sectionID;

        // The "as" cast gives null when no list was saved, and the section's own chunks are used
        // instead.
        List<object> savedChunks = BBGameController.instance.character.getExtraState("chunksWaitingForLayout") as List<object>;
        chunksWaitingForLayout.AddRange(savedChunks != null ? savedChunks : BBBookController.instance.currentSection.contentChunks);

        chunksIndex = BBGameController.instance.character.getExtraStateInt("chunksIndex");
        waitMode = (BBWaitMode)BBGameController.instance.character.getExtraStateInt("waitMode");

        // Each saved wait mode needs its resume trigger registered again: TAP listens for taps,
        // ACTION re-subscribes to BBActionDidComplete, and TIME restarts the timer.
        if (waitMode == BBWaitMode.TAP)
        {
            listenForInterrupts(true);
        }
        else if (waitMode == BBWaitMode.ACTION)
        {
            BBNotificationServer.instance.addObserver(gameObject, "BBActionDidComplete");
        }
        else if (waitMode == BBWaitMode.TIME)
        {
            // The chunk at chunksIndex - 1 is the waitForTime chunk that set the mode, because the
            // index had already moved past it. Its "value" is reused as the full delay, so the
            // wait restarts from zero rather than continuing the remaining time. The callback
            // resumes only if the mode is still TIME when it fires.
            float timeToWait = BBSystemHelper.floatFromHashObject((chunksWaitingForLayout[chunksIndex - 1] as Dictionary<string, object>)["value"]);
            BBAnimationHelper.playAfterDelay(this, timeToWait, delegate()
            {
                if (waitMode == BBWaitMode.TIME)
                {
                    unblockWait();
                    startDisplayChunksWaitingForAction();
                }
            });
        }

        // Restarts the play-time interval so the next PrepareSnapshot does not count time from
        // before the restore.
        lastTime = Time.timeSinceLevelLoad;
    }


    /// <summary>
    /// Runs once book and saves are both ready. If the book fails to load, a NoBookWarning chunk is
    /// shown and nothing else starts. A pending reload flag sends play to the loaded character or
    /// section 1. Otherwise a newer cloud save only shows a warning, and a successful character
    /// load ends startup here. Failing that, the character's stored section decides: 0 restarts the
    /// application, 1113 is redirected to 1100, and anything else is loaded.
    /// </summary>
    public void startGame()
    {
        GamepadController.instance.pushResponder(inputResponder);

        BBBookController.instance.bootstrap();
        if (!BBBookController.instance.isBookLoaded())
        {
            Debug.LogWarning("Book is not loaded!");
            MercuryMouseActions.doChunk("NoBookWarning", null);
            return;
        }

        BBNotificationServer.instance.postNotification("GameAboutToStart");

        BBGameController.instance.bootstrap();

        // Set by the deleteBackupAndRestart action before reloadBook. It is reset to "NO" at once,
        // so this branch runs only for the first start after that action.
        if (PlayerPrefs.GetString("GameWasReloaded") == "YES")
        {
            Debug.Log("game was reloaded, going to section 1");
            PlayerPrefs.SetString("GameWasReloaded", "NO");
            if (!BBGameController.instance.loadCharacter())
            {
                loadSection(1);
            }
            return;
        }

        // With auto sync on, a newer cloud save only shows a toggled warning chunk, and startup
        // continues below.
        if (BBGameController.instance.hasNewerSave() && BBGameController.instance.autoCloudSync)
        {
            Debug.LogWarning("Newer save on cloud found!");
            Dictionary<string, object> chunk = new Dictionary<string, object>();
            chunk["toggleON"] = true;
            MercuryMouseActions.doChunk("NewerSaveWarning", chunk);
        }

        // When loadCharacter succeeds, no section is loaded from here.
        if (BBGameController.instance.loadCharacter())
        {
            return;
        }

        // A zero section ID after a failed load is treated as a load error and restarts the whole
        // application.
        if (BBGameController.instance.character.currentSectionID == 0)
        {
            Debug.LogWarning("CHARACTER LOAD ERROR!");
            restartApplication();
            return;
        }

        if (BBGameController.instance.character.currentSectionID == 1113)
        {
            // special case to prevent a bug of entering 1113 twice.
            Debug.LogWarning("CHARACTER LOAD AT RESTART BUG!");
            loadSection(1100);
            return;
        }

        loadSection(BBGameController.instance.character.currentSectionID);
    }

    /// <summary>
    /// Clears the startup gate and BBActionGoBack._clicked, then loads the scene at build index 0.
    /// </summary>
    public void restartApplication()
    {
        isSavesDownloaded = false;
        isBookDownloaded = false;
        BBActionGoBack._clicked = false;

        Application.LoadLevel(0);
    }

    /// <summary>
    /// Clears the same startup state as restartApplication, then asks HubControl to open the
    /// current book again by name instead of loading scene 0.
    /// </summary>
    public void reloadBook()
    {
        isSavesDownloaded = false;
        isBookDownloaded = false;
        BBActionGoBack._clicked = false;

        HubControl.instance.clickGame(BBBookController.instance.bookName);
    }

    /// <summary>
    /// Blocks layout by borrowing ACTION mode without subscribing to BBActionDidComplete. Calling
    /// it twice before unpauseLayout stores ACTION as the saved mode, so unpausing then leaves
    /// layout blocked.
    /// </summary>
    public void pauseLayout()
    {
        savedWaitMode = waitMode;
        waitMode = BBWaitMode.ACTION;
    }

    /// <summary>
    /// Restores the mode saved by pauseLayout and tries the next chunk; layout proceeds only if
    /// that mode was NONE.
    /// </summary>
    public void unpauseLayout()
    {
        waitMode = savedWaitMode;
        layoutNextChunk();
    }

    /// <summary>
    /// Starts laying out the book's current section from its first chunk. It resets the wait mode,
    /// roll-through flag, index, on-screen list and temporary config, and copies the section's
    /// chunks in. Leading config and pickupConfig chunks are applied up front with the last
    /// argument false, and chunksIndex stays on the first chunk of another type so they do not run
    /// again. For example, [config, pickupConfig, text, config] leaves the index at 2, and the last
    /// config is handled during layout. Character config then loads before the first visible chunk.
    /// </summary>
    public void startDisplayCurrentSection()
    {
        Resources.UnloadUnusedAssets();

        isRollingThrough = false;

        BBSection section = BBBookController.instance.currentSection;
        currentSectionID = section.sectionID;
        waitMode = BBWaitMode.NONE;
        chunksWaitingForLayout.Clear();
        chunksWaitingForLayout.AddRange(section.contentChunks);
        chunksIndex = 0;

        chunksOnScreen.Clear();

        BBConfigManager.instance.resetTempConfig(false);

        while (chunksIndex < chunksWaitingForLayout.Count)
        {
            Dictionary<string, object> chunkPeek = chunksWaitingForLayout[chunksIndex] as Dictionary<string, object>;

            string typePeek = chunkPeek["type"] as string;
            if (typePeek == "config")
            {
                string configValue = chunkPeek["configValue"] as string;
                string configKey = chunkPeek["configKey"] as string;
                BBConfigManager.instance.addTempConfigValueForKey(configValue, configKey, false);
            }
            else if (typePeek == "pickupConfig")
            {
                BBGameController.instance.character.applyTag(chunkPeek, false);
            }
            else
            {
                break;
            }
            chunksIndex++;
        }
        BBGameController.instance.character.loadCharacterConfig(true);
        BBNotificationServer.instance.postNotification("BBSectionDidChange");
        BBNotificationServer.instance.postNotification("HideClickHint");
        layoutNextChunk();
    }


    /// <summary>
    /// Only clears the wait. Callers pair it with startDisplayChunksWaitingForAction, and the clear
    /// must come first, or layoutNextChunk returns at once.
    /// </summary>
    public void unblockWait()
    {
        waitMode = BBWaitMode.NONE;
    }

    public void startDisplayChunksWaitingForAction()
    {
        layoutNextChunk();
    }

    /// <summary>
    /// Empties the staging list; loadSection and includeSection call it before anything is added.
    /// </summary>
    public void startInjectionList()
    {
        injectionList.Clear();
    }

    /// <summary>
    /// Wraps a type and value into a minimal chunk and stages it.
    /// </summary>
    public void addInjectionTag(string type, string tagValue)
    {
        Dictionary<string, object> chunk = new Dictionary<string, object>();
        chunk["value"] = tagValue;
        chunk["type"] = type;

        addInjectionTag(chunk);
    }

    public void addInjectionTag(Dictionary<string, object> chunk)
    {
        injectionList.Add(chunk);
    }

    public void addInjectionTags(List<object> chunkList)
    {
        injectionList.AddRange(chunkList);
    }

    /// <summary>
    /// Splices the staged chunks in at chunksIndex, so they run before the rest of the section,
    /// then continues layout. For example, list [A, B, C] with index 1 and staged [X, Y] becomes
    /// [A, X, Y, B, C], and X is next. The staging list keeps its contents, so a second call
    /// without startInjectionList inserts them again.
    /// </summary>
    public void injectTags()
    {
        chunksWaitingForLayout.InsertRange(chunksIndex, injectionList);
        layoutNextChunk();
    }

    public void finishTags()
    {

    }

    public void pushFilter(string filterExpression)
    {
        filterStack.Add(filterExpression);
    }

    /// <summary>
    /// Removes the top filter whatever expression is passed. On an empty stack, RemoveAt(-1) throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void popFilter(string filterExpression)
    {
        filterStack.RemoveAt(filterStack.Count - 1);
    }

    /// <summary>
    /// Skips a filtered block. It advances chunksIndex past every chunk up to and including the
    /// next "filter" or "f" chunk; if BBFilter.checkFilter also returns true for that chunk, it
    /// skips the following block the same way. It stops at the end of the list. For example, after
    /// a true filter at index 0 in [F0, t1, F2 (false), t3], it consumes t1 and F2 and leaves the
    /// index at 3, so t3 is laid out next.
    /// </summary>
    public void filterChunks()
    {
        string type = string.Empty;
        Dictionary<string, object> chunk = null;

        while (type != "filter" && type != "f")
        {
            if (chunksIndex >= chunksWaitingForLayout.Count)
            {
                return;
            }

            chunk = chunksWaitingForLayout[chunksIndex] as Dictionary<string, object>;
            chunksIndex++;

            type = chunk["type"] as string;
        }

        if (BBFilter.checkFilter(chunk))
        {
            filterChunks();
        }
    }

    /// <summary>
    /// Records the chunk unless its type starts with "wait"; the short alias "wft" does not start
    /// with it and is recorded.
    /// </summary>
    public void addChunkOnScreen(string type, Dictionary<string, object> chunk)
    {
        if (type.StartsWith("wait"))
        {
            return;
        }
        chunksOnScreen.Add(chunk);
    }

    /// <summary>
    /// Resolves the section ID stored under "named section &lt;name&gt;" and includes that section.
    /// An "expression" key gates the include; when it evaluates false, layout simply moves on. Both
    /// branches continue layout themselves.
    /// </summary>
    public void includeNamedSection(string sectionName, Dictionary<string, object> chunk)
    {
        string key = "named section " + sectionName;
        int sectionID = BBConfigManager.instance.intForKey(key);

        if (chunk.ContainsKey("expression"))
        {
            if (BBFilter.evaluate(chunk["expression"] as string))
            {
                includeSection(sectionID);
            }
            else
            {
                layoutNextChunk();
            }
        }
        else
        {
            includeSection(sectionID);
        }
    }

    /// <summary>
    /// Lookahead that collects chunks from chunksIndex up to, but not including, the first chunk of
    /// the given type, or to the end if there is none. chunksIndex is not moved.
    /// </summary>
    public ArrayList peekToType(string chunkType)
    {
        ArrayList retVal = new ArrayList();
        for (int index = chunksIndex; index < chunksWaitingForLayout.Count; index++)
        {
            Dictionary<string, object> chunk = chunksWaitingForLayout[index] as Dictionary<string, object>;
            string type = chunk["type"] as string;

            if (chunkType == type)
            {
                break;
            }
            retVal.Add(chunksWaitingForLayout[index]);
        }
        return retVal;
    }

    /// <summary>
    /// Moves chunksIndex forward to the first chunk of the given type and stops on it, not past it.
    /// With no value, a match returns true; with a value, it returns true only if the chunk's
    /// string "value" equals it. A type match with a different value still stops the search and
    /// returns false. For example, in [text, choice a, choice b], looking for choice b leaves the
    /// index at 1 and returns false. With no match at all, the index ends at the list count.
    /// </summary>
    public bool skipToType(string chunkType, string value = null)
    {
        while (chunksIndex < chunksWaitingForLayout.Count)
        {
            Dictionary<string, object> chunk = chunksWaitingForLayout[chunksIndex] as Dictionary<string, object>;
            string type = chunk["type"] as string;

            if (chunkType == type)
            {
                bool found = (value == null);
                if (value != null)
                {
                    if (chunk.ContainsKey("value"))
                    {
                        if ((chunk["value"] as string) == value)
                        {
                            found = true;
                        }
                    }
                }
                return found;
            }
            chunksIndex++;
        }
        return false;
    }

    /// <summary>
    /// Same scan as skipToType, without moving chunksIndex or checking values.
    /// </summary>
    public bool containType(string chunkType)
    {
        for (int index = chunksIndex; index < chunksWaitingForLayout.Count; index++)
        {
            Dictionary<string, object> chunk = chunksWaitingForLayout[index] as Dictionary<string, object>;
            string type = chunk["type"] as string;

            if (chunkType == type)
            {
                return true;
            }
        }
        return false;
    }

    public bool hasChunksLeft()
    {
        return (chunksIndex < chunksWaitingForLayout.Count);
    }

    /// <summary>
    /// Clamps into 0..Count; Count is allowed and means nothing is left to lay out.
    /// </summary>
    public void setChunkIndex(int index)
    {
        chunksIndex = Mathf.Clamp(index, 0, chunksWaitingForLayout.Count);
    }

    public int totalChunks()
    {
        return chunksWaitingForLayout.Count;
    }

    /// <summary>
    /// Handlers by chunk type, shared by all instances and filled on the first layoutNextChunk
    /// call. Each handler receives the chunk and the layout running it. Types with no entry are
    /// still passed to MercuryMouseActions and applyTag.
    /// </summary>
    public static Dictionary<string, Action<Dictionary<string, object>, BBMasterLayout> > actionTable =
        new Dictionary<string, Action<Dictionary<string, object>, BBMasterLayout>> ();

    /// <summary>
    /// Lays out the chunk at chunksIndex and then calls itself for the next. One call therefore
    /// runs the section until a wait mode is set, the list runs out, or a branch leaves to load or
    /// include a section. Each chunk gets a tagID and may take a special route (filters, jumps,
    /// URLs, includes, lock levels); otherwise it goes through MercuryMouseActions, actionTable and
    /// the character's applyTag, in that order.
    /// </summary>
    public void layoutNextChunk()
    {
        // Unity pooling should have been a good thing,
        // but there are many cases where it doesn't work well.
        // I think because the IdleWorkQueue can load textures in the background,
        // but they are only available as bonus.
        // If not that, the things loaded on idle don't match the things
        // that are likely to be needed when the next scroll happens.
        // So the pool constantly has to respawn things.
        // When the game is foregrounded, I invoke startDisplayChunksWaitingForAction
        // most likely that is creating chunks while the pool is bootstrapping.
        // I have always assumed that the drop in frame rate is from that.
        // However, once the 'contact with reality' is broken, the display
        // just stops responding. And it is 50/50 that IdleWorkQueue in unity
        // freezes up.

        IdleWorkQueue.halt();

        // Every wait mode other than NONE stops layout here: the idle queue is resumed, and
        // BBLayoutDidCompleteCurrentBlock tells listeners the current block is done. The same exit
        // is used when no chunks remain.
        if ((waitMode != BBWaitMode.NONE))
        {
            finishTags();
            IdleWorkQueue.resume();
            BBNotificationServer.instance.postNotification("BBLayoutDidCompleteCurrentBlock");
            return;
        }

        if (chunksIndex >= chunksWaitingForLayout.Count)
        {
            finishTags();
            IdleWorkQueue.resume();
            BBNotificationServer.instance.postNotification("BBLayoutDidCompleteCurrentBlock");
            return;
        }

        // Each positive frameDelay defers this call by one frame and uses up one count. For
        // example, 2 lays out the next chunk two frames later.
        if (frameDelay > 0)
        {
            frameDelay--;

            BBAnimationHelper.playOnNextFrame(this, layoutNextChunk);
            return;
        }

        if (chunksIndex >= chunksWaitingForLayout.Count)
        {
            return;
        }

        Dictionary<string, object> chunk = chunksWaitingForLayout[chunksIndex] as Dictionary<string, object>;

        // create a tagID which capture the exact location within the section.
        // this is then later used by the analytics, or if the server is involved
        // to recreate this exact location again - e.g. after a cloud load.
        string tagID = "id" + currentSectionID.ToString() + ".";
        // For example, section 12 at index 3 gives "id12.3". The key is written into the chunk
        // dictionary itself, which is the same object held in the section's chunk list.
        chunk["tagID"] = tagID + chunksIndex.ToString(); 

        // Advancing before dispatch lets handlers treat chunksIndex as the next position. Injected
        // chunks therefore follow this one, and RestoreSnapshot can find a TIME chunk at
        // chunksIndex - 1.
        chunksIndex++;

        string type = chunk["type"] as string;

        // A filter chunk whose check returns true hides the block after it, up to the next filter;
        // a false check lays that block out normally. The filter chunk itself still falls through
        // to the dispatch below.
        if (type == "filter" || type == "f")
        {
            if (BBFilter.checkFilter(chunk))
            {
				// skip filter
				filterChunks();

			    if (chunksIndex >= chunksWaitingForLayout.Count)
                {
                    finishTags();
                    IdleWorkQueue.resume();
                    BBNotificationServer.instance.postNotification("BBLayoutDidCompleteCurrentBlock");
				    return;
                }
            }
        }

        // Marks the section being left with a "been_<id>" item, then loads the target section and
        // returns, so this chunk never reaches the dispatch or applyTag below.
        if (type == "jumpto")
        {
            int sectionID = BBSystemHelper.intFromHashObject(chunk["value"]);
            BBGameController.instance.character.pickupItem("been_" + BBGameController.instance.character.currentSectionID, 1);
            loadSection(sectionID);
            return;
        }

        // The URL is opened on the next frame. With a "sectionNext" ID, that section is loaded.
        // Without one the method returns anyway, so the current section's remaining chunks are not
        // laid out from here.
        if (type == "openURL")
        {
            string url = chunk["value"] as string;

            Debug.Log("open URL:" + url);

            BBAnimationHelper.playOnNextFrame(this, delegate ()
            {
                Application.OpenURL(url);
            });

            if (chunk.ContainsKey("sectionNext") && chunk["sectionNext"] != null)
            {
                int sectionID = BBSystemHelper.intFromHashObject(chunk["sectionNext"]);
                BBGameController.instance.character.pickupItem("been_" + BBGameController.instance.character.currentSectionID, 1);
                loadSection(sectionID);
            }
            return;
        }
        
        // includeSection continues layout itself, including when the section ID is not found, so
        // this path returns.
        if (type == "includeSection")
        {
            int sectionID = BBSystemHelper.intFromHashObject(chunk["value"]);
            includeSection(sectionID);
            return;
        }

        if (type == "includeNamedSection" || type == "ins")
        {
            string sectionName = chunk["value"] as string;
            includeNamedSection(sectionName, chunk);
            return;
        }

        // Skipped in history mode. The value must be an integer string, since int.Parse throws
        // otherwise. The required level is stored as the "required lock level player" config,
        // which doTap later reads, and is compared with "lock level".
        if (type == "requireLockLevel" && BBGameController.instance.character.historyMode == false)
        {
            int desiredLockLevel = int.Parse(chunk["value"] as string);

            Dictionary<string, object> pickupTag = new Dictionary<string, object>();
                pickupTag["configKey"] = "required lock level player";
                pickupTag["configValue"] = desiredLockLevel.ToString();
                pickupTag["type"] = "pickupConfig";
            BBGameController.instance.character.applyTag(pickupTag, true);

            int lockLevel = BBConfigManager.instance.intForKey("lock level");
            Debug.LogWarning("REQUIRE: " + desiredLockLevel + " -- LOCK: " + lockLevel);

            // An unmet lock level blocks layout with INTERRUPT and shows a message, a paragraph
            // break and a link that reloads the book; "text" and "link" keys on the chunk replace
            // the default wording. The chunk still runs through the dispatch below, and the
            // closing layoutNextChunk call returns at once because of the wait.
            if (desiredLockLevel > lockLevel)
            {
                waitMode = BBWaitMode.INTERRUPT;

                Dictionary<string, object> leadInText = new Dictionary<string, object>();
                leadInText["type"] = "text";
                leadInText["value"] = "That's it for now. Updates to this story are coming soon.";

                if(chunk.ContainsKey("text"))
                {
                    leadInText["value"] = chunk["text"] as string;
                }


                Dictionary<string, object> hubChunk = new Dictionary<string, object>();
                Dictionary<string,object> urlValues = new Dictionary<string, object>();
                    urlValues["link"] = "Try checking for new updates (internet connection required).";
                    if(chunk.ContainsKey("link"))
                    {
                        urlValues["link"] = chunk["link"] as string;
                    }
                    UnityEngine.Events.UnityAction callback = reloadBook;

                    urlValues["callback"] = callback;
                    hubChunk["type"] = "text";
                    hubChunk["value"] = urlValues;
                MercuryMouseActions.doChunk("text", leadInText);
                MercuryMouseActions.doChunk("parabreak", new Dictionary<string, object> { { "type", "parabreak" } });
                MercuryMouseActions.doChunk("turnto", hubChunk);


                // The cloud copy of the lock level is only ever raised here, and
                // ReachedLastLockLevel is posted only when it is raised.
                int cloudLockLevel = CloudSave.LoadLockLevel(BBBookController.instance.bookName);

                if (cloudLockLevel < desiredLockLevel)
                {
                    CloudSave.SaveLockLevel(BBBookController.instance.bookName, desiredLockLevel);
                    BBNotificationServer.instance.postNotification("ReachedLastLockLevel");
                }
                


                // In development mode, an extra link clears the screen and resumes layout past
                // this lock on the next frame.
                if (BBConfigManager.instance.boolForKey("developmentmode"))
                {
                    Dictionary<string, object> lockCodeSection = new Dictionary<string, object>();
                    Dictionary<string, object> unlockValues = new Dictionary<string, object>();

                    unlockValues["link"] = "(Dev Mode) Unlock this part";

                    UnityEngine.Events.UnityAction unlockCallback = delegate ()
                    {
                        MercuryMouseActions.doChunk("moveOutEverything", null);

                        BBAnimationHelper.playOnNextFrame(this, delegate ()
                        {
                            unblockWait();
                            startDisplayChunksWaitingForAction();
                        });
                    };

                    unlockValues["callback"] = unlockCallback;
                    lockCodeSection["type"] = "text";
                    lockCodeSection["value"] = unlockValues;
                    MercuryMouseActions.doChunk("turnto", lockCodeSection);
                }
            }
        }

        // Every chunk reaching this point goes through all three stages in order; the doChunk
        // result does not cause the other two to be skipped.
        addChunkOnScreen(type, chunk);

        if (MercuryMouseActions.doChunk(type, chunk))
        {
            // single event was executed, but we can still continue to other action below
        }

        // Filled on the first chunk laid out while the table is still empty.
        if (actionTable.Count == 0)
        {
            fillActionTable();
        }

        if (actionTable.ContainsKey(type))
        {
            actionTable[type](chunk, this);
        }

        BBGameController.instance.character.applyTag(chunk, true);

        // This is now making a presentation program run a stack ( recursive call ).
        // We could turn this a loop using coroutines, but there is
        // a filter layer underneath that _could_ change the layout state,
        // and filter barely depends on the stack.

        // Therefore we will rely on encapsalted actions to be called, and
        // all other events to use this routine.
        // There might be a problem with an exception thrown to the delegate
        // of a UnityEngine event.
        layoutNextChunk();
    }


    /// <summary>
    /// Static shortcuts to the singleton's input responder for radio-button objects.
    /// </summary>
    public static void registerButton(GameObject item)
    {
        BBMasterLayout.instance.inputResponder.registerRadioButton(item);
    }

    public static void deregisterButton(GameObject item)
    {
        BBMasterLayout.instance.inputResponder.deregisterRadioButton(item);
    }

    /// <summary>
    /// Subscribes or unsubscribes both tap sources, whose handlers both end in doTap. Used for TAP
    /// waits and for tapInterruptTo.
    /// </summary>
    public void listenForInterrupts(bool doListen)
    {
        if (doListen)
        {
            BBNotificationServer.instance.addObserver(gameObject, "BBScrollControllerDidRegisterTap");
            BBNotificationServer.instance.addObserver(gameObject, "BBGamepadControllerDidRegisterButtonRelease");
        }
        else
        {
            BBNotificationServer.instance.removeObserver(gameObject, "BBScrollControllerDidRegisterTap");
            BBNotificationServer.instance.removeObserver(gameObject, "BBGamepadControllerDidRegisterButtonRelease");
        }
    }

    /// <summary>
    /// Includes another section inline: its chunks are staged, spliced in at chunksIndex, and
    /// layout continues into them. currentSectionID is not changed, so their tagIDs carry the
    /// including section's ID. An unknown ID just continues with the next chunk.
    /// </summary>
    public void includeSection(int sectionID)
    {
        BBSection section = BBBookController.instance.book.sectionWithID(sectionID);

        if(section == null)
        {
            layoutNextChunk();
            return;
        }
        startInjectionList();
        for (int index = 0; index < section.contentChunks.Count; index++)
        {
            Dictionary<string, object> chunk = section.contentChunks[index] as Dictionary<string, object>;
            addInjectionTag(chunk);
        }
        injectTags();
    }

    public void loadSectionWithName(string sectionName)
    {
        string key = "named section " + sectionName;
        int sectionID = BBConfigManager.instance.intForKey(key);
        loadSection(sectionID);
    }

    /// <summary>
    /// Switches the book to another section and schedules its display. Input and interrupt
    /// listening are dropped first. The pending chunk list is cleared, so a layoutNextChunk call
    /// before the redraw finds nothing to lay out. startDisplayCurrentSection then runs after the
    /// configured redraw delay or, without one, on the next frame. The wait mode is left as it is
    /// until that display starts.
    /// </summary>
    public void loadSection(int sectionID)
    {
        inputResponder.deregisterAll();

        BBNotificationServer.instance.postNotification("BBSectionWillChange");

        goBackToTop = 0;
        if (canInterrupt)
        {
            listenForInterrupts(false);
            canInterrupt = false;
        }

        startInjectionList();
        BBBookController.instance.changeSection(sectionID);
        chunksWaitingForLayout.Clear();

        float loadnextsectionRedrawDelay = BBConfigManager.instance.floatForKey("loadnextsection redraw delay");
        if (loadnextsectionRedrawDelay > 0.0f)
        {
            // Invoke finds the method by its name string, so renaming startDisplayCurrentSection
            // breaks this path.
            Invoke("startDisplayCurrentSection", loadnextsectionRedrawDelay);
        }
        else
        {
            BBAnimationHelper.playOnNextFrame(this, startDisplayCurrentSection);
        }
    }


    /// <summary>
    /// Gamepad button releases count as taps only when GamepadController allows input, and each one
    /// bumps its input countdown.
    /// </summary>
    public void BBGamepadControllerDidRegisterButtonRelease()
    {
        if (!GamepadController.canProcessInput())
        {
            return;
        }

        GamepadController.bumpInputCountdown();
        BBScrollControllerDidRegisterTap();
    }


    public void BBScrollControllerDidRegisterTap()
    {
        doTap();
    }

    /// <summary>
    /// Handles the NotifyTap notification. It is ignored while the tap lock is held. Otherwise it
    /// takes the lock without a timed release, so later NotifyTap calls are ignored until UnlockTap
    /// arrives.
    /// </summary>
    public void NotifyTap()
    {
        if (tapIfNotBusy(false))
        {
            return;
        }
        doTap();
    }

    public void LockTap()
    {
        _tapped = true;
    }

    public void UnlockTap()
    {
        _tapped = false;
    }

    /// <summary>
    /// Returns true when a tap is already in progress, telling the caller to ignore this one.
    /// Otherwise it takes the lock, by default releases it 0.3 seconds later through autoUntap, and
    /// returns false.
    /// </summary>
    public bool tapIfNotBusy(bool autountap = true)
    {
        if (_tapped == true)
        {
            return true;
        }
        LockTap();

        if (autountap)
        {
            autoUntap();
        }

        return false;
    }

    public void autoUntap(float delay = 0.3f)
    {
        BBAnimationHelper.playAfterDelay(this, delay, UnlockTap);
    }

    /// <summary>
    /// Handles one tap: it always posts BBInputDidHappen and counts the tap. A TAP wait is ended:
    /// the hint is hidden, tap listening stops, layout resumes on the next frame, and a positive
    /// required lock level also posts AskPushNotifications. A pending interrupt loads
    /// interruptToSection on the next frame. Both can happen on the same tap; with neither pending,
    /// the tap only posts the notification.
    /// </summary>
    public void doTap()
    {
        BBNotificationServer.instance.postNotification("BBInputDidHappen");

        goBackToTop++;

        if (waitMode == BBWaitMode.TAP)
        {
            BBNotificationServer.instance.postNotification("HideClickHint");

            bool requireSubscription = BBConfigManager.instance.boolForKey("require subscription");

            int lockLevel = BBConfigManager.instance.intForKey("required lock level player");
            if (lockLevel > 0)
            {
                BBNotificationServer.instance.postNotification("AskPushNotifications");
            }

            listenForInterrupts(false);

            BBAnimationHelper.playOnNextFrame(this, delegate ()
            {
                unblockWait();
                startDisplayChunksWaitingForAction();
            });
        }

        if (canInterrupt)
        {
            canInterrupt = false;
            listenForInterrupts(false);
            BBAnimationHelper.playOnNextFrame(this, delegate ()
            {
                Debug.LogWarning("INTERRUPT TO SECTION: " + interruptToSection);
                BBMasterLayout.instance.loadSection(interruptToSection);
            });
        }
    }

    /// <summary>
    /// Acts only in ACTION mode. It unsubscribes itself, so each waitForAction needs its own
    /// subscription, and it defers resumption to the next frame, outside this notification call.
    /// </summary>
    public void BBActionDidComplete()
    {
        if (waitMode == BBWaitMode.ACTION)
        {
            BBNotificationServer.instance.removeObserver(gameObject, "BBActionDidComplete");
            BBAnimationHelper.playOnNextFrame(this, delegate ()
            {
                unblockWait();
                startDisplayChunksWaitingForAction();
            });
        }
    }

    /// <summary>
    /// Case-insensitive choice among four crossfades; any other name does nothing.
    /// </summary>
    public void handleMusic(string musicType)
    {
        if (musicType.ToLower() == "intro")
        {
            BBSoundFX.instance.crossfadeToIntro();
        }

        if (musicType.ToLower() == "results")
        {
            BBSoundFX.instance.crossfadeToResults();
        }

        if (musicType.ToLower() == "background")
        {
            BBSoundFX.instance.crossfadeToBackground();
        }

        if (musicType.ToLower() == "combat")
        {
            BBSoundFX.instance.crossfadeToCombat();
        }
    }

    /// <summary>
    /// Splits the block on the newline character and applies each line. A trailing carriage return
    /// ends up in the value and is removed by the Trim there.
    /// </summary>
    public void handleConfigBlock(string blockText)
    {
        string[] lines = blockText.Split("\n"[0]);

        for (int index = 0; index < lines.Length; index++)
        {
            handleConfigLine(lines[index]);
        }
    }

    /// <summary>
    /// Parses a line of the form "[key] value": splitting on ']' must give exactly two parts, the
    /// key drops its first character, and the value is trimmed. For example, "[font size] 12" sets
    /// "font size" to "12". Empty lines and lines with no ']' or several are ignored. The key is
    /// not trimmed, and a line starting with ']' throws in Substring.
    /// </summary>
    public void handleConfigLine(string text)
    {
        string[] parts = text.Split("]"[0]);

        if (parts.Length != 2)
        {
            return;
        }

        string keyName = parts[0].Substring(1);

        string configValue = parts[1].Trim();

        BBConfigManager.instance.addTempConfigValueForKey(configValue, keyName, true);
    }

    /// <summary>
    /// Rolls the "dice" string with BBRandomRoller and stores the result as the character's item
    /// named by "gameID". Both keys must exist, since the indexer throws otherwise; the null check
    /// only covers values that are null or not strings.
    /// </summary>
    public void handleRandomValue(Dictionary<string, object> chunk)
    {
        string gameID = chunk["gameID"] as string;

        string dice = chunk["dice"] as string;

        if (dice == null || gameID == null)
        {
            return;
        }

        int value = BBRandomRoller.rollWithDice(dice);

        BBGameController.instance.character.setItem(gameID, value);
    }

    /// <summary>
    /// Returns to the checkpoint named by "jumpback checkpoint name", or "jumpback" when that is
    /// unset. rememberSectionForJumpback uses the same default, so the two pair up.
    /// </summary>
    public void goToJumpback()
    {
        string name = BBConfigManager.instance.stringForKey("jumpback checkpoint name");
        if (name == null || name == string.Empty)
        {
            name = "jumpback";
        }
        goToCheckpoint(name);
    }

    /// <summary>
    /// Stores the checkpoint name as the "checkpoint to load" config and opens the confirmation
    /// section registered as "named section checkpointareyousure"; the checkpoint itself is not
    /// loaded here.
    /// </summary>
    public void goToCheckpointAreYouSure(string checkpointName)
    {
        string key = "named section checkpointareyousure";

        Dictionary<string, object> checkpointTag = new Dictionary<string, object>();
        checkpointTag["configKey"] = "checkpoint to load";
        checkpointTag["configValue"] = checkpointName;
        checkpointTag["type"] = "pickupConfig";
        BBGameController.instance.character.applyTag(checkpointTag, true);

        int sectionID = BBConfigManager.instance.intForKey(key);

        instance.loadSection(sectionID);
    }

    /// <summary>
    /// Opens the same confirmation section used for checkpoints, with the shortcut ID and display
    /// name stored as configs instead.
    /// </summary>
    public void goToShortcutAreYouSure(string shortcutID, string shortcutName)
    {
        string key = "named section checkpointareyousure";

        Dictionary<string, object> shortcutIDTag = new Dictionary<string, object>();
        shortcutIDTag["configKey"] = "shortcut to load";
        shortcutIDTag["configValue"] = shortcutID;
        shortcutIDTag["type"] = "pickupConfig";

        Dictionary<string, object> shortcutNameTag = new Dictionary<string, object>();
        shortcutNameTag["configKey"] = "shortcut name";
        shortcutNameTag["configValue"] = shortcutName;
        shortcutNameTag["type"] = "pickupConfig";

        BBGameController.instance.character.applyTag(shortcutIDTag, true);
        BBGameController.instance.character.applyTag(shortcutNameTag, true);

        int sectionID = BBConfigManager.instance.intForKey(key);

        instance.loadSection(sectionID);
    }

    /// <summary>
    /// Applies a "checkpoint" tag under the jumpback name to the character; unlike the checkpoint
    /// action, no event is logged.
    /// </summary>
    public void rememberSectionForJumpback()
    {
        Debug.Log("remember section for jumpback");
        string name = BBConfigManager.instance.stringForKey("jumpback checkpoint name");
        if (name == null || name == string.Empty)
        {
            name = "jumpback";
        }
        BBGameController.instance.character.applyTag("checkpoint", name);
    }

    /// <summary>
    /// Stops rain and loads whatever section the character now points at. The reload methods below
    /// move the character first and then call this.
    /// </summary>
    public void goToCharacterCurrentSection()
    {
        BBGameController.instance.setRaining(false);

        instance.loadSection(BBGameController.instance.character.currentSectionID);
    }

    public void goToCheckpoint(string checkpointName)
    {
        BBGameController.instance.character.reloadCharacterAtCheckpoint(checkpointName);
        goToCharacterCurrentSection();
    }

    /// <summary>
    /// Resets the character, loads the section registered as "named section &lt;shortcut&gt;", and
    /// resets again. loadSection only schedules the display, so both resets happen before the
    /// section is shown. BBSaveAllData is then posted.
    /// </summary>
    public void goToShortcut(string shortcutName)
    {
        BBGameController.instance.resetCharacter();

        string key = "named section " + shortcutName;
        int sectionID = BBConfigManager.instance.intForKey(key);
        Debug.Log("Shortcut Section: " + sectionID + " / " + shortcutName);

        instance.loadSection(sectionID);
        BBGameController.instance.resetCharacter();

        BBNotificationServer.instance.postNotification("BBSaveAllData");
    }

    public void goToDeathpoint()
    {
        BBGameController.instance.character.reloadCharacterAtDeathpoint();
        goToCharacterCurrentSection();
    }

    /// <summary>
    /// Development mode uses a plain goBack. Otherwise history mode is entered if needed, the
    /// character steps back, and its section is loaded. While history mode is on, waitForTap chunks
    /// do not block and requireLockLevel is skipped.
    /// </summary>
    public void historyBack()
    {
        if (BBConfigManager.instance.boolForKey("developmentmode"))
        {
            this.goBack();
            return;
        }

        if (BBGameController.instance.character.historyMode == false)
        {
            BBGameController.instance.character.startHistoryMode();
        }
        BBGameController.instance.character.historyBack();
        this.goBackToTop = 0;

        goToCharacterCurrentSection();
    }

    /// <summary>
    /// Outside history mode, or in development mode, this rolls through the rest of the current
    /// section instead of stepping forward.
    /// </summary>
    public void historyForward()
    {
        if (BBGameController.instance.character.historyMode == false || BBConfigManager.instance.boolForKey("developmentmode"))
        {
            goToSectionEnd();
            return;
        }

        BBGameController.instance.character.historyForward();
        this.goBackToTop = 0;

        goToCharacterCurrentSection();
    }

    /// <summary>
    /// A "back button override" config replaces the normal behavior with a jump to that section ID.
    /// Without it, the character returns to its last section. goBackToPreviousSection below has the
    /// same body.
    /// </summary>
    public void goBack()
    {
        if (BBConfigManager.instance.objectForKey("back button override") != null)
        {
            int sectionID = BBConfigManager.instance.intForKey("back button override");
            instance.loadSection(sectionID);
        }
        else
        {
            BBGameController.instance.character.reloadCharacterAtLastSection();
            goBackToTop = 0;
            goToCharacterCurrentSection();
        }
    }

    /// <summary>
    /// Same override; otherwise the character is reset to the top of the current section.
    /// </summary>
    public void goBackToSectionStart()
    {
        if (BBConfigManager.instance.objectForKey("back button override") != null)
        {
            int sectionID = BBConfigManager.instance.intForKey("back button override");
            instance.loadSection(sectionID);
        }
        else
        {
            BBGameController.instance.character.reloadCharacterAtTopOfSection();
            goBackToTop = 0;
            goToCharacterCurrentSection();
        }
    }

    public void goBackToPreviousSection()
    {
        if (BBConfigManager.instance.objectForKey("back button override") != null)
        {
            int sectionID = BBConfigManager.instance.intForKey("back button override");
            instance.loadSection(sectionID);
        }
        else
        {
            BBGameController.instance.character.reloadCharacterAtLastSection();
            goBackToTop = 0;
            goToCharacterCurrentSection();
        }
    }

    /// <summary>
    /// Sets roll-through so waitForTap chunks stop blocking, then taps once to end any current TAP
    /// wait.
    /// </summary>
    public void goToSectionEnd()
    {
        isRollingThrough = true;
        doTap();
    }

    public List<string> checkpoints()
    {
        return BBGameController.instance.character.checkpointNames();
    }

    /// <summary>
    /// Lists [gameID, name] pairs for hidden game objects whose gameID contains "shortcut_"
    /// anywhere. Inside the loop, the local named gameObject hides the component's own property. An
    /// entry whose gameID is not a string throws at Contains.
    /// </summary>
    public List<string[]> shortcuts()
    {
        List<object> hiddenGameObjects = BBBookController.instance.book.gameObjectsOfType("hidden");

        List<string[]> retVal = new List<string[]>();

        for (int index = 0; index < hiddenGameObjects.Count; index++)
        {
            Dictionary<string, object> gameObject = hiddenGameObjects[index] as Dictionary<string, object>;
            string gameID = gameObject["gameID"] as string;
            string name = gameObject["name"] as string;

            if (!gameID.Contains("shortcut_"))
            {
                continue;
            }

            retVal.Add(new string[]{gameID, name});
        }

        return retVal;
    }


    /// <summary>
    /// Registers the built-in chunk handlers. Entries are set by indexer, so calling this again
    /// overwrites rather than fails. "#" and "wft" share the delegates of "comment" and
    /// "waitForTap". The comment, noAutoScroll and autoScroll entries do nothing here.
    /// </summary>
    public static void fillActionTable()
    {
        actionTable["comment"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout) {};
        actionTable["#"] = actionTable["comment"];
        actionTable["noAutoScroll"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout) {};
        actionTable["autoScroll"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout) {};
        // Only the exact value "on" enables automatic cloud sync; any other value disables it. The
        // setting is saved to disk.
        actionTable["changeCloudSync"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            string value = chunk["value"] as string;
            BBGameController.instance.autoCloudSync = (value == "on"?true:false);
            CloudSave.SaveBoolToDisk("AutoCloudSync", BBGameController.instance.autoCloudSync);
        };
        // Values other than "cloud" and "local" are ignored.
        actionTable["loadSave"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            string value = chunk["value"] as string;
            if (value == "cloud")
            {
                BBGameController.instance.useCloudSave();
            }
            else if (value == "local")
            {
                BBGameController.instance.useLocalSave();
            }
        };

        actionTable["changeFont"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            BBFontController.instance.changeFont(chunk["value"] as string);
            if (chunk.ContainsKey("sizeFactor"))
            {
                BBFontController.instance.changeFontSize(chunk["sizeFactor"] as string);
            }
        };
        actionTable["changeFontSize"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            BBFontController.instance.changeFontSize(chunk["value"] as string);
        };

        // Only "full" selects full screen; any other value selects windowed mode.
        actionTable["changeScreenMode"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            if ((chunk["value"] as string) == "full")
            {
                ResolutionController.setFullScreen(true);
            }
            else
            {
                ResolutionController.setFullScreen(false);
            }
        };
        actionTable["changeSound"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            Debug.Log("changeSound " + chunk["value"]);
            BBSoundFX.changeSound(chunk["value"] as string);
        };
        actionTable["changeMusic"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            Debug.Log("changeMusic " + chunk["value"]);
            BBSoundFX.changeMusic(chunk["value"] as string);
        };

        // The backdrop name and color persist in PlayerPrefs, and BBBackdropDidChange tells
        // listeners to redraw.
        actionTable["backdrop"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            PlayerPrefs.SetString("BBBackdropTextureName", (chunk["value"] as string));
            BBNotificationServer.instance.postNotification("BBBackdropDidChange");
        };
        actionTable["backdropColor"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            PlayerPrefs.SetString("BBBackdropColor", (chunk["value"] as string));
            BBNotificationServer.instance.postNotification("BBBackdropDidChange");
        };
        // Besides the character, clears the stored checkpoints and the BBActionGoBack._clicked
        // flag.
        actionTable["resetCharacter"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            BBGameController.instance.resetCharacter();
            PlayerPrefs.SetString("BBCheckpoints", string.Empty);
            BBActionGoBack._clicked = false;
        };
        actionTable["showTitleScreen"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            HubControl.instance.showTitle();
        };
        // Sets the reload flag that startGame consumes, so after reloadBook startup takes its
        // reload branch instead of the normal checks.
        actionTable["deleteBackupAndRestart"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            BBGameController.instance.deleteCloudSave();
            PlayerPrefs.SetString("GameWasReloaded", "YES");
            Debug.LogWarning("DELETE BACKUP AND RESTART");
            instance.reloadBook();
        };
        // Subscribing and setting ACTION here means the closing layoutNextChunk call stops at the
        // wait, and the next BBActionDidComplete resumes layout.
        actionTable["waitForAction"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            BBNotificationServer.instance.addObserver(layout.gameObject, "BBActionDidComplete");
            layout.waitMode = BBWaitMode.ACTION;
        };
        // Blocks for a tap only when not rolling through and not in history mode; otherwise layout
        // continues. When it blocks, it also schedules the click hint.
        actionTable["waitForTap"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            if (layout.isRollingThrough == false)
            {
                if (BBGameController.instance.character.historyMode == false)
                {
                    layout.listenForInterrupts(true);
                    layout.waitMode = BBWaitMode.TAP;
                    BBNotificationServer.instance.postNotification("ScheduleClickHint");
                }
            }
        };
        actionTable["wft"] = actionTable["waitForTap"];

        actionTable["music"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            layout.handleMusic(chunk["value"] as string);
        };
        // An optional "delay" is passed through as a float.
        actionTable["musicOverplay"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            if (chunk.ContainsKey("delay"))
            {
                BBSoundFX.instance.musicOverplay(chunk["value"] as string, BBSystemHelper.floatFromHashObject(chunk["delay"]));
            }
            else
            {
                BBSoundFX.instance.musicOverplay(chunk["value"] as string);
            }
        };

        actionTable["musicOverplayLoop"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            if (chunk.ContainsKey("delay"))
            {
                BBSoundFX.instance.musicOverplayLoop(chunk["value"] as string, BBSystemHelper.floatFromHashObject(chunk["delay"]));
            }
            else
            {
                BBSoundFX.instance.musicOverplayLoop(chunk["value"] as string);
            }
        };
        // With a "value", only that overplay is stopped; without one, the stop call is made with
        // no name.
        actionTable["musicOverplayStop"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            if (chunk.ContainsKey("value"))
            {
                BBSoundFX.instance.stopMusicOverplay(chunk["value"] as string);
            }
            else
            {
                BBSoundFX.instance.stopMusicOverplay();
            }
        };


        // Does not block layout: the rest of the section keeps laying out, and the next tap loads
        // the "value" section. The section being left is marked with a "been_<id>" item now.
        actionTable["tapInterruptTo"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            Debug.Log("tap to interrupt loaded!");

            layout.listenForInterrupts(true);
            layout.canInterrupt = true;
            layout.waitMode = BBWaitMode.NONE;

            layout.interruptToSection = BBSystemHelper.intFromHashObject(chunk["value"]);

            BBGameController.instance.character.pickupItem("been_" + BBGameController.instance.character.currentSectionID, 1);
        };

        // The section ID is captured so that a timer firing after a section change does not clear
        // a wait in the new section. The timer still calls startDisplayChunksWaitingForAction,
        // which lays out only if the mode is NONE.
        actionTable["waitForTime"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            layout.waitMode = BBWaitMode.TIME;
            float timeToWait = BBSystemHelper.floatFromHashObject(chunk["value"]);

            int thisSectionID = layout.currentSectionID;

            BBAnimationHelper.playAfterDelay(layout, timeToWait, delegate()
            {
                if (thisSectionID == layout.currentSectionID)
                {
                    layout.unblockWait();
                }
                layout.startDisplayChunksWaitingForAction();
            });

        };


        // Skipped during autoplay. PlayerPrefs remembers only the last section that showed a card,
        // so a card is suppressed only when shown again in that same section. For example,
        // sections 5, 5 show it once, while 5, 7, 5 show it three times.
        actionTable["getTradingCard"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            if (GamepadController.instance.autoPlayIsActive)
            {
                return;
            }

            int lastSeenSectionID = PlayerPrefs.GetInt("sectionNumberOfLastTradingCard", 0);

            if (lastSeenSectionID != layout.currentSectionID)
            {
                string sectionName = chunk["value"] as string;
                layout.includeNamedSection(sectionName, chunk);

                PlayerPrefs.SetInt("sectionNumberOfLastTradingCard", layout.currentSectionID);
            }
        };

        actionTable["rememberSectionForJumpback"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            layout.rememberSectionForJumpback();
        };
        // Applies the tag here and queues the analytics event through IdleWorkQueue.addAction
        // rather than logging it inline.
        actionTable["checkpoint"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            BBGameController.instance.character.applyTag(chunk, true);
            IdleWorkQueue.addAction(delegate ()
            {
                CloudServices.logEvent("Checkpoint", chunk["value"] as string);
            });
        };
        actionTable["deathpoint"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            BBGameController.instance.character.applyTag(chunk, true);
            IdleWorkQueue.addAction(delegate ()
            {
                CloudServices.logEvent("deathpoint", chunk["value"] as string);
            });
        };
        actionTable["undeath"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            layout.goToDeathpoint();
        };

        actionTable["configBlock"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            layout.handleConfigBlock(chunk["value"] as string);
        };

        // Unlike the up-front config pass in startDisplayCurrentSection, configs met mid-section
        // are added with the last argument true.
        actionTable["config"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            string configValue = chunk["configValue"] as string;
            string configKey = chunk["configKey"] as string;
            BBConfigManager.instance.addTempConfigValueForKey(configValue, configKey, true);
        };
        // Reloads the book through HubControl rather than loading scene 0.
        actionTable["restartScene"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            Debug.LogWarning("RESTART SCENE");
            instance.reloadBook();
        };

        // Quitting is deferred to the next frame, after this layout call returns.
        actionTable["quitApp"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            BBAnimationHelper.playOnNextFrame(layout, delegate ()
            {
                Application.Quit();
            });
        };

        actionTable["jumpback"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            layout.goToJumpback();
        };

        actionTable["loadCheckpoint"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            Debug.Log("LOAD CHECKPOINT: " + chunk["value"]);
            layout.goToCheckpoint(chunk["value"] as string);
        };
        actionTable["loadShortcut"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            Debug.Log("LOAD Shortcut: " + chunk["value"]);
            layout.goToShortcut(chunk["value"] as string);
        };

        actionTable["rain"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            string value = chunk["value"] as string;
            if (value.ToLower() == "yes")
            {
                BBGameController.instance.setRaining(true);
            }
            else
            {
                BBGameController.instance.setRaining(false);
            }
        };

        // Posts the chunk's "value" as a notification name, optionally after "delay" seconds.
        actionTable["notification"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            if (chunk.ContainsKey("delay"))
            {
                BBAnimationHelper.playAfterDelay(layout, BBSystemHelper.floatFromHashObject(chunk["delay"]), delegate()
                {
                    BBNotificationServer.instance.postNotification(chunk["value"] as string);
                });
            }
            else
            {
                BBNotificationServer.instance.postNotification(chunk["value"] as string);
            }
        };

        actionTable["randomValue"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            layout.handleRandomValue(chunk);
        };

        // Copies the enemy's stats from the book's game object with that ID into the game
        // controller. Health and max health both start from "lifeValue".
        actionTable["combatEnemy"] = delegate (Dictionary<string, object> chunk, BBMasterLayout layout)
        {
            string enemyID = chunk["value"] as string;

            Dictionary<string, object> gameObject = BBBookController.instance.book.gameObjectWithID(enemyID);

            BBGameController.instance.currentEnemyID = enemyID;
            BBGameController.instance.currentEnemyName = gameObject["name"] as string;
            BBGameController.instance.currentEnemyHealth = BBSystemHelper.intFromHashObject(gameObject["lifeValue"]);
            BBGameController.instance.currentEnemyMaxHealth = BBSystemHelper.intFromHashObject(gameObject["lifeValue"]);
            BBGameController.instance.currentEnemyAttack = BBSystemHelper.intFromHashObject(gameObject["attackValue"]);
            BBGameController.instance.currentEnemyDefend = BBSystemHelper.intFromHashObject(gameObject["defendValue"]);
        };
    }

    /// <summary>
    /// Time.timeSinceLevelLoad at the last snapshot or restore; PrepareSnapshot adds the time since
    /// then to "totalTime".
    /// </summary>
    float lastTime = 0;

}
