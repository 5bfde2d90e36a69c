/*
 * Runs a hidden-object mini-game panel. Awake indexes child Images and Collider2Ds by GameObject
 * name and registers activateHiddenObjectsPanel as the "hiddenObjects" extra command. Activation
 * reads the chunk, shows one item slot per part, enables the matching colliders and images, and
 * stores a click callback per collider; it then zooms, pans, levels the view, swaps the background
 * and pauses layout and content. activateColliderCallback, driven through the ExaminePointer, runs
 * the callback for the pointer's current collider, which plays a popup sequence while
 * disableClicks blocks further clicks. Once every part is complete, the sequence awards the pickup
 * and calls deactivateHiddenObjectsPanel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class HiddenObjectsPanel : MercuryMouseActions {
    //State on Panel
    public GameObject hiddenObject;
    /// <summary>
    /// Its child Collider2Ds are keyed by GameObject name, the same key used for images.
    /// </summary>
    public GameObject colliderObject;
    public ExaminePointer examinePointer;
    public CanvasGroup infoCanvasGroup;
    public CanvasGroup skipCanvasGroup;
    public Text titleLabel;
    public Image[] itemImages;
    public Text[] itemLabels;
    public Button infoButton;
    public CanvasGroup popupCanvasGroup;
    public Image popupImage;
    public Text popupTextFound;
    public Text popupTextLeft;
    public Text popupTextCompleted;
    public ParticleSystem popupTrail;
    public ParticleSystem hint;
    /// <summary>
    /// Given to an item label once every object of that part has been found.
    /// </summary>
    public Color completedColor;
    public Color normalColor;

    //State in code
    private bool disableClicks = false;
    /// <summary>
    /// popupImage's editor-set local position, captured in Awake and restored at the start of each
    /// popup.
    /// </summary>
    private Vector3 originalPos;
    /// <summary>
    /// Keyed by GameObject name; if two children share a name, the one found later replaces the
    /// earlier.
    /// </summary>
    private Dictionary<string, Image> images = new Dictionary<string, Image>();
    private Dictionary<string, Collider2D> colliders = new Dictionary<string, Collider2D>();
    /// <summary>
    /// Filled per activation, and cleared both on activation and at the end of deactivation, so
    /// callbacks never outlive a game.
    /// </summary>
    private Dictionary<Collider2D, Action> callbacks = new Dictionary<Collider2D, Action>();
    private Dictionary<Collider2D, string> readableNames = new Dictionary<Collider2D, string>();
    /// <summary>
    /// Background name with "_after" removed, restored when the panel closes.
    /// </summary>
    private string skippedBG;
    /// <summary>
    /// Each part name is appended to this Resources path to load that part's icon sprite.
    /// </summary>
    private string imagePathPrefix = "GAML/Images/Fisher/EnvironmentHiddenObjects/";
    private GameObjectHandler handler;

    /// <summary>
    /// The true argument to GetComponentsInChildren includes inactive children, so every object is
    /// indexed even though all start hidden.
    /// </summary>
    private void Awake() {
        handler = GetComponent<GameObjectHandler>();
        extraCommands["hiddenObjects"] = activateHiddenObjectsPanel;

        //get the images and the box colliders
        foreach(var image in hiddenObject.GetComponentsInChildren<Image>(true)) {
            image.gameObject.SetActive(false);
            images[image.name] = image;
        }
        foreach(var col in colliderObject.GetComponentsInChildren<Collider2D>(true)) {
            col.gameObject.SetActive(false);
            colliders[col.name] = col;
        }

        //set the background that glows as it is clicked
        //this is positioned by the editor. It seems tedious to use translation here
        //instead of setting it in the editor. This is a different problem from
        //handling different screen sizes, so it is not solved by positioning it
        //relative to canvas scaling.
        popupImage.CrossFadeAlpha(0f, 0f, true);
        popupCanvasGroup.gameObject.SetActive(false);
        originalPos = popupImage.transform.localPosition;

    }
    /// <summary>
    /// Requires a chunk with a "value" entry, used as the title; "backgroundImage", "parts" and
    /// "gameID" are optional.
    /// </summary>
    public void activateHiddenObjectsPanel(Dictionary<string, object> chunk = null) {
        //Hide the skip panel (maybe)
        skipCanvasGroup.alpha = 0;
        skipCanvasGroup.interactable = false;
        skipCanvasGroup.blocksRaycasts = false;
        skipCanvasGroup.ignoreParentGroups = false;

        //make all the images and colliders inactive
        foreach (var i in images.Values) {
            i.gameObject.SetActive(false);
        }
        foreach (var c in colliders.Values) {
            c.gameObject.SetActive(false);
        }
        callbacks.Clear();

        //set all the item panels to inactive
        for (int i = 0; i < itemImages.Length; i++) {
            itemImages[i].gameObject.SetActive(false);
        }

        //set main label
        var game = chunk["value"] as string;
        titleLabel.text = game;

        //set the "real" background
        string background = null;
        if( chunk.ContainsKey("backgroundImage")) {
            background = chunk["backgroundImage"] as string;
        }
        //* remove -after if present
        skippedBG = background != null ? background.Replace("_after", string.Empty) : null;

        //get the parts and create GUI for each
        Dictionary<string,object> parts = new Dictionary<string,object>();
        if(chunk.ContainsKey("parts") && chunk["parts"] is Dictionary<string,object>) {
            parts = chunk["parts"] as Dictionary<string,object>;
        }

        //save id to give pickup later
        string itemPickup = null;
        if(chunk.ContainsKey("gameID")) {
            itemPickup = chunk["gameID"] as string;
        }

        //build the view for collection of items
        //and create colliders dependent on the state of the game objects
        int count = 0;
        int completed = 0;
        foreach(var itemName in parts.Keys) {
            var collist = parts[itemName] as List<object>;

            //set icon
            itemImages[count].sprite = Resources.Load<Sprite>(imagePathPrefix + itemName);
            // For a part "Key" with three names the label starts as "Key\n0 / 3".
            itemLabels[count].text = itemName + "\n0 / " + collist.Count;
            itemLabels[count].color = normalColor;
            itemImages[count].gameObject.SetActive(true);

            //bind image to this item
            var label = itemLabels[count];
            var image = itemImages[count];
            count++;

            //make colliders active and define callbacks
            int found = 0;
            for(int i = 0; i < collist.Count; i++) {
                var uiImageToShow = collist[i] as string;
                if( colliders.ContainsKey(uiImageToShow)) {
                    var col = colliders[uiImageToShow];
                    // Assumes an image exists under the same name as the collider.
                    var img = images[uiImageToShow];
                    string labelPrefix = itemName + "\n";
                    // The clicked object's collider is disabled and its image hidden instantly, so
                    // it cannot be found twice.
                    callbacks[col] = delegate() {
                        disableClicks = true;
                        col.gameObject.SetActive(false);
                        img.CrossFadeAlpha(0f, 0f, true);
                        found += 1;
                        label.text = labelPrefix + found + " / " + collist.Count;
                        if (found == collist.Count) {
                            label.color = completedColor;
                            completed += 1;
                        }

                        //the popup
                        popupImage.sprite = image.sprite;
                        popupImage.CrossFadeAlpha(1f, .5f, true);
                        popupImage.transform.localPosition = originalPos;
                        popupTextLeft.text = "find " + (collist.Count - found) + " more";
                        popupTextFound.CrossFadeAlpha(1f, 0f, true);
                        popupTextLeft.CrossFadeAlpha(0f, 0f, true);
                        popupTextCompleted.CrossFadeAlpha(0f, 0f, true);
                        var pos = popupTextFound.transform.localPosition;
                        pos.y = 0f;
                        popupTextFound.transform.localPosition = pos;
                        pos = popupImage.transform.localPosition;
                        pos.y = 0f;
                        popupImage.transform.localPosition = pos;
                        popupCanvasGroup.gameObject.SetActive(true);
                        BBSoundFX.instance.playSound("confused");
                        // With a running from 0 to 1, (a + 1) / 2 grows the popup from half to
                        // full size while its group fades in.
                        BBAnimationHelper.lerpMe(popupImage, .5f, (a) => {
                            popupImage.transform.localScale = Vector3.one * ((a + 1f) / 2f);
                            popupCanvasGroup.transform.localScale = Vector3.one * ((a + 1f) / 2f);
                            popupCanvasGroup.alpha = a;
                        }, () => {
                            // If the part is still incomplete, or the whole game just finished,
                            // the text slides to the next message; otherwise a part was completed
                            // with others left, and the popup simply trails and fades.
                            BBAnimationHelper.playAfterDelay(popupImage, 1f, () => {
                                //activate the next text description
                                if (found != collist.Count || completed == count) {

                                    var nextText = popupTextLeft;
                                    if (completed == count) {
                                        nextText = popupTextCompleted;
                                    }
                                    popupTextFound.CrossFadeAlpha(0f, .25f, true);
                                    if (completed == count) {
                                        doTrail(); //<-- affects alpha of popupImage
                                    }
                                    nextText.CrossFadeAlpha(1f, .25f, true);
                                    // The found text slides from y 0 down to -100 while the next
                                    // text drops from 100 to 0 over a quarter second.
                                    BBAnimationHelper.lerpMe(popupImage, .25f, (a) => {
                                        pos = popupTextFound.transform.localPosition;
                                        pos.y = 100 * a * -1;
                                        popupTextFound.transform.localPosition = pos;
                                        pos = nextText.transform.localPosition;
                                        pos.y = 100 * (1 - a);
                                        nextText.transform.localPosition = pos;
                                    }, () => {
                                        if (completed == count) {

                                            //give the player a reward for completing the challenge
                                            if (itemPickup != null) {
                                                BBGameController.instance.character.pickupItem(itemPickup, 1);
                                            }

                                            // the song!!
                                            BBSoundFX.instance.playSound("05-MysteryWaltzHarp");
                                        }
                                        BBAnimationHelper.playAfterDelay(popupImage, 1f, () => {

                                            //close the popup
                                            float delay = 0.71f;
                                            if (completed == count) {
                                                //delay more to hear music
                                                delay = 2f;

                                                //disable time-limited examine arrow
                                                BBNotificationServer.instance.postNotification("ZoomPanAngleToDefault");
                                                examinePointer.currentTriggerCollider = null;
                                                examinePointer.gameObject.SetActive(false);
                                            } else {
                                                //trail and fade
                                                doTrail(); //<-- affects alpha of popupImage
                                            }
                                            // Shrinks the popup from full to half scale as it
                                            // fades out, then re-enables clicks.
                                            BBAnimationHelper.lerpMe(popupImage, delay, (a) => {
                                                popupCanvasGroup.transform.localScale = Vector3.one * (1f - (a / 2f));
                                                popupCanvasGroup.alpha = 1f - a;
                                            }, () => {
                                                disableClicks = false;
                                                popupCanvasGroup.gameObject.SetActive(false);

                                                //close game after completion
                                                if (completed == count) {
                                                    deactivateHiddenObjectsPanel();
                                                }
                                            }, BBAnimationHelper.instance.easeInEaseOut);
                                        });
                                    }, BBAnimationHelper.instance.easeInEaseOut);
                                } else {
                                    //trail and fade
                                    doTrail(); //<-- affects alpha of popupImage
                                    BBAnimationHelper.lerpMe(popupImage, .71f, (a) => {
                                        popupCanvasGroup.transform.localScale = Vector3.one * (1f - (a / 2f));
                                        popupCanvasGroup.alpha = 1f - a;
                                    }, () => {
                                        disableClicks = false;
                                        popupCanvasGroup.gameObject.SetActive(false);
                                    }, BBAnimationHelper.instance.easeInEaseOut);
                                }
                            });
                        }, BBAnimationHelper.instance.easeInEaseOut);
                    };
                    // Written for every collider that gets a callback.
                    readableNames[col] = itemName;
                    col.gameObject.SetActive(true);
                    img.gameObject.SetActive(true);
                    // Restores full alpha on images hidden by a previous run of the game.
                    img.CrossFadeAlpha(1f, 0f, true);
                } else {
                    Debug.LogWarning("WARNING: Hidden objects game not found!!");
                }
            }
        }

        //Game goes fullscreen to a predictable position
        //Cheap lazy zoom
        var viewChunk = new Dictionary<string, object>();
        viewChunk["type"] = "zoom";
        viewChunk["value"] = "2";
        viewChunk["time"] = "0.5";
        doChunk("zoom", viewChunk);

        //move to panel center
        viewChunk["type"] = "pan";
        viewChunk["value"] = "0.5,0.5";
        viewChunk["time"] = "0.5";
        doChunk("pan", viewChunk);

        //angle 0
        viewChunk["type"] = "angle";
        viewChunk["value"] = "0";
        viewChunk["time"] = "0.5";
        doChunk("angle", viewChunk);

        //change the texture to the interior
        viewChunk["type"] = "backgroundImage";
        viewChunk["value"] = background;
        viewChunk["time"] = "0.0";
        doChunk("backgroundImage", viewChunk);

        //pause layout
        BBMasterLayout.instance.pauseLayout();
        ContentArea.pauseContent("main");
        ContentArea.hideContent("main");

        //disable buttons (restore on leave)
        BBNotificationServer.instance.postNotification("HideButtons");

        // Toggles the "Default" animation group on for this object's handler, then fades in the
        // info panel.
        handler.runAnimations("Default", true, true);
        showInfo();
    }

    public void deactivateHiddenObjectsPanel() {
        //disable examine pointer 
        examinePointer.currentTriggerCollider = null;
        examinePointer.gameObject.SetActive(false);

        //resume illustrator / reset zoom and pan
        ContentArea.unpauseContent("main");
        ContentArea.unhideContent("main");

        //enable buttons (restore on leave)
        BBNotificationServer.instance.postNotification("ShowButtons");

        //Pan close and move back to original aspect ratio
        //This splits before the button is animated. Normally,
        //this method is called before the button animation is
        //done.
        handler.runAnimations("Default", false, () => {
            //original (non-collection) background image
            var backgroundChunk = new Dictionary<string, object>();
            backgroundChunk["type"] = "backgroundImage";
            backgroundChunk["value"] = this.skippedBG;
            backgroundChunk["time"] = "0.0";
            doChunk("backgroundImage", backgroundChunk);
            BBMasterLayout.instance.unpauseLayout();

            //make all the images and colliders inactive
            foreach (var i in images.Values) {
                i.gameObject.SetActive(false);
            }
            foreach (var c in colliders.Values) {
                c.gameObject.SetActive(false);
            }
            callbacks.Clear();
         });
    }

    /// <summary>
    /// Order matters: clicks are ignored during a popup; a drag is consumed and cleared instead of
    /// counting as a pick; only a registered, active collider under the pointer fires its callback,
    /// after which the pointer is cleared and unhighlighted.
    /// </summary>
    public void activateColliderCallback(bool testDistance = true) {
        //ignore collider clicks before closing things up:
        if( disableClicks ) {
            return;
        }
        if( testDistance ) {
            examinePointer.clickTriggered();
        }
        if( examinePointer.dragging ) {
            examinePointer.dragging = false;
            return;
        }
        if (examinePointer.currentTriggerCollider != null &&
        examinePointer.currentTriggerCollider.isActiveAndEnabled && 
        callbacks.ContainsKey(examinePointer.currentTriggerCollider)) {
            callbacks[examinePointer.currentTriggerCollider]();
            examinePointer.currentTriggerCollider = null;
            examinePointer.unhighlight();
        }
    }

    /// <summary>
    /// Sends the popup icon toward the hint: it fades over 0.6 s, shrinks over 0.2 s before
    /// replaying the hint, and moves over 0.7 s with ease-out on x and ease-in on y for a curved
    /// path.
    /// </summary>
    public void doTrail() {
        //tell trail to turn on now 
        popupTrail.Play();
        hint.Stop();

        //trail the item being picked up into the book
        var startLocation = popupImage.transform.position;
        float startScale = popupImage.transform.localScale.x;
        popupImage.CrossFadeAlpha(0f, .6f, true);
        BBAnimationHelper.lerpMe(this, .2f, (a) => {
            // With a start scale of 1, a at 0.5 gives 1 + (0.2 - 1) * 0.5 = 0.6, ending at 0.2.
            popupImage.transform.localScale = Vector3.one * (startScale + (.2f - startScale) * a);
        }, hint.Play, BBAnimationHelper.instance.easeInEaseOut);
        BBAnimationHelper.lerpMe(popupImage, .7f, (a) => {
            var pos = popupImage.transform.position;
            pos.x = startLocation.x + ((hint.transform.position.x - startLocation.x) * BBAnimationHelper.instance.easeOut.Evaluate(a));
            pos.y = startLocation.y + ((hint.transform.position.y - startLocation.y) * BBAnimationHelper.instance.easeIn.Evaluate(a));
            popupImage.transform.position = pos;
        }, () => {
            popupImage.sprite = null;
            BBSoundFX.instance.playSound("penwrite");
            popupTrail.Stop();
        });
    }

    /// <summary>
    /// The info panel fades from its current alpha to 1 and takes input only once the fade has
    /// ended, while the pointer stays hidden.
    /// </summary>
    public void showInfo() {
        //fade away items both on the left and on the right
        infoButton.gameObject.SetActive(false);
        examinePointer.currentTriggerCollider = null;
        examinePointer.gameObject.SetActive(false);
        var start = infoCanvasGroup.alpha;
        BBAnimationHelper.lerpMe(this, .5f, (a) => {
            infoCanvasGroup.alpha = start + (1f - start) * a;
        }, () => {
            infoCanvasGroup.blocksRaycasts = true;
            infoCanvasGroup.interactable = true;
        }, BBAnimationHelper.instance.easeInEaseOut);
    }
    /// <summary>
    /// Input is removed before the fade, and the info button and examine pointer return only after
    /// it, letting the player start searching.
    /// </summary>
    public void hideInfo() {
        infoCanvasGroup.blocksRaycasts = false;
        infoCanvasGroup.interactable = false;
        var start = infoCanvasGroup.alpha;
        BBAnimationHelper.lerpMe(this, .5f, (a) => {
            infoCanvasGroup.alpha = start - start * a;
        }, () => {
            infoButton.gameObject.SetActive(true);
            examinePointer.gameObject.SetActive(true);
        }, BBAnimationHelper.instance.easeInEaseOut);
    }

    /// <summary>
    /// ignoreParentGroups lets the skip panel show regardless of parent CanvasGroup settings, while
    /// the info panel stops taking input.
    /// </summary>
    public void showSkip() {
        skipCanvasGroup.ignoreParentGroups = true;
        infoCanvasGroup.interactable = false;
        BBAnimationHelper.lerpMe(this, .5f, (a) => {
            skipCanvasGroup.alpha = a;
        }, () => {
            skipCanvasGroup.blocksRaycasts = true;
            skipCanvasGroup.interactable = true;
        }, BBAnimationHelper.instance.easeInEaseOut);
    }
    /// <summary>
    /// Info input returns and the skip panel stops blocking raycasts only after it has faded out.
    /// </summary>
    public void hideSkip() {
        skipCanvasGroup.interactable = false;
        BBAnimationHelper.lerpMe(this, .5f, (a) => {
            skipCanvasGroup.alpha = 1f - a;
        }, () => {
            infoCanvasGroup.interactable = true;
            skipCanvasGroup.blocksRaycasts = false;
            skipCanvasGroup.ignoreParentGroups = false;
        }, BBAnimationHelper.instance.easeInEaseOut);
    }
}
