/*
 * Routes gamepad, keyboard and touch-gesture input to a stack of InputResponder objects, where
 * only the most recently pushed responder receives moves and actions. Update waits until bootstrap
 * has read the build flags and config. Each frame it then checks the three-finger debug gesture,
 * the input cooldown set by bumpInputCountdown and timed autoplay before it dispatches buttons,
 * D-pad, both sticks and arrow keys. A tap notification from the scroll controller switches back
 * to touch mode, while hidden button combinations restart the game, open the gear screen or turn
 * on autoplay.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;

public class GamepadController : MonoBehaviour {
    
    /// <summary>
    /// Cached by the instance getter after the first successful scene search.
    /// </summary>
    private static GamepadController sharedInstance = null;
    
    /// <summary>
    /// Each flag is set while a stick is held past 0.9 in that direction. Update fires the move
    /// once when the stick falls back under the threshold, so a push gives one step on release.
    /// </summary>
    private bool rightStickPressedUp;
    private bool rightStickPressedDown;
    private bool rightStickPressedRight;
    private bool rightStickPressedLeft;

    private bool leftStickPressedUp;
    private bool leftStickPressedDown;
    private bool leftStickPressedRight;
    private bool leftStickPressedLeft;

    private bool gamepadHasBeenPressed;
    private bool debugDidPop;

    public bool gamepadIsActive;
    public bool checkForGamepad;
    private bool gamepadIsReady;
    /// <summary>
    /// True while three or more fingers are down, so the taps of the debug gesture do not switch
    /// the controller to touch mode.
    /// </summary>
    private bool ignoreTouch;
    private bool spriteNamesSet;

    /// <summary>
    /// Seconds left before Update handles input again. bumpInputCountdown sets it to 0.5, and
    /// Update counts it down and skips all dispatch while it is zero or above.
    /// </summary>
    public float inputCountdown = 0f;
    /// <summary>
    /// Left D-pad presses counted inside the one-second window held in lastLeft. More than four,
    /// followed by a right trigger release, reloads the first scene.
    /// </summary>
    public int dpadLeftCount = 0;
    private float lastLeft = 0f;
    /// <summary>
    /// Left trigger presses since the last right bumper press. More than six opens the gear screen
    /// on that bumper press.
    /// </summary>
    public int leftTriggerCount;

    public float autoRestartSeconds = 60f;
    public float autoDarkenSeconds = 55f;
    public bool gearScreenLoaded;
    public float xValue;
    public float yValue;

    public float secondsSinceLastInput;
    public bool didDarken;

    public bool autoPlayIsActive;
    public bool demoMode;
    public float autoplayCutoff = 20f;
    public float autoInputCountdown;
    /// <summary>
    /// autoInputCountdown starts at zero, so the first autoPlay call happens on the first eligible
    /// frame.
    /// </summary>
    public float autoInputDelay = 2f;

    /// <summary>
    /// Counts down while three or more touches are held. It resets to threeFingerDebugCutoff when
    /// the gesture ends or fires.
    /// </summary>
    private float threeFingerDownTime = 5f;
    public float threeFingerDebugCutoff = 5f;

    /// <summary>
    /// Used as a stack: the last element is the responder that receives input.
    /// </summary>
    private List<InputResponder> gamepadResponders = new List<InputResponder>();

    /// <summary>
    /// Frames for which all four shoulder inputs must be held before autoplay turns on. Starting
    /// from 200, it takes 201 such frames to drop below zero.
    /// </summary>
    public int gamepadAutoPlayCount = 200;

     // joystick button spriteName Mapping
    public string controllerName = string.Empty;

    public string xboxA = "360_A";
    public string xboxB = "360_B";
    public string xboxY = "360_Y";
    public string xboxX = "360_X";

    public string psA = "PS3_Cross";
    public string psY = "PS3_Triangle";
    public string psB = "PS3_Circle";
    public string psX = "PS3_Square";

    public string steamA = "Steam_A_Round";
    public string steamB = "Steam_B_Round";
    public string steamY = "Steam_Y_Round";
    public string steamX = "Steam_X_Round";

    public string firetvA = "firetv_s";
    public string firetvB = "Steam_B_Round";
    public string firetvY = "firetv_menu";
    public string firetvX = "firetv_back";

    /// <summary>
    /// Sprite names currently used for each face button, filled by setControllerSpriteNames. An
    /// empty A name means no generic controller layout has been picked yet.
    /// </summary>
    public string aButtonSpriteName = string.Empty;
    public string yButtonSpriteName = string.Empty;
    public string bButtonSpriteName = string.Empty;
    public string xButtonSpriteName = string.Empty;

    public static GamepadController instance {
        get {
            // Finds the scene's GamepadController on first use and caches it. If none exists it
            // logs and returns null, so the static helpers need one in the scene.
            if( sharedInstance == null ) {
                sharedInstance = FindObjectOfType( typeof( GamepadController ) ) as GamepadController;
                if( sharedInstance == null ) {
                    Debug.Log( "Could not locate a GamepadController object. You have to have exactly one GamepadController in the scene." );
                }
            }
            return sharedInstance;
        }
    }

    /// <summary>
    /// Reads the -gamepadActive and -demoMode build flags and the autoPlayIsActive config key, then
    /// subscribes to scroll taps. It sets gamepadIsReady last, which Update waits for. The gamepad
    /// flag also enables the blind check for a first button press.
    /// </summary>
    void bootstrap() {
        if (BBConfigManager.instance.buildTimeConfigScript != null && 
            BBConfigManager.instance.buildTimeConfigScript.argBoolForFlag("-gamepadActive", false)) {
            gamepadIsActive = true;
        }
        if (BBConfigManager.instance.buildTimeConfigScript != null && 
            BBConfigManager.instance.buildTimeConfigScript.argBoolForFlag("-demoMode", false)) {
            demoMode = true;
        }
        if (BBConfigManager.instance.boolForKey("autoPlayIsActive")) {
            autoPlayIsActive = true;   
        }
        else {
            autoPlayIsActive = false;
        }
        if (gamepadIsActive) {
            checkForGamepad = true;
        }

        BBNotificationServer.instance.addObserver(this.gameObject, "BBScrollControllerDidRegisterTap");

        Debug.Log( "InControl (version " + InputManager.Version + ")" );

        gamepadIsReady = true;
    }

    /// <summary>
    /// Handler for the notification subscribed in bootstrap. A touch tap hands control back to
    /// touch input and ends demo mode, unless the three-finger gesture is in progress.
    /// </summary>
    public void BBScrollControllerDidRegisterTap() {
        if (ignoreTouch) {
            return;
        }
        gamepadIsActive = false;
        gamepadHasBeenPressed = true;
        demoMode = false;
    }

    public void pushResponder(InputResponder responder) {
        gamepadResponders.Add(responder);
    }

    /// <summary>
    /// Removes the given responder wherever it sits, not only the top one.
    /// </summary>
    public void popResponder(InputResponder responder) {
        gamepadResponders.Remove(responder);
    }

    public static void bumpInputCountdown() {
        instance.inputCountdown = 0.5f;
    }

    /// <summary>
    /// True at zero or below. Update itself still skips one more frame when the countdown is
    /// exactly zero.
    /// </summary>
    public static bool canProcessInput() {
        if (instance.inputCountdown <= 0f) {
            return true;
        }
        return false;
    }

    public void autoRestart() {
        gamepadIsActive = false;
        Application.LoadLevel(0);
    }

    public void loadGearScreen() {
        gearScreenLoaded = true;
        BBNotificationServer.instance.postNotification("BBShowLoadingPanel");
        Debug.Log("LOAD GEAR");
    }

    public void unloadGearScreen() {
        gearScreenLoaded = false;
        BBNotificationServer.instance.postNotification("BBHideLoadingPanel");
        Debug.Log("UNLOAD GEAR");
    }

    public void autoPlay() {
        if (gamepadResponders.Count == 0) {
            return;
        }
        InputResponder currentGamepadDelegate = gamepadResponders[gamepadResponders.Count - 1];

        // random down turns
        int downCount = UnityEngine.Random.Range(0, currentGamepadDelegate.radioButtonCount());
        for (int i = 0; i < downCount; ++i) {
            currentGamepadDelegate.moveSelectionDown();
        }
        
        currentGamepadDelegate.action1();
    }

    public bool checkForThreeFingerDebug() {
        // Returning true makes Update skip the frame. After the debug fires, frames keep being
        // skipped until every finger lifts, so the release taps are not read as input.
        if (Input.touchCount > 2) {
            threeFingerDownTime -= Time.deltaTime;
            Debug.Log("THREE FINGERS! COUNTDOWN " + threeFingerDownTime);
            ignoreTouch = true;
            if (threeFingerDownTime <= 0) {
                Debug.Log("BOOM! SHOW DEBUG");
                threeFingerDownTime = threeFingerDebugCutoff;
                gamepadIsActive = true;
                autoPlayIsActive = true;
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                ignoreTouch = true;
                debugDidPop = true;
            }
            return true;
        }

        if (debugDidPop && Input.touchCount > 0) {
            return true;
        }
        // Reached when fewer than three fingers are down before firing, or no touches remain after
        // it. This resets the gesture.
        debugDidPop = false;
        threeFingerDownTime = threeFingerDebugCutoff;
        ignoreTouch = false;
        return false;
    }

    public string spriteNameForType(string type) {
        // Accepts either a letter or a 1-based index. Any other type falls back to the A sprite.
        if (type == "a" || type == "1")  {
            return aButtonSpriteName;
        }
        else if (type == "b" || type == "2") {
            return bButtonSpriteName;
        }
        else if (type == "x" || type == "3") {
            return xButtonSpriteName;
        }
        else if (type == "y" || type == "4") {
            return yButtonSpriteName;
        }
        return aButtonSpriteName;
    }

    public void setControllerSpriteNames(string inputDeviceName) {
        if (inputDeviceName.Length == controllerName.Length && inputDeviceName == controllerName) {
            return;
        }
        
        // Checks run in priority order: the Steam config flag, then Fire TV remotes and unknown
        // Amazon devices, then the Fire game controller with Xbox sprites. Each match returns at
        // once.
        if (BBConfigManager.instance.boolForKey("usesteamgamepadbuttons")) {
            aButtonSpriteName = steamA;
            bButtonSpriteName = steamB;
            yButtonSpriteName = steamY;
            xButtonSpriteName = steamX;
            return;
        }

        if ( inputDeviceName.ToLower().Contains("amazon fire tv remote")) {
            aButtonSpriteName = firetvA;
            bButtonSpriteName = firetvB;
            yButtonSpriteName = firetvY;
            xButtonSpriteName = firetvX;
            return;
        }

        if ( inputDeviceName.ToLower().Contains("unknown device (amazon)")) {
            aButtonSpriteName = firetvA;
            bButtonSpriteName = firetvB;
            yButtonSpriteName = firetvY;
            xButtonSpriteName = firetvX;
            return;
        }

        if ( inputDeviceName.ToLower().Contains("amazon fire game controller")) {
            aButtonSpriteName = xboxA;
            bButtonSpriteName = xboxB;
            yButtonSpriteName = xboxY;
            xButtonSpriteName = xboxX;
            return;
        }

        // A generic layout is chosen only while none is set, so once picked it stays for later
        // devices. A name such as "Sony PS4 Controller" lowercases to contain "ps4" and gets
        // PlayStation sprites; anything else gets Xbox ones.
        if (aButtonSpriteName.Length == 0) {
            if (inputDeviceName.ToLower().Contains("ps4") || inputDeviceName.ToLower().Contains("ps3")) {
                aButtonSpriteName = psA;
                bButtonSpriteName = psB;
                yButtonSpriteName = psY;
                xButtonSpriteName = psX;
            }
            else {
                aButtonSpriteName = xboxA;
                bButtonSpriteName = xboxB;
                yButtonSpriteName = xboxY;
                xButtonSpriteName = xboxX;
            }
        }
    }
    
    // Update is called once per frame
    void Update () {
        if ( ! gamepadIsReady) {
            return;
        }

        if (checkForThreeFingerDebug()) {
            return;
        }

        // Neither active nor looking for a gamepad means touch mode, so nothing is read.
        if ( ! gamepadIsActive && ! checkForGamepad) {
            return;
        }
        InputDevice activeDevice = InputManager.ActiveDevice;

        // blind check for gamepad 
        if ( ! gamepadIsActive && checkForGamepad) {
            // Releasing Action1 switches to gamepad mode and tells the top responder, and that
            // frame is consumed. Without that release, the rest of Update still runs.
            if (activeDevice.Action1.WasReleased) {
                gamepadIsActive = true;
                // so the screens will redraw if called
                if (gamepadResponders.Count == 0) {
                    return;
                }
                gamepadResponders[gamepadResponders.Count - 1].gamepadBecameActive();
                return;
            }
        }

        // Stick direction is stored before the cooldown and autoplay checks, so these values stay
        // current even on frames that dispatch nothing.
        xValue = activeDevice.Direction.Vector.x;
        yValue = activeDevice.Direction.Vector.y;

        // countdown for manual input
        if (inputCountdown >= 0f) {
            inputCountdown -= Time.deltaTime;
            return;
        }

        // countdown for auto input
        if (autoPlayIsActive) {
            // Autoplay replaces manual input: every autoInputDelay seconds it makes one random
            // choice on the top responder, and the frame returns whether or not it fired.
            autoInputCountdown -= Time.deltaTime;
        
            if (autoInputCountdown <= 0f) {
                autoPlay();
                autoInputCountdown = autoInputDelay;
            }
            return;
        }

        // Sprite names are refreshed every frame from the active device name.
        setControllerSpriteNames(activeDevice.Name);

        if (inputCountdown >= 0f) {
            inputCountdown -= Time.deltaTime;
            return;
        }


        if (gamepadResponders.Count == 0) {
            return;
        }
        InputResponder currentGamepadDelegate = gamepadResponders[gamepadResponders.Count - 1];

        // auto activate gamepad screens
        if (activeDevice.RightTrigger.IsPressed &&
            activeDevice.RightBumper.IsPressed &&
            activeDevice.LeftBumper.IsPressed && 
            activeDevice.LeftTrigger.IsPressed) {
           
            // Each frame with all four shoulder inputs held lowers the counter and logs it to the
            // on-screen console.
            gamepadAutoPlayCount--;
            ConsoleText.Log("debug --> " + gamepadAutoPlayCount);
            if (gamepadAutoPlayCount < 0) {
                autoPlayIsActive = true;
            }
        }

        // normal BUTTON
        if (activeDevice.RightTrigger.WasReleased) {
            // Restart combo: five or more left presses, then a right trigger release while the
            // window is still open. It is checked before the window block below, which would
            // otherwise swallow the release.
            if ((dpadLeftCount > 4) && (lastLeft > 0)) {
                autoRestart();
                return;
            }
        }

        // if we are in the middle of a double press do nothing but count the left presses and countdown
        if (lastLeft >= 0) {
            // lastLeft is the time left in a one-second window that every left press reopens.
            // While it is open, only further left presses are counted and all other input is
            // ignored, and the count clears when it runs out. Starting at zero, the first frame
            // here just moves it below zero.
            lastLeft -= Time.deltaTime;
            if (activeDevice.DPadLeft.WasPressed) {
                dpadLeftCount++;
                lastLeft = 1.0f;
            }

            if (lastLeft <= 0) {
                dpadLeftCount = 0;
            }
            return;
        }

        // autoplay
        if (demoMode && ! gamepadHasBeenPressed && activeDevice.LastChangeTick == 0) {
            // The cutoff counts down to start autoplay only in demo mode, before any tap or
            // gamepad use, and while the device has not changed since startup. Any other case
            // marks the gamepad as used, which stops this countdown from then on.
            autoplayCutoff -= Time.deltaTime;
            if(autoplayCutoff < 0) {
                autoPlayIsActive = true;
                return;
            }
        }
        else {
            gamepadHasBeenPressed = true;
        }

        // Face buttons act on release and return, so at most one action fires per frame, in the
        // order Action1, Action4, Action2, Action3.
        if (activeDevice.Action1.WasReleased) {
            currentGamepadDelegate.action1();
            if (gearScreenLoaded) {
                unloadGearScreen();
            }
            return;
        }
        if (activeDevice.Action4.WasReleased) {
            currentGamepadDelegate.action4();
            return;
        }
        if (activeDevice.Action2.WasReleased) {
            currentGamepadDelegate.action2();
            return;
        }
        if (activeDevice.Action3.WasReleased) {
            currentGamepadDelegate.action3();
            return;
        }
        if (activeDevice.RightTrigger.WasPressed) {
            currentGamepadDelegate.moveSelectionDown();
        }
        if (activeDevice.RightBumper.WasPressed) {
            // Unload runs before the count check, so with an open gear screen and more than six
            // left trigger presses the panel is hidden and then shown again.
            currentGamepadDelegate.moveSelectionDown();
            if (gearScreenLoaded) {
                unloadGearScreen();
            }
            if (leftTriggerCount > 6) {
                loadGearScreen();
            }
            leftTriggerCount = 0;
        }
        if (activeDevice.DPadDown.WasPressed) {
            currentGamepadDelegate.moveSelectionDown();
        }
        if (activeDevice.LeftBumper.WasPressed) {
            currentGamepadDelegate.moveSelectionUp();
        }
        if (activeDevice.LeftTrigger.WasPressed) {
            currentGamepadDelegate.moveSelectionUp();
            leftTriggerCount++;
        }
        if (activeDevice.DPadUp.WasPressed) {
            currentGamepadDelegate.moveSelectionUp();
        }
        if (activeDevice.DPadRight.WasPressed) {
            currentGamepadDelegate.moveSelectionRight();
        }
        if (activeDevice.DPadLeft.WasPressed) {
            dpadLeftCount++;
            // Opens the one-second window used by the restart combo.
            lastLeft = 1.0f; // in seconds

            currentGamepadDelegate.moveSelectionLeft();
        }


        // right stick dpad implementation
        if (rightStickPressedUp && activeDevice.RightStickY < 0.9f) {
            rightStickPressedUp = false;
            currentGamepadDelegate.moveSelectionUp();
        }
        // The flag is set after the release test, so a stick held past 0.9 only rearms each frame
        // without moving.
        if (activeDevice.RightStickY > 0.9f) {
            rightStickPressedUp = true;
        }

        if (rightStickPressedRight && activeDevice.RightStickX < 0.9f) {
            rightStickPressedRight = false;
            currentGamepadDelegate.moveSelectionRight();
        }
        if (activeDevice.RightStickX > 0.9f) {
            rightStickPressedRight = true;
        }
        if (rightStickPressedLeft && activeDevice.RightStickX > -0.9f) {
            rightStickPressedLeft = false;
            currentGamepadDelegate.moveSelectionLeft();
        }
        if (activeDevice.RightStickX < -0.9f) {
            rightStickPressedLeft = true;
        }

        if (rightStickPressedDown && activeDevice.RightStickY > -0.9f) {
            rightStickPressedDown = false;
            currentGamepadDelegate.moveSelectionDown();
        }
        if (activeDevice.RightStickY < -0.9f) {
            rightStickPressedDown = true;
        }

        // left stick dpad implementation
        if (leftStickPressedUp && activeDevice.LeftStickY < 0.9f) {
            leftStickPressedUp = false;
            currentGamepadDelegate.moveSelectionUp();
        }
        if (activeDevice.LeftStickY > 0.9f) {
            leftStickPressedUp = true;
        }

        if (leftStickPressedDown && activeDevice.LeftStickY > -0.9f) {
            leftStickPressedDown = false;
            currentGamepadDelegate.moveSelectionDown();
        }
        if (activeDevice.LeftStickY < -0.9f) {
            leftStickPressedDown = true;
        }

        if (leftStickPressedRight && activeDevice.LeftStickX < 0.9f) {
            leftStickPressedRight = false;
            currentGamepadDelegate.moveSelectionRight();
        }
        if (activeDevice.LeftStickX > 0.9f) {
            leftStickPressedRight = true;
        }
        if (leftStickPressedLeft && activeDevice.LeftStickX > -0.9f) {
            leftStickPressedLeft = false;
            currentGamepadDelegate.moveSelectionLeft();
        }
        if (activeDevice.LeftStickX < -0.9f) {
            leftStickPressedLeft = true;
        }


        if (checkForMediaKeys(currentGamepadDelegate)) {
            return;
        }
    } // UPDATE

    public bool checkForMediaKeys(InputResponder currentGamepadDelegate) {
        // Held arrow keys override the stick values stored earlier in Update, so the keyboard
        // direction wins for that frame.
        if (Input.GetKey(KeyCode.UpArrow)) {
            yValue = 1f;
        }
        if (Input.GetKey(KeyCode.DownArrow)) {
            yValue = -1f;
        }

        if (Input.GetKey(KeyCode.LeftArrow)) {
            xValue = -1f;
        }
        if (Input.GetKey(KeyCode.RightArrow)) {
            xValue = 1f;
        }

        // Only the first newly pressed key in this order is handled per frame: the arrows, then
        // joystick button 0 for action1, Escape for action3 and Menu for action4.
        if (Input.GetKeyDown(KeyCode.UpArrow)) {
            currentGamepadDelegate.moveSelectionUp();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.DownArrow)) {
            currentGamepadDelegate.moveSelectionDown();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.LeftArrow)) {
            currentGamepadDelegate.moveSelectionLeft();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.RightArrow)) {
            currentGamepadDelegate.moveSelectionRight();
            return true;
        }

        if (Input.GetKeyDown(KeyCode.JoystickButton0)) {
            currentGamepadDelegate.action1();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Escape)) {
            currentGamepadDelegate.action3();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Menu)) {
            currentGamepadDelegate.action4();
            return true;
        }

        return false;
    }
}
