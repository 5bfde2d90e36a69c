/*
 * Fills a panel of location buttons from a list of data chunks and shows or hides it through the
 * GameObjectHandler's "Default" animation. activateMovePanel hides every button, then sets one
 * button per entry with a label, image, sub-label and enabled state, posts "HideButtons" and plays
 * the panel in. Clicking an enabled button hides the panel and fades out. After one second it
 * sends background fade-out and fade-in chunks, posts "ShowButtons" and loads that entry's
 * section. The "movePanel" command only replays the show animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovePanel : MercuryMouseActions {

    GameObjectHandler handler;

    public PhotoButton[] buttons;

    private string imagePathPrefix = "GAML/Images/";
    public Color newLabelColor;
    public Color currentLabelColor;
    public Color disableLabelColor;

    public Sprite newLocationImage;

    void Awake()
    {
        handler = GetComponent<GameObjectHandler>();
        // Routes the "movePanel" command to movePanel; the command's chunk is ignored.
        extraCommands["movePanel"] = movePanel;
    }

    public void movePanel(Dictionary<string, object> chunk = null)
    {
        handler.runAnimations("Default", true, true);
    }

    public void activateMovePanel(List <Dictionary <string,object>> moveList)
    {

        // All buttons are hidden first, so buttons beyond moveList.Count stay hidden. moveList
        // must not have more entries than buttons.
        foreach (PhotoButton button in buttons)
            button.gameObject.SetActive(false);

        for (int i = 0; i < moveList.Count; i++)
        {
            // Each entry's "value" dictionary must contain "sectionID", "link" and "image".
            // "newCondition", "enableCondition" and "isHere" are optional.
            Dictionary<string, object> chunk = moveList[i]["value"] as Dictionary<string, object>;
            PhotoButton button = buttons[i];

            int sectionID = BBSystemHelper.intFromHashObject(chunk["sectionID"]);
            button.text.text = chunk["link"] as string;

            string imageName = chunk["image"] as string;

            string newCondition = null;
            if (chunk.ContainsKey("newCondition"))
                newCondition = chunk["newCondition"] as string;

            string enableCondition = null;
            if (chunk.ContainsKey("enableCondition"))
                enableCondition = chunk["enableCondition"] as string;

            bool isHere = false;
            if (chunk.ContainsKey("isHere"))
                isHere = (chunk["isHere"] as string) == "YES";

            // sectionID is declared inside the loop, so each button's callback loads its own
            // section.
            button.callback = delegate()
            {
                deactivateMovePanel();
                BBNotificationServer.instance.postNotification("HideButtons");
                
                // One dictionary is reused and mutated for all three chunks, so "do3D" is still
                // set when the fadeIn chunk is sent.
                Dictionary<string, object> fadeChunk = new Dictionary<string, object>();
                fadeChunk["type"] = "fadeOut";
                fadeChunk["value"] = "1";
                doChunk("fadeOut", fadeChunk);
                BBAnimationHelper.playAfterDelay(this,1,delegate()
                {
                    fadeChunk["type"] = "backgroundFadeOut";
                    fadeChunk["value"] = "0";
                    fadeChunk["do3D"] = "YES";
                    doChunk("backgroundFadeOut", fadeChunk);
                    fadeChunk["type"] = "fadeIn";
                    fadeChunk["value"] = "0";
                    doChunk("fadeIn", fadeChunk);
                    BBNotificationServer.instance.postNotification("ShowButtons");
                    // The wait mode is cleared before the section loads.
                    BBMasterLayout.instance.waitMode = BBWaitMode.NONE;
                    BBMasterLayout.instance.loadSection(sectionID);
                });

            };

            // Default state is the placeholder sprite, interactable and a white tint; the branches
            // below override it.
            button.noLabel();
            button.image.sprite = newLocationImage;
            button.button.interactable = true;

            button.image.color = Color.white;
            // With no newCondition, a location is new when the inventory count of "been_" plus its
            // id is 0; for example, sectionID 12 checks "been_12". With a condition, it is new
            // when the condition evaluates above 0.
            bool isNew = false;
            if (newCondition == null || newCondition == string.Empty)
            {
                if (BBGameController.instance.character.inventoryItemQuantity("been_" + sectionID) == 0)
                {
                    isNew = true;
                }
            }
            else
            {
                if (BBFilter.evaluateString(newCondition) > 0)
                {
                    isNew = true;
                }
            }
            // Precedence is: current location, then unavailable, then new, then visited.
            // Unavailable requires a non-empty enableCondition that evaluates to exactly 0.
            if (isHere)
            {
                button.subLabel("CURRENTLY HERE", currentLabelColor);
                button.button.interactable = false;

                // swap the image with the real location image


                Sprite mapImage = Resources.Load<Sprite>(imagePathPrefix + imageName);
                button.image.sprite = mapImage;
            }
            else if (enableCondition != null && enableCondition != string.Empty && BBFilter.evaluateString(enableCondition) == 0)
            {
                button.button.interactable = false;
                button.subLabel("UNAVAILABLE", disableLabelColor);
                button.image.color = disableLabelColor;
                // An unavailable location that is also new keeps the placeholder sprite, tinted
                // with the disable colour.
                if (!isNew)
                {
                    // swap the image with the real location image
                    Sprite mapImage = Resources.Load<Sprite>(imagePathPrefix + imageName);
                    button.image.sprite = mapImage;
                }
            }
            else if (isNew)
            {
                button.subLabel("NEW LOCATION", newLabelColor);
            }
            else
            {
                // swap the image with the real location image
                Sprite mapImage = Resources.Load<Sprite>(imagePathPrefix + imageName);
                button.image.sprite = mapImage;
            }
            button.gameObject.SetActive(true);

        }
        // deactivateMovePanel posts the matching "ShowButtons" notification.
        BBNotificationServer.instance.postNotification("HideButtons");
        handler.runAnimations("Default", true, true);
    }

    public void deactivateMovePanel()
    {
        BBNotificationServer.instance.postNotification("ShowButtons");
        // Plays "Default" with false to hide the panel.
        handler.runAnimations("Default", false, true);
    }
}
