/*
 * Downloads a JSON news feed, builds one row per suitable item under the template's parent, and
 * fades a panel in or out. Start hides the template and badge and begins the download. A parsed
 * reply with "news" and "maxentries" keys goes to updateInfo, which rebuilds rows and the badge,
 * and onSuccess then decides whether to open the panel. PlayerPrefs keeps a last-seen item date,
 * written on hide and used to mark rows as new, and a last-open date used to reopen the panel
 * after some days.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class Bulletin : MonoBehaviour
{
    List<GameObject> items = new List<GameObject>();
    
    public string groupName;
    public string feedUrl;

    public GameObject panelObject;
    public AnimationCurve moveCurve;

    public GameObject templateObject;
    public GameObject bulletinBadge;
    Text badgeText;

    public bool showIfThereIsNew = true;
    public int showAgainAfterDays = 7;

    Dictionary<string, object> contents;
    CanvasGroup canvasGroup;
    int maxEntries = 0;

    GameObject contentObject;
    ScrollRect scrollRect;

    void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        badgeText = bulletinBadge.GetComponentInChildren<Text>();
        contentObject = templateObject.transform.parent.gameObject;
        scrollRect = contentObject.GetComponentInParent<ScrollRect>();

        templateObject.SetActive(false);
        bulletinBadge.SetActive(false);
        tryDownload();
    }

    public void tryDownload()
    {
        if (feedUrl == null || feedUrl == string.Empty)
            return;

        // The current UTC file time is appended as a token so each request URL differs. A parse
        // failure or download error goes to onFail.
        BBDownloader.download(this, feedUrl + "?token=" + DateTime.UtcNow.ToFileTimeUtc(),
            (downloadID, www) =>
            {
                try
                {
                    this.contents = fastJSON.JSON.ToObject<Dictionary<string, object>>(www.text);
                }
                catch (Exception)
                {
                    onFail();
                    return;
                }
                onSuccess();
            },
            (downloadID, errorMessage) =>
            {
                Debug.LogWarning("CANNOT GET CONFIG: " + errorMessage);
                onFail();
            }, "GetBulletin");
    }

    public void onSuccess()
    {
        // Without both required keys nothing is listed or shown.
        if (this.contents == null)
            return;
        if (!contents.ContainsKey("news") || !contents.ContainsKey("maxentries"))
            return;
        updateInfo();

        // activeInHierarchy needs the badge and all its parents active; updateInfo turns it on
        // only when some row is newer than the last-seen date.
        if (showIfThereIsNew && bulletinBadge.activeInHierarchy)
        {
            show();
        }
        else if (showAgainAfterDays >= 0)
        {
            // With no stored or parsable date, lastTime stays at DateTime(0), so the panel opens.
            // Otherwise whole days are compared strictly: with 7, eight days opens it and seven
            // does not. A negative setting turns this path off.
            var lastTime = new DateTime(0);
            if (PlayerPrefs.HasKey("bulletinLastOpen"))
            {
                DateTime.TryParse(PlayerPrefs.GetString("bulletinLastOpen"), out lastTime);
            }
            if ((DateTime.Now - lastTime).Days > showAgainAfterDays)
            {
                show();
            }
        }
    }
    public void onFail()
    {

    }
    string tempLastSeen = null;

    public void updateInfo()
    {
        // TryParse leaves 0 on failure, so 10 is restored; a non-string "maxentries" also ends as
        // 10.
        maxEntries = 10;
        if (!int.TryParse(contents["maxentries"] as string, out maxEntries))
            maxEntries = 10;
        var news = contents["news"] as List<object>;
        if (news == null)
            return;

        // Rows from an earlier call are destroyed first so a refresh does not duplicate them.
        for (int i = 0; i < items.Count; i++)
        {
            Destroy(items[i]);
        }
        items.Clear();

        DateTime lastSeen = new DateTime(0);
        if (PlayerPrefs.HasKey("bulletinLastSeen"))
        {
            DateTime.TryParse(PlayerPrefs.GetString("bulletinLastSeen"), out lastSeen);
        }

        int count = 0;
        int badgeCount = 0;
        // count holds rows created, so at most maxEntries rows appear however many items are
        // skipped.
        for (int i = 0; i < news.Count && count < maxEntries; i++)
        {
            var item = news[i] as Dictionary<string, object>;
            if (item == null || !item.ContainsKey("date") || !item.ContainsKey("message"))
                continue;

            var date = item["date"] as string;
            DateTime dateTime;
            if (!DateTime.TryParse(date, out dateTime))
                continue;
            // Future-dated items stay hidden until their date passes.
            if (dateTime > DateTime.Now)
                continue;

            var message = item["message"] as string;
            if (message == null || message.Trim() == string.Empty)
                continue;

            // While no row exists, each item reaching here overwrites tempLastSeen. It ends as the
            // date of the first listed row, or of the last item tried if the group filters reject
            // all.
            if (count == 0)
                tempLastSeen = date;

            string onlyShowGroupName = null;
            if (item.ContainsKey("group"))
                onlyShowGroupName = item["group"] as string;
            if (onlyShowGroupName != null && onlyShowGroupName.Trim() == string.Empty)
                onlyShowGroupName = null;

            string excludeShowGroupName = null;
            if (item.ContainsKey("excludegroup"))
                excludeShowGroupName = item["excludegroup"] as string;
            if (excludeShowGroupName != null && excludeShowGroupName.Trim() == string.Empty)
                excludeShowGroupName = null;


            // Filters compare prefixes: with groupName "beta-ios", group "beta" keeps the item and
            // excludegroup "beta" drops it. Blank values count as absent.
            if (onlyShowGroupName != null && !groupName.StartsWith(onlyShowGroupName))
                continue;
            if (excludeShowGroupName != null && groupName.StartsWith(excludeShowGroupName))
                continue;

            string linkUrl = null;
            Dictionary<string, object> linkBlob = null;

            // "link" may be a URL string or an object; at most one cast succeeds.
            if (item.ContainsKey("link"))
            {
                linkUrl = item["link"] as string;
                linkBlob = item["link"] as Dictionary<string, object>;
            }

            Action linkAction = null;
            
            if (linkUrl == null && linkBlob != null)
            {
                if (linkBlob.ContainsKey("google"))
                    linkUrl = linkBlob["google"] as string;

                if (linkBlob.ContainsKey("gamecommand"))
                {
                    string gameCommand = linkBlob["gamecommand"] as string;
                    var gameCommandInfo = linkBlob["gamecommand"] as Dictionary<string, object>;
                    if (gameCommand == null && gameCommandInfo != null)
                    {
                        if (gameCommandInfo.ContainsKey("google"))
                            gameCommand = gameCommandInfo["google"] as string;
                    }
                    
                    if (gameCommand != null && gameCommand.Trim() != string.Empty)
                    {
                        string commandName = gameCommand;
                        string commandVal = null;
                        // Splits at the first space: "Open shop gems" gives name "Open" and value
                        // "shop gems". An action is made only if something observes that name.
                        if (gameCommand.Contains(" "))
                        {
                            commandName = gameCommand.Substring(0, gameCommand.IndexOf(' ')).Trim();
                            commandVal = gameCommand.Substring(gameCommand.IndexOf(' ') + 1).Trim();
                        }
                        if (BBNotificationServer.instance.hasObserver(commandName))
                        {
                            linkAction = () =>
                            {
                                if (commandVal == null)
                                    BBNotificationServer.instance.postNotification(commandName);
                                else
                                    BBNotificationServer.instance.postNotification(commandName, commandVal);
                            };
                            
                        }
                    }
                }
            }
            


            GameObject newItem = Instantiate(templateObject);
            newItem.SetActive(true);
            newItem.transform.SetParent(contentObject.transform);
            newItem.transform.localPosition = Vector3.zero;
            newItem.transform.localScale = Vector3.one;

            Text dateText = newItem.transform.Find("Date").GetComponent<Text>();
            dateText.text = dateTime.ToShortDateString();

            Text messageText = newItem.transform.Find("Message").GetComponent<Text>();
            messageText.text = message;

            GameObject newBadge = newItem.transform.Find("NewBadge").gameObject;

            Button linkButton = newItem.transform.Find("Link").GetComponent<Button>();
            // A row with neither URL nor command hides its button; with both, one click opens the
            // URL and runs the command.
            if (linkUrl == null && linkAction == null)
                linkButton.gameObject.SetActive(false);

            if (linkUrl != null)
            {
                linkButton.onClick.AddListener(() =>
                {
                    Application.OpenURL(linkUrl);
                });
            }
            if (linkAction != null)
            {
                linkButton.onClick.AddListener(() =>
                {
                    // The bulletin closes first, which also saves the seen and open dates.
                    hide();
                    linkAction();
                });
            }

            items.Add(newItem);
            count++;
            // Rows dated after the stored last-seen date keep NewBadge and add to the count; older
            // rows hide it.
            if (dateTime > lastSeen)
            {
                badgeCount++;
            }
            else
            {
                newBadge.SetActive(false);
            }


        }
        badgeText.text = badgeCount.ToString();
        bulletinBadge.SetActive(badgeCount > 0);
    }

    public void show()
    {
        // Scrolling to the top is deferred to the next frame.
        if (scrollRect != null)
        {
            BBAnimationHelper.playOnNextFrame(this, () =>
            {
                scrollRect.verticalNormalizedPosition = 1;
            });
        }

        // Clicks behind the panel are blocked at once, but the panel becomes interactable only
        // when the fade ends.
        canvasGroup.blocksRaycasts = true;
        
        var start = canvasGroup.alpha;
        BBAnimationHelper.lerpMe(this, 0.5f, (a) =>
        {
            canvasGroup.alpha = start + (1 - start) * BBAnimationHelper.instance.easeInEaseOut.Evaluate(a);
            // The panel rises from y = -200·(1 − moveCurve(0)) to -200·(1 − moveCurve(1)), which
            // is 0 for a curve ending at 1.
            panelObject.transform.localPosition = new Vector3(0, -200 * (1 - moveCurve.Evaluate(a)));
        }, () =>
        {

            canvasGroup.interactable = true;
        });
    }

    public void hide()
    {
        // tempLastSeen is saved and cleared, so a second hide without a fresh updateInfo keeps the
        // stored date.
        if (tempLastSeen != null)
        {
            PlayerPrefs.SetString("bulletinLastSeen", tempLastSeen);
            tempLastSeen = null;
        }
        // Only the date is stored, not the time.
        PlayerPrefs.SetString("bulletinLastOpen", DateTime.Now.ToLongDateString());
        PlayerPrefs.Save();

        bulletinBadge.SetActive(false);
        // Interaction stops immediately, while raycasts stay blocked until the fade ends.
        canvasGroup.interactable = false;

        var start = canvasGroup.alpha;
        BBAnimationHelper.lerpMe(this, 0.5f, (a) =>
        {
            canvasGroup.alpha = start * (1 - BBAnimationHelper.instance.easeInEaseOut.Evaluate(a));
            panelObject.transform.localPosition = new Vector3(0, -200 * (moveCurve.Evaluate(a)));
        }, () =>
        {
            canvasGroup.blocksRaycasts = false;
        });




    }
}
