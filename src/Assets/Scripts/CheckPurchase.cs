/*
 * Keeps an in-app purchase button and its linked image and lock in step with a purchase record
 * stored in PlayerPrefs under "iap". checkPurchase trusts that record only when its stored device
 * ID matches this device, then tints the image, shows the lock and shows the button while the
 * product is unowned. The purchase callbacks mark the product as owned in that record and refresh
 * the display.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class CheckPurchase : MonoBehaviour
{
    public Image targetImage;
    public Color tintColor;
    public GameObject targetLock;

    public IAPButton iapButton;
    public bool purchased = false;

    void Start()
    {
        if (iapButton == null)
            iapButton = GetComponent<IAPButton>();

        BBNotificationServer.instance.addObserver(gameObject, "ShowEpisodeSelectAndBuy");
        // Observer registration happens before this check, so a Restore button still receives
        // notifications after it deactivates itself.
        if (iapButton.buttonType == IAPButton.ButtonType.Restore)
        {
            gameObject.SetActive(false);
        }
        checkPurchase();
    }

    public void ShowEpisodeSelectAndBuy(object _val)
    {
        string val = _val as string;
        if (iapButton.productId == val)
        {
            // Refreshes ownership first so that an owned product is not bought again; otherwise
            // the purchase starts after a 0.6 second delay.
            checkPurchase();
            if (!purchased)
            {
                BBAnimationHelper.playAfterDelay(this, 0.6f, iapButton.PurchaseProduct);
            }
        }
    }

    public void startPurchasing()
    {
        HubControl.instance.showGenericPopup("Contacting the store...");
    }
    public void donePurchasing()
    {
        HubControl.instance.hideGenericPopup();
    }

    public void checkPurchase()
    {
        purchased = false;
        // A button with no product id counts as purchased, so the image is untinted and the lock
        // and button are hidden.
        if (iapButton == null || iapButton.productId == null || iapButton.productId == string.Empty)
        {
            purchased = true;
        }
        else
        {
            var iapStr = PlayerPrefs.GetString("iap");
            if (iapStr != null && iapStr != string.Empty)
            {
                var iap = CloudSave.Deserialize(iapStr) as Dictionary<string, object>;
                // A record saved with another device ID is ignored, leaving purchased false.
                if (iap != null && iap.ContainsKey("DeviceID") && (string)iap["DeviceID"] == SystemInfo.deviceUniqueIdentifier)
                {
                    if (iap.ContainsKey(iapButton.productId))
                    {
                        purchased = (bool)iap[iapButton.productId];
                    }
                }
            }
        }

        if (targetImage != null)
            targetImage.color = purchased ? Color.white : tintColor;

        if (targetLock != null)
            targetLock.SetActive(!purchased);

        if (iapButton != null)
            iapButton.gameObject.SetActive(!purchased);
    }

    public void onPurchaseSuccessful(Product product)
    {
        var iap = new Dictionary<string, object>();
        var iapStr = PlayerPrefs.GetString("iap");
        if (iapStr != null && iapStr != string.Empty)
        {
            var oldIAP = CloudSave.Deserialize(iapStr) as Dictionary<string, object>;
            // A record from another device is discarded, so only this product is saved under the
            // current device ID.
            if (oldIAP != null && oldIAP.ContainsKey("DeviceID") && (string)oldIAP["DeviceID"] == SystemInfo.deviceUniqueIdentifier)
            {
                iap = oldIAP;
            }

        }

        iap["DeviceID"] = SystemInfo.deviceUniqueIdentifier;
        iap[iapButton.productId] = true;
        PlayerPrefs.SetString("iap", CloudSave.Serialize(iap));
        PlayerPrefs.Save();
        checkPurchase();
        donePurchasing();
    }

    public void onPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        // A duplicate transaction is recorded as a success and marks the product as owned.
        if (reason == PurchaseFailureReason.DuplicateTransaction)
        {
            onPurchaseSuccessful(product);
        }
        else
        {
            donePurchasing();
        }
    }
}
