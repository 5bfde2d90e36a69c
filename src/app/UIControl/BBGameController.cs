/*
 * Keeps the player's character and saves it, either as a list of tags (history) or as a whole
 * snapshot. Saves are triggered by notifications for section changes, pause, quit and explicit
 * save requests. All of them go through one key, autosaveFullName, which bootstrap must build
 * before anything is saved or loaded. A freeze flag, history mode and section IDs of 1 or less
 * stop automatic saves. The fields lastSectionSaved and lastChunkIndexSaved stop the same place
 * from being saved twice. Cloud and local copies are reconciled by comparing how many entries each
 * one holds.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BBGameController : MonoBehaviour {
  static BBGameController sharedInstance = null;

  /// <summary>
  /// The instance is found on first access and cached; it stays null if no BBGameController is in
  /// the scene.
  /// </summary>
  static public BBGameController instance {
    get {
      if(sharedInstance == null) {
        sharedInstance = FindObjectOfType(typeof(BBGameController)) as BBGameController;
        if(sharedInstance == null) {
          Debug.Log("Could not locate a BBGameController object. You have to have exactly one BBGameController in the scene.");
        }
      }
      return sharedInstance;
    }
  }

  public BBCharacter character;
  public string autosaveName = "autosave";
  private string autosaveFullName;
  public bool autoCloudSync = true;

  public bool snapshotInsteadOfHistory = false;
  private bool disableAutosave = false;

  /*
   * keep track of where and when the game was saved, so we
   * don't save too often (or annoy people with three autosaves after every section click)
   */
  private int lastSectionSaved = 0;
  /// <summary>
  /// Only snapshot saves compare this chunk index; history saves record it but compare only the
  /// section.
  /// </summary>
  private int lastChunkIndexSaved = 0;


  /**
   * when the game is paused, we do the save syncs before.
   */
  private float timeSinceLastPause = 0f;

  public string currentEnemyID = "";
  public string currentEnemyName = "";

  public int currentEnemyHealth = 0;
  public int currentEnemyMaxHealth = 0;
  public int currentEnemyAttack = 0;
  public int currentEnemyDefend = 0;
  public Dictionary<string, object> currentEnemyRecord;
  public int currentEnemyMissCount = 0;
  public int currentPlayerMissCount = 0;
  public List<string> allSavedGames = new List<string>();

  public string lastSavedName = string.Empty;

  public void setRaining(bool active) {
    if (rain == null) return;
    if (active) {
      rain.Play(true);
    } else {
      rain.Stop(true);
    }
  }


  public ParticleSystem rain;

  public bool syncOnPause = true;
  public bool syncOnSectionChange = true;
  public bool syncOnQuit = true;

  // Use this for initialization
	void Start ()
  {
  // observe the events that trigger a local (and possibly cloud) save
    BBNotificationServer.instance.addObserver(gameObject, "BBTurntoWasPressed");
    // Each observed name is the same as a public method of this class, such as BBSaveAllData and
    // FreezeMainContent.
    BBNotificationServer.instance.addObserver(gameObject, "BBCurrentSectionWillChangeInBook");
    BBNotificationServer.instance.addObserver(gameObject, "BBCurrentSectionDidChangeInBook");
    BBNotificationServer.instance.addObserver(gameObject, "BBSectionDidChange");
    BBNotificationServer.instance.addObserver(gameObject, "BBSaveAllData");
    BBNotificationServer.instance.addObserver(gameObject, "BBSaveAllDataLocal");
    BBNotificationServer.instance.addObserver(gameObject, "FreezeMainContent");
    BBNotificationServer.instance.addObserver(gameObject, "UnfreezeMainContent");
	}
	
  public void bootstrap() {
    // Example: autosaveName "autosave" and book "myBook" give the key "autosave.myBook". The
    // stored AutoCloudSync flag is read from disk, and the current value is used if none is
    // stored.
    autosaveFullName = autosaveName + "." + BBBookController.instance.bookName;
    autoCloudSync = CloudSave.LoadBoolFromDisk("AutoCloudSync", autoCloudSync);
  }

  string lastSaveName = string.Empty;

  // save the game on pause (out of regular saveChunk protocol)
  public void OnApplicationPause(bool paused) {
    // When paused, this posts a save request; when resumed, it waits for the cloud copy if syncing
    // is on.
    if (disableAutosave || character == null || character.historyMode) return;
    if (paused) {
      if (syncOnPause) {
        BBNotificationServer.instance.postNotification("BBSaveAllData");
      }
      timeSinceLastPause = Time.timeSinceLevelLoad;
    } else {
      if (autosaveFullName == null) { return; }
      if (instance.autoCloudSync && syncOnPause) {
        HubControl.instance.waitForCloudSave(autosaveFullName);
      }
    }
  }

  public void OnApplicationQuit() {
    if (syncOnQuit == false || disableAutosave || character == null || character.historyMode) return;
    BBNotificationServer.instance.postNotification("BBSaveAllData");
  }

  void OnApplicationFocus(bool focused) {
    // this really acts as another onApplicationPause
    if (Application.isEditor) {
      // In the editor, losing focus is treated as a pause, so the pause save path can be tested
      // there.
      OnApplicationPause(!focused);
    }
  }

  public void BBSaveAllData() {
    if (snapshotInsteadOfHistory) {
      saveSnapshot();
    } else {
      saveCharacter();
    }
  }

  // called from the character death screen, prevent the CloudSave from syncing
  public void BBSaveAllDataLocal() {
    if (snapshotInsteadOfHistory) {
      // localOnly true keeps this save off the cloud. The history path keeps its same-section
      // check because overrideSave is false.
      saveSnapshot2(string.Empty, true);
    } else {
      saveCharacter(false, true);
    }
  }

  // reset inventory items with expiration = "turnto"
  public void BBTurntoWasPressed() {
    character.applyTag("purgeTemporaryItems", string.Empty);
  }

  public void BBCurrentSectionWillChangeInBook() {
  }

  /**
   * If you're playing with two seperate books, the character won't be loaded when the section changes. The character object is null
   * until the game engine forces it onto the character. When they move the next section with the use of the jumpback button, the character
   * is valid, and the notification method will long the wrong section
   */

  public void BBCurrentSectionDidChangeInBook() {
    if (character == null) return;
    // The justLoaded flag is cleared by the first section change after a load, and no section tag
    // is applied for that change.
    if (character.justLoaded) {
      character.justLoaded = false;
    } else {
      setCurrentSectionInCharacter();
    }
  }

  // one time per section trigger to sync current stats to the game save
  public void BBSectionDidChange() {
    // Sections 1 and below are never autosaved; the same gate applies in saveCharacter.
    if (syncOnSectionChange == false || disableAutosave || character == null || character.historyMode || character.currentSectionID <= 1) return;
    BBNotificationServer.instance.postNotification("BBSaveAllData");
  }

  // turn off online savegames until something cool happens.
  public void FreezeMainContent() {
    // This flag gates only the automatic triggers (pause, quit, section change); direct save calls
    // ignore it.
    disableAutosave = true;
  }

  public void UnfreezeMainContent() {
    disableAutosave = false;
  }


  public void setCurrentSectionInCharacter() {
    Dictionary<string, object> newTag = new Dictionary<string, object>();
    newTag["type"] = BBConstants.BBITEM_TYPE_SECTION;
    newTag["value"] = BBBookController.instance.currentSectionID.ToString();
    // Example: section 42 gives value "42" and tagID "sectionTag_42".
    newTag["tagID"] = "sectionTag_" + BBBookController.instance.currentSectionID.ToString();
    character.applyTag(newTag);
  }

  public void deleteCloudSave() {
    CloudSave.SaveToCloud(autosaveFullName, null, true);
  }

  public bool hasNewerSave() {
    List<object> cloudSave = CloudSave.LoadFromCloud(autosaveFullName) as List<object>;
    List<object> localSave = CloudSave.LoadFromDisk(autosaveFullName) as List<object>;
    // When only a cloud copy exists, it is copied to disk and not reported as newer.
    if (localSave == null && cloudSave != null) { CloudSave.SaveToDisk(autosaveFullName, cloudSave); return false; }
    if (cloudSave != null && localSave != null) {
      // The copies are compared only by entry count, so equal counts with different contents are
      // reported as the same.
      if (localSave.Count != cloudSave.Count) {
        return true;
      }
    }
    return false;
  }

  public void useCloudSave() {
    List<object> cloudSave = CloudSave.LoadFromCloud(autosaveFullName) as List<object>;
    CloudSave.SaveToDisk(autosaveFullName, cloudSave);
    Dictionary<string, object> newState = new Dictionary<string, object>();
    newState["toggleOFF"] = true;
    // toggleOFF hides the warning chunk before the book reloads from the restored local copy.
    // useLocalSave below hides it the same way but does not reload.
    MercuryMouseActions.doChunk("NewerSaveWarning", newState);
    BBMasterLayout.instance.reloadBook();
  }

  public void useLocalSave() {
    List<object> localSave = CloudSave.LoadFromDisk(autosaveFullName) as List<object>;
    CloudSave.SaveToCloud(autosaveFullName, localSave);
    Dictionary<string, object> newState = new Dictionary<string, object>(); 
    newState["toggleOFF"] = true;
    MercuryMouseActions.doChunk("NewerSaveWarning", newState);
  }

  /// <summary>
  /// Returns true only in snapshot mode. History mode always creates a new character and replays
  /// the saved tags when a local save exists.
  /// </summary>
  public bool loadCharacter() {
    if (snapshotInsteadOfHistory) {
      loadSnapshot();
      return true;
    }
    List<object> localSave = CloudSave.LoadFromDisk(autosaveFullName) as List<object>;
    character = new BBCharacter();
    if (localSave != null) {
      character.loadTags(localSave);
      character.reloadCharacterAtJumpback();
    }
    return false;
  }


  public void loadCharacterAtFile(string fileName) {
  }


  public void saveCharacter(bool overrideSave = false, bool localOnly = false) {
    if (character == null || character.historyMode || character.currentSectionID <= 1 || (!overrideSave && lastSectionSaved == character.currentSectionID)) { return; }
    if (BBConfigManager.instance.boolForKey("in menu")) return;
    List<object> localTags = character.archiveRepresentation();
    List<object> localSave = CloudSave.LoadFromDisk(autosaveFullName) as List<object>;
    // Equal tag counts between memory and disk are treated as nothing new to save.
    if (localTags != null && localSave != null && localTags.Count == localSave.Count) { return; }
    // The write is deferred to the idle queue, and lastSectionSaved is updated only when this
    // action runs.
    System.Action saveAction = () => {
      lastSectionSaved = character.currentSectionID;
      lastChunkIndexSaved = BBMasterLayout.instance.chunksIndex;
      if (autoCloudSync) {
        CloudSave.SaveToCloud(autosaveFullName, localTags, localOnly);
      } else {
        CloudSave.SaveToDisk(autosaveFullName, localTags);
      }
    };
    IdleWorkQueue.addAction(saveAction);
  }

  public void saveSnapshot(string savename = "") {
    saveSnapshot2(savename, false);
  }

  public void saveSnapshot2(string savename = "", bool localOnly = false) {
    // Repeat checks apply only when the name matches the last snapshot name; a new name is saved
    // at once unless a menu is open. The section and chunk index must both match to skip.
    if (savename == lastSaveName) {
      if (character == null || character.historyMode || BBBookController.instance == null || BBBookController.instance.currentSection.sectionID <= 1 || (lastSectionSaved == BBBookController.instance.currentSection.sectionID && (lastChunkIndexSaved == BBMasterLayout.instance.chunksIndex))) { return; }
    }

    if (BBConfigManager.instance.boolForKey("in menu")) return;
    lastSaveName = savename;
    lastSectionSaved = BBBookController.instance.currentSection.sectionID;
    lastChunkIndexSaved = BBMasterLayout.instance.chunksIndex;

    // PrepareSnapshot is posted before the character's state is read, so listeners can store their
    // extra states first.
    BBNotificationServer.instance.postNotification("PrepareSnapshot");
    if (autoCloudSync) {
      // The name is appended with no separator, for example "autosave.myBook" + "slot1" gives
      // "autosave.myBookslot1".
      CloudSave.SaveToCloud(autosaveFullName + savename, character.getSaveWithExtraStates(), localOnly);
    } else {
      CloudSave.SaveToDisk(autosaveFullName + savename, character.getSaveWithExtraStates());
    }
  }

  public void loadSnapshot(string savename = "") {
    Dictionary<string, object> localSave = CloudSave.LoadFromDisk(autosaveFullName + savename) as Dictionary<string, object>;
    // A missing snapshot, one without sectionID, or one with sectionID 0 means a fresh start at
    // section 1.
    if (character == null || localSave == null || !localSave.ContainsKey("sectionID") || Convert.ToInt32(localSave["sectionID"]) == 0) {
      character = new BBCharacter();
    }
    if (localSave == null || !localSave.ContainsKey("sectionID") || Convert.ToInt32(localSave["sectionID"]) == 0) {
      BBBookController.instance.changeSection(1);
      character.currentSectionID = 1;
      BBMasterLayout.instance.loadSection(1);
    } else {
      character.reloadSaveWithExtraStates(localSave);
      // RestoreSnapshot is posted only after the character has reloaded its states.
      BBNotificationServer.instance.postNotification("RestoreSnapshot");
    }
  }

  public Dictionary<string, object> getSnapshot(string savename = "") {
    return CloudSave.LoadFromDisk(autosaveFullName + savename) as Dictionary<string, object>;
  }

  public void resetCharacter() {
    List<string> allFiles = BBSystemHelper.allFilesInDocumentDirectory();
    for (int i = 0; i < allFiles.Count; i += 1) {
      string file = BBSystemHelper.lastPathComponent(allFiles[i]);
      // Only files whose names start with "step_" are deleted, compared with ordinal matching; the
      // new character is then tagged with the current section.
      if (file.StartsWith("step_", StringComparison.Ordinal)) {
        BBSystemHelper.removeFileAtPath(allFiles[i]);
      }
    }

    character = new BBCharacter();
    setCurrentSectionInCharacter();
  }
}
