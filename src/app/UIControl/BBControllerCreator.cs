/*
 * Sets up the app once: a later copy of this object is destroyed, and the first one stores a
 * default language and creates the scene control object.
 */
using UnityEngine;

public class BBControllerCreator : MonoBehaviour {
  public GameObject sceneControlPrefab;
  void Awake() {
    // An existing config manager means setup has already run.
    if (BBConfigManager.instance != null) {
      Destroy(gameObject);
      return;
    }

    // set phone language once...
    if (!PlayerPrefs.HasKey("au.com.privivel.language")) {
      Debug.Log("setting language default " + Application.systemLanguage.ToString());
      PlayerPrefs.SetString("au.com.privivel.language", "en");
      if (Application.systemLanguage == SystemLanguage.French) {
        PlayerPrefs.SetString("au.com.privivel.language", "fr");
      }
    }

		GameObject sceneControl = Instantiate(sceneControlPrefab);
		sceneControl.name = "_SCENE_CONTROL";
  }

  public string defaultLanguage = "en";
}
