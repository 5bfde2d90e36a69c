using UnityEngine;
using System;
using System.Collections.Generic;

//GameObjectHandlers are used to control a game object in response to a Ptah command.
//Possible uses include toggling animations when a word is linked, or changing the
//background image or sound effect when a page is turned.
//GameObjectHandlers are able to execute on/off animations, and the code for these will
//be in GameObjectAnimator. Simple animations such as fades can be done relatively easily.
//Objects must be prepared to work in concert with Ptah. Basically, once an object is part 
//of a book, o.k., that living thing pretty much is the book. It is the object's job to wait
//for Ptah to call its method, known as executeCommand, to do its job. The method will be given
//a Dictionary object that has parameters, such as delay, or what animation to toggle on or off.  
//The system is therefore very flexible and re-useable for many different kinds of animations.
[ExecuteInEditMode()]
//When an object is "selected," that means a particular Ptah command is happening, such as
//PageTurnLeftWithPause. This then allows ALL objects of a certain type, such as GameObjectHandler,
//to be linked to the command, so on a command like PageTurnLeftWithPause, ALL GameObjectHandlers
//linked to that command can respond. In this way books can have many behaviors in complex combination.
//The basic idea being that though only one word gets tapped on, or one page turned, all the active
//algorithms in the book use these events called commands to implement the ways they change when commands
//are sent. (I like to think of them as behavior "spells.")
//For example, you might turn a page to make two things happen, the background could change, and an 
//animal could jump up and down. Likewise, you could link a word command so that when that word is tapped,
//the animal jumps up and down. Adding to this command could mean also that sound effects play, say when
//the word is tapped as well.
public class GameObjectHandler : MercuryMouseActions {
    
    //holder for command tables for handlers, used by commandSwitch to know what handlers
    //to send commands to, if they match the incoming command and command value.
    public static Dictionary<string, Dictionary<string, List<GameObjectHandler>>> commandTable =
        new Dictionary<string, Dictionary<string, List<GameObjectHandler>>>();

    //This selects what command values will trigger this object to activate a command.
    //For example, PageTurnLeftWithPause is what activates an object. This allows books
    //to link things when both turning a page and tapping on a word, among other things.
    public string commandValue;
    //When the editor selects the object, this will tell it to appear in the center of
    //the screen:
    public bool centreOnEnableEditor = false;
    //Positions used to be defined relative to the screen where the center was at 0.5, 0.5, and top right was
    //1.0, 1.0. This still works but tends to be complicated, so now I've added a much easier option:
    //Unify-based parents. Objects are now simply positioned in the editor, *relative to their parent*.
    //Rect objects give their parents a rect property, related to width and height, and the Vector3 position
    //gets adjusted in the editor itself, to look like the old relative position system if useAbsolutePosition
    //is false. If useAbsolute position is true, then the object is positioned relative to its parent, in
    //absolute screen terms, so changing the size of the parent or screen affects their position. If it's
    //false, the position is relative also, but relative to its parent in "Rect units". The position is determined
    //like this: take the parent and get its rect property, a Rect object, which is the width and height of
    //its rect property on the screen. Multiple the local position's x from the parent by that width, and the local
    //y by that height. This keeps local position relative to its parent as even as possible. So, if binding the
    //object to the top right of its parent is what is wanted, use the AnchorTop or MoveToCorner components.
    public RectTransform positionReference;
    //Editor stuff for selecting if position is absolute or relative:
    public bool useAbsolutePosition = false;
    //Any GameObjectHandler script can be told to ignore what the editor says about its position, so
    //It can freely position itself based on animations without interference from the editor:
    public bool ignorePosition = false;
    //holds position the object will be moved to if centerOnEnableEditor is true
    public Vector3 currentPositionEditor;
    //holds cache value for knowing when currentPositionEditor changes
    private Vector3 _currentPositionEditor;
    //holds the rect of the reference, to see if it changes when the screen resizes
    private Rect currentRect;
    //holds original position so position can be reset for certain animations
    private Vector3 originalPosition;

    //relative position holds a 0-1 value that the object's position on the screen should be calculated
    //from. This value is independent of resolution, but object sizes may be affected by screen aspect changes.
    //This is mostly for animations, or to make it easy to relatively position objects using math. If Vector3
    //position can be used instead, it should be, but there is no way for the editor to see relative position.
    //It can still only use the absolute position as set by Unity without a custom inspector.
    //Thus, relativePosition is used to set an absolute position while in the editor.
    //For certain animations that don't happen inside the editor, Vector3 position can be used instead.
    //The order of precedence is: relativePosition, positionReference, Vector3 position.
    //For absolutely positioned objects, they would follow: relativePosition, Vector3 position.
    //To make positioning easier, I have also written a "Snap" component for GameObjectHandlers that
    //repositions them if changes in aspect ratio cause the screen to shift in size. For example, if a
    //text object needs to be near to another object at all times no matter what the screen dimensions
    //turn out to be when running.
    private Vector3 _relativePosition;
    /// <summary>
    /// Without useAbsolutePosition, x and y are fractions of the reference rect and z passes
    /// through. On an 800 by 600 rect, localPosition (200, 150, z) reads as (0.25, 0.25, z).
    /// positionReference must then be set and have a nonzero size.
    /// </summary>
    public Vector3 relativePosition {
        get {
            if( useAbsolutePosition ) {
                return transform.localPosition;
            } else {
                //positions need to be relative to their parent, which in the case of GAML books,
                //will *always* be a full screen RectTransform, kind of. The Unify plugin lets one create
                //an invisible box that is the right size and aspect ratio for the screen. This
                //object, when its size or position changes, triggers the rect property to change
                //as well. Thus, we can use parent.rect.width, parent.rect.height, and position.x,
                //and position.y to much more intelligently position children on the screen. The
                //child's z is *not* changed, since that will be a seperate -1 to 1 range used
                //for layering children.
                return new Vector3(transform.localPosition.x / positionReference.rect.width, transform.localPosition.y / positionReference.rect.height, transform.localPosition.z); 
                
            }
        }
        set {
            // The requested value is cached for Update to reapply after a resize. The getter reads
            // the transform, not this cache.
            _relativePosition = value;
            if (useAbsolutePosition) { //default
                transform.localPosition = value;
            } else { //experiment with custom position setter for article objects
                // This is the inverse of the getter: (0.25, 0.25) on 800 by 600 gives (200, 150).
                transform.localPosition = new Vector3(value.x * positionReference.rect.width, value.y * positionReference.rect.height, value.z);
            }
        }
    }
    //for editor to cache value against to see if Renderers need updating
    private bool hasStarted = false;
    //render components are collected on play, if there are no changes to possible elements during play
    private Renderer[] renderers;
    private CanvasRenderer[] canvasRenderers;
    private CanvasGroup[] canvasGroups;

    //only used during editing. getting these values back from the editor is not easy, so I've got a way of
    //doing it, after inspecting the system, with callbacks. They then have to be set to non-editor status
    //in the editor:
    private static Action editorCallbackEnter;
    private static Action editorCallbackExit;
    private static Action editorCallbackAnimGroupAdd;
    private static Action editorCallbackAnimGroupRemove;
    private static Action editorCallbackAnimGroupClear;
    private static Action editorCallbackPlay;

    //this is used for making gameObjects "hide" when they are not in active range of the viewer
    //these are used in the inspector to switch the object from one mode to another, since they are rendered
    //based on callbacks to the editor:
    public bool hideOthersInGroup = true;
    /// <summary>
    /// Both show flags are set from setAlphaToOneAtStart in Start.
    /// </summary>
    public bool isShowingEditor = true;
    private bool _isShowingEditor = true;
    //for editor caching
    public bool setAlphaToOneAtStart = true;
    //this applies certain groups of animations to a gameObject:
    public List<string> toggledAnimationGroupsEditor = new List<string>();
    //for editor caching
    private List<string> _toggledAnimationGroupsEditor = new List<string>();
    /// <summary>
    /// Holds the lowercase names of groups currently on. Only runAnimations changes it, and
    /// executeCommand and executeConfig read it to decide which way a group flips.
    /// </summary>
    private List<string> toggledAnimationGroups = new List<string>();

    //called by GameObjectAnimator, using commands in the editor to show what animations should control
    //the object when Ptah says to do things.
    
    //to avoid a ton of editor stuff, if the command is left blank, the object doesn't add itself to
    //commandTable, and thus doesn't respond to commands. However, it can still be invoked and controlled
    //by code.

    private void OnEnable() {
        // Registers when either a command name or a config trigger is set.
        if( commandName != string.Empty && commandName != null || configTrigger != string.Empty && configTrigger != null) {
            // The names are copied so OnDisable removes the actions under the same keys, even if
            // the inspector fields change while enabled.
            this._commandName = commandName;
            //all things with commandValue are executed or not by their command, using the command switch:
            MercuryMouseActions.addChunkAction(commandName, commandSwitch); //changed for table system
            _configTrigger = configTrigger;
            MercuryMouseActions.addConfigAction(configTrigger, this);
            // A handler with only a config trigger never enters commandTable, so hideOthersInGroup
            // on other handlers never reaches it.
            if( commandName == string.Empty || commandName == null) {
                return;
            }
            //static (symmetrical command value keys to their handlers)
            if( !commandTable.ContainsKey(commandName) ) {
                commandTable[commandName] = new Dictionary<string, List<GameObjectHandler>>();
            }

            //static
            if( !commandTable[commandName].ContainsKey(commandValue) ) {
                // commandValue is a dictionary key here and must not be null.
                commandTable[commandName][commandValue] = new List<GameObjectHandler>();
            }

            //static
            if( !commandTable[commandName][commandValue].Contains(this) ) {
                // The Contains check keeps repeated enables from listing the handler twice.
                commandTable[commandName][commandValue].Add(this);
            }

    //removes itself from the call diagram
        }
    }
    private void OnDisable() {
        MercuryMouseActions.removeConfigAction(_configTrigger, this);
        MercuryMouseActions.removeChunkAction(_commandName, commandSwitch); //changed for static table method
        // Only this handler is removed; emptied lists and command entries stay in commandTable.
        if( commandName != string.Empty && commandName != null) {
            if( commandTable.ContainsKey(commandName) && commandTable[commandName].ContainsKey(commandValue) && 
            commandTable[commandName][commandValue].Contains(this) ) {
                commandTable[commandName][commandValue].Remove(this);
            }
        }
    }
    //this is much like receiving the Update message, and is necessary both to respond
    //to commands, and to later do animations
    private void commandSwitch(Dictionary<string, object> chunk) {
        // Every handler registered under the command receives each chunk, and this filter lets
        // only the matching commandValue act. A missing or null value counts as "Default". A
        // non-string value matches no non-null commandValue.
        string testValue = "Default";
        if( chunk != null && chunk.ContainsKey("value") && chunk["value"] != null && chunk["value"] != (object)string.Empty) {
            testValue = chunk["value"] as string;
        }
        if( testValue == commandValue ) {
            executeCommand(chunk);
        }
    }


    //adds itself to the static game Enumerator, based on its unique properties
    //so other objects can find it

    void Start()
    {
        // Setup runs once, even when forceStart calls Start ahead of Unity. Start ends by applying
        // toggledAnimationGroups instantly, so groups switched on before Start show without
        // tweening.
        if( hasStarted ) {
            return;
        }
        hasStarted = true;

        //cache render values for on start. This is done here instead of the constructor so objects
        //can initially be "copied" in the editor, then setAlphaToOnAtStart is checked and
        //they show up...this makes things easier to lay out:
        renderers = this.transform.GetComponentsInChildren<Renderer>();
        // getAlpha and setAlpha read these arrays, so they work only after Start or forceStart.
        // Children added later are not included.
        canvasGroups = transform.GetComponentsInChildren<CanvasGroup>();
        canvasRenderers = transform.GetComponentsInChildren<CanvasRenderer>();

        // The starting alpha is either 1 or 0, and both editor show flags copy it.
        isShowingEditor = _isShowingEditor = setAlphaToOneAtStart;
        setAlpha(setAlphaToOneAtStart ? 1f : 0f);

	    //if positionReference is not set, its going to assume the parent is right and set it:
        if( positionReference == null ) {
            // Falls back to the parent's RectTransform, which needs the object to have a parent.
            positionReference = transform.parent.gameObject.GetComponent<RectTransform>();
        }
        if( positionReference == null ) {
            //in case positionReference is messed up, there should maybe be some kind of warning here, and
            //then starting the object wildly. It used to just die:
            Debug.LogError("No reference RectTransform can be found for " + gameObject.name + ", " + name);
        } else {
            // Recorded so Update can tell when the reference is resized.
            currentRect = positionReference.rect;
            //I only use the relative position to position the object when an animated opening comes in:
            //otherwise, the editor is controlling where stuff is.
            if( !useAbsolutePosition && !ignorePosition ) {
                // In relative mode currentPositionEditor is a fraction of the reference rect, and
                // it is applied through the setter.
                originalPosition = _currentPositionEditor = currentPositionEditor;
                relativePosition = currentPositionEditor;
            } else {
                if( !ignorePosition ) {
                    // In absolute mode the current local position is copied back into every
                    // position field.
                    originalPosition = _currentPositionEditor = currentPositionEditor = _relativePosition = relativePosition;
                }
            }
        }

        //make sure toggled groups are added:
        //idea is, in the editor, circle around on toggled animation groups. 
	    //the gameObjectAnimator.setObjectGroups method lets the editor set object animation 
	    //groups, so groups activated in the editor are activated in the game as well:
        GameObjectAnimator.setObjectGroups(this.gameObject, toggledAnimationGroups);
    }

    void Update() {
        // On a resize the cached fraction is reapplied. When 800 by 600 becomes 1600 by 1200,
        // (0.25, 0.25) moves from (200, 150) to (400, 300).
        if( positionReference != null && currentRect != positionReference.rect && !ignorePosition ) {
            currentRect = positionReference.rect;
            //I only use the relative position to position the object when an animated opening comes in:
            //otherwise, the editor is controlling where stuff is.
            if( !useAbsolutePosition ) {
                relativePosition = _relativePosition;
            }
        }

        //the editor positions changes, but if the parent's rect position changes, then it should still apjust
        //things to match the editor:
        if( positionReference != null && !useAbsolutePosition && _relativePosition != relativePosition && !ignorePosition ) {
            // In relative mode, anything else that moves the object is pulled back to the cached
            // fraction every frame. Set ignorePosition for animations that move it.
            relativePosition = _relativePosition;
        }
    }

    //this method is browsed to find which handlers to initialize. In multiple page books some of the
    //pages are done offscreen, so that the pages have time to init themselves for the correct locations
    //and look when the player gets to that page.
    public void forceStart() {
        // Snapshots the current position as the stored fraction, then runs Start. If Start already
        // ran, only the snapshot happens.
        if( positionReference == null ) {
            positionReference = transform.parent.gameObject.GetComponent<RectTransform>();
        }
        // The relativePosition getter needs positionReference, hence the lookup first.
        originalPosition = _currentPositionEditor = currentPositionEditor = _relativePosition = relativePosition;
        Start();
    }

    //I use this to figure out if some stored animation groups match, and activate handlers 
    //in the editor:
    private bool compareList(List<string> list1, List<string> list2) {
        // Order matters and comparison is ordinal, so ("a", "b") and ("b", "a") differ.
        if( list1.Count != list2.Count ) {
            return false;
        }
        for( int i = 0; i < list1.Count; i ++) {
            if( list1[i] != list2[i]) {
                return false;
            }
        }
        return true;
    }
    //this is used to clone the _toggledAnimation groups to animationGroups in the editor, which are
    //private and public member variables:
    private bool cloneList(List<string> listFrom, List<string> listTo) {
        // The target is emptied first, so passing one list as both arguments leaves it empty.
        listTo.Clear();
        for( int i = 0; i < listFrom.Count; i ++) {
            listTo.Add(listFrom[i]);
        }
        return true;
    }

    //Gets the alpha setting of the first renderer (i.e., text, image, or quad) encountered.
    //This has support for Unity 4.6 UI button colors, and such. It checks for colors before
    //CanvasGroups for the moment, which may be an error, but such is life. It assumes all
    //elements are the same color, and also that when in non-alpha mode (which ain't possible
    //at the moment) that the default is alpha zero, or invisible:
    public float getAlpha() {
        // Only the first renderer is checked. If it lacks _Color, the CanvasGroup and
        // CanvasRenderer checks run even when later renderers have a colour. With nothing to read,
        // the result is 0.
        if( renderers.Length > 0 && renderers[0].sharedMaterial.HasProperty("_Color") ) {
            return renderers[0].sharedMaterial.color.a;
        } else if( canvasGroups.Length > 0 ) {
            return canvasGroups[0].alpha;
        } else if( canvasRenderers.Length > 0 ) {
            return canvasRenderers[0].GetAlpha();
        }
        return 0f;
    }

    //Sets the alpha of children renderers, if they are not static (if they are static in the editor,
    //they should be changed there instead of in play):
    public void setAlpha(float a) {
        // sharedMaterial is the material asset shared by every renderer using it. Other objects
        // with that material change too, and in the editor the asset itself is altered.
        foreach( Renderer r in renderers ) {
            if( !r.sharedMaterial.HasProperty("_Color") ) {
                continue;
            }
            Color c = r.sharedMaterial.color;
            c.a = a;
            r.sharedMaterial.color = c;
        }

        //by definition here, the button must be set first before it's in a position to receive colors, so
        //the interactability is harder to use:
        //UI objects canvases have this kind of stuff, so the Unify plugin can be used to control button colors
        //as well:
        if( canvasGroups.Length > 0 ) {
            // With a CanvasGroup, only the first group is set and the CanvasRenderers are left
            // alone.
            canvasGroups[0].alpha = a;
        }  else {
            foreach( CanvasRenderer cv in canvasRenderers ) {
                cv.SetAlpha(a);
            }
        }

        // Interaction needs exactly 1, so at 0.99 mid-fade the group still blocks nothing and
        // takes no input.
        if( canvasGroups.Length > 0 ) {
            //if it's fully visible, it should be active too:
            canvasGroups[0].interactable = a == 1f;
            canvasGroups[0].blocksRaycasts = a == 1f;
        }
    }

    //these methods are how the mercury system does animations, using chunks added to MercuryMouseActions.
    //The system also allows animations to be toggled on and off by their group, which allows in-editor
    //control of when a given batch of animations are applied to a gameObject...this allows
    //for some elaborate control of animated books. I might have to optimize at some point:
    public void runAnimations(string group, bool toggleON = false, bool doCallback = true) {
        // An empty delegate keeps completion non-null.
        runAnimations(group, toggleON, delegate() {}, -1f, doCallback);
    }
    public void runAnimations(string group, bool toggleON, Action completion, float overrideTime = -1f, bool doCallback = true) {
        // Lowercased to match animator group names and the stored toggled list.
        group = group.ToLower();
        if( toggleON ) {
            GameObjectAnimator.animateObject(gameObject, completion, true, group, overrideTime, doCallback);
            if( !toggledAnimationGroups.Contains(group) ) {
                toggledAnimationGroups.Add(group);
            }
        } else {
            GameObjectAnimator.animateObject(gameObject, completion, false, group, overrideTime, doCallback);
            if( toggledAnimationGroups.Contains(group) ) {
                toggledAnimationGroups.Remove(group);
            }
        }
    }
    //different version used to init objects on start:
    public void setObjectGroups(List<string> groups = null) {
        // A null list leaves the animators unchanged.
        GameObjectAnimator.setObjectGroups(gameObject, groups);
    }
    public void stopAnimations(string group, bool doCallback = true) {
        group = group.ToLower();
        GameObjectAnimator.stopObjectAnimation(gameObject, group, doCallback);
    }

    //tells you if an animation group is active on a given object:
    public bool isGroupToggled(string group) {
        // Lowercased because the stored names are lowercase.
        group = group.ToLower();
        return toggledAnimationGroups.Contains(group);
    }

    //this is called by a chunk action when the gameObject's command is activated.
    //when the command is triggered, this is the sequence that is called. Both the
    //group to overrride time (tween time, normally animations are done at standard times,
    //but empty picture boxes can be used to provide an override time so they are more
    //flexible) and groups are pulled out of the chunk:
    //How this works is that all GameObjectHandlers in commandTable for commandName and commandValue will react
    //to this method being called.
    public override void executeConfig(object configValue) {
        // configValue must be a string. "YES" and "NO", matched exactly, switch the Default group
        // on or off. Any other string names a group that flips: "Glow" while glow is off turns it
        // on.
        string configGroup = (string)configValue;
        string group = "Default";
        bool toggleON;
        if (configGroup == "YES") {
            toggleON = true;
        } else if (configGroup == "NO") {
            toggleON = false;
        } else {
            group = configGroup;
            toggleON = !toggledAnimationGroups.Contains(group.ToLower());
        }

        //This is called to make sure things are hidden before transitioning, so for example objects can be
        //"un-RolledIn" before transitions.
        if( toggleON && hideOthersInGroup && !string.IsNullOrEmpty(commandName) && commandTable.ContainsKey(commandName) ) {
            {
                {
                    // Turning a group on first turns the same group off on handlers with this
                    // command but another value, so only one value shows it at a time.
                    foreach (string otherValue in commandTable[commandName].Keys) {
                        if (commandValue == otherValue) { //don't send to self
                            continue;
                        }
                        // Whether each sibling actually animates is decided by its animators'
                        // canDoAnimation.
                        foreach (var handler in commandTable[commandName][otherValue]) {
                            //Also, this turns stuff off on enable, if the animation group is old
                            handler.runAnimations(group, false, delegate() {});
                        }
                    }
                }
            }
        }

        //this thumb-screws out any physical location animations other objects may be using, so avoid animations
        //that move objects around, use RollIn instead to style how one arrives on the screen:
        runAnimations(group, toggleON);

        //for the moment, GameObjectHandlers do nothing to manage on/off states or controlling stuff like
        //buttons
    }
	
	//this is called when Ptah sends this gameObject's command, with a dictionary that contains
    //the group, along with a switch for toggling it on or off, which is the optional parameter.
    //One could troll through the avaliable animations on a gameObject in the editor, finding
    //animations with toggle rights, and assign their commands, with correct animation groups
    //for a particular desired behavior, and toggleON. 
    //A set of commands under the same plist does not have to have the same command value, but
    //typically they will. In the editor, if there are multiple GameObjectHandlers for the given
    //GameObjectHandler's command, the user will be given a choice of what handler to use, and will
    //only be allowed to pick one. The code works this way so as not to cause confusion when dealing
    //with stuff like audio, were, for example, one might recieve TWO sound effects commands
    //as a result of only turning a page once.
    public override void executeCommand(Dictionary<string, object> chunk) {
        // A null chunk flips the Default group.
        string group = "Default"; //animation group to modify
        bool toggleON;

        if( chunk != null && chunk.ContainsKey("group") && chunk["group"] != null ) {
            // The "group" entry must be a string.
            group = (string)chunk["group"];
        }
        //This can be used to control if animation should be activated or not, using a double
        //ended switch. Normally, the anim group is toggled off or on, depending on if it was
        //on or off when the group was rolled in, thus, this parameter is seldom used.
        toggleON = !toggledAnimationGroups.Contains(group.ToLower());
        // "toggleON" wins over "toggleOFF", and both must hold boxed bools.
        if( chunk != null && chunk.ContainsKey("toggleON") && chunk["toggleON"] != null ) {
            toggleON = (bool)chunk["toggleON"];
        } else if( chunk != null && chunk.ContainsKey("toggleOFF") && chunk["toggleOFF"] != null ) {
            toggleON = !((bool)chunk["toggleOFF"]);
        }

        //Also could be used to set an object's alpha at a certain time. Such as, for example 
        //a tweened delay where a button become active. 
        if( chunk != null && chunk.ContainsKey("show") && chunk["show"] != null ) {
            // "show" must hold a boxed float; unboxing a boxed int or double throws
            // InvalidCastException.
            float alpha = (float)chunk["show"];
            //turns other renderers off:
            if( alpha > 0f && hideOthersInGroup && !string.IsNullOrEmpty(commandName) && commandTable.ContainsKey(commandName) ) {
                foreach (string otherValue in commandTable[commandName].Keys) {
                    if (commandValue == otherValue) { //don't send to self
                        continue;
                    }
                    foreach (var handler in commandTable[commandName][otherValue]) {
                        handler.setAlpha(0f);
                    }
                }
            }
            setAlpha(alpha); 
        }

        //This is called to make sure things are hidden before transitioning, so for example objects can be
        //"un-RolledIn" before transitions.
        if( toggleON && hideOthersInGroup && !string.IsNullOrEmpty(commandName) && commandTable.ContainsKey(commandName) ) {
            {
                {
                    // This is the same hiding pass as executeConfig, run after any "show" alpha
                    // has been applied.
                    foreach (string otherValue in commandTable[commandName].Keys) {
                        if (commandValue == otherValue) { //don't send to self
                            continue;
                        }
                        foreach (var handler in commandTable[commandName][otherValue]) {
                            handler.runAnimations(group, false, delegate() {});
                        }
                    }
                }
            }
        }

        //this thumb-screws out any physical location animations other objects may be using, so avoid animations
        //that move objects around, use RollIn instead to style how one arrives on the screen:
        runAnimations(group, toggleON);
    }
}
