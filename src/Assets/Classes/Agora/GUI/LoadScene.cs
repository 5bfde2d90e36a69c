/*
 * Keeps a load screen up while a scene is loaded additively, then fades the screen out and
 * destroys it. Start loads after loadDelay when a test resource is present or the platform isn't
 * Android; otherwise it checks the expansion file path, requests a fetch if the main file is
 * missing, and polls for the resource. Update waits for the async load to finish and then
 * subscribes to a notification that triggers FadeOutLoadScreen. The fullscreen and windowed entry
 * points change display mode before loading.
 */
using UnityEngine;
using System.Collections;

public class LoadScene : MonoBehaviour {

    public string levelName = "mainScene";
    public float loadDelay = 0.1f;

    string forceRezWidth;
    string forceRezHeight;
    string forceFullScreen;
    
    bool bookLoaded;
    bool saveLoaded;

    AsyncOperation asyncLoader;

    CanvasGroup canvasGroup;

    // Use this for initialization
    void Start () {
        bookLoaded = false;
        saveLoaded = false;
        canvasGroup = GetComponent<CanvasGroup>();
        // Invoke looks methods up by name, so renaming doLoad or forceRez breaks these calls
        // without a compile error.
        if (Resources.Load("OBBFileLoadCheck")) {
            Invoke("doLoad", loadDelay);
        }
        else if ( ! GooglePlayDownloader.RunningOnAndroid()) {
            Invoke("doLoad", loadDelay);
        }
        else {
            string expPath = GooglePlayDownloader.GetExpansionFilePath();

            Debug.Log("Checking for OBB file");

            // With no external storage path, neither the poll nor a load is started.
            if ( expPath == null ) {
                Debug.Log("External storage is not available!");
            }
            else {
                string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
                if (mainPath == null) {
                    // fix for bad OBB downloads
                    GooglePlayDownloader.FetchOBB();
                }

                StartCoroutine(CoroutineLoadLevel());
            }
        }

    }

    // Update is called once per frame
    void Update () {
        if (asyncLoader != null && asyncLoader.isDone) {
            // Clearing the handle makes the observer register only once, on the first frame the
            // load reports done.
            asyncLoader = null;
            BBNotificationServer.instance.addObserver(gameObject, "FadeOutLoadScreen");
        }
        else {
        }
    }

    public void FadeOutLoadScreen () {
        BBAnimationHelper.lerpMe(this, 2f, delegate(float a) {
            // Alpha falls as the lerp value rises, e.g. 0.25 gives 0.75; the object is destroyed
            // after the two-second fade.
            canvasGroup.alpha = 1 - a;
        }, delegate() {
            Destroy(gameObject);
        }, BBAnimationHelper.instance.easeInEaseOut); 
    }

    public void fullscreen() {
        Debug.Log("force fullscreen");
        Screen.fullScreen = true;
        if (forceRezWidth != null && forceRezHeight != null) {
            Invoke("forceRez", 2.0f);
        }
        else {
            Invoke("doLoad", loadDelay) ;
        }
    }

    public void windowed() {
        Debug.Log("force windowed");
        Screen.fullScreen = false;
        if (forceRezWidth != null && forceRezHeight != null) {
            Invoke("forceRez", 2.0f);
        }
        else {
            Invoke("doLoad", loadDelay) ;
        }
    }

    public void forceRez() {
        if (forceRezWidth != null && forceRezHeight != null) {
            Debug.Log("force rez: " + forceRezWidth + " " + forceRezHeight);
            int width = BBSystemHelper.intFromHashObject(forceRezWidth);
            int height = BBSystemHelper.intFromHashObject(forceRezHeight);
            Screen.SetResolution(width, height, Screen.fullScreen);
        }
        Invoke("doLoad", loadDelay) ;
    }

    public void doLoad() {
        asyncLoader = Application.LoadLevelAdditiveAsync(levelName);
    }

    int count;
    protected IEnumerator CoroutineLoadLevel () {
        count++;
        bool testResourceLoaded = false;
        
        while ( ! testResourceLoaded) {
            // Rechecks every half second until the resource loads; the loop has no other exit.
            yield return new WaitForSeconds(0.5f);
            if (Resources.Load("OBBFileLoadCheck") != null) {
                testResourceLoaded = true;
            }
        }

        doLoad();
    }
}
