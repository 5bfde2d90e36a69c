// Stand-in for Unity IAP (UnityEngine.Purchasing, Codeless IAP): IAPButton and Product. Not the real package; see README.
// No store can be reached here: every purchase fails as unpaid. Only a test's own call (the internal hook
// IAPButton.payNextPurchase, seen by the test assembly alone) makes the next purchase succeed.
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.UI;

[assembly: InternalsVisibleTo("Tests")]

namespace UnityEngine.Purchasing
{
	/// <summary>A store product (what the purchase events carry; the scripts read nothing from it).</summary>
	public class Product
	{
		internal Product() { }
	}

	/// <summary>The purchase button: PurchaseProduct asks the store, which answers after storeDelay seconds through
	/// onPurchaseComplete or onPurchaseFailed (PaymentDeclined). priceText keeps what the scene put in it (no catalog to fill it from).</summary>
	public class IAPButton : MonoBehaviour
	{
		public enum ButtonType { Purchase, Restore }
		[System.Serializable] public class OnPurchaseCompletedEvent : UnityEvent<Product> { }
		[System.Serializable] public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason> { }

		public string productId;
		public ButtonType buttonType = ButtonType.Purchase;
		public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
		public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();
		public Text priceText;

		/// <summary>Test hook: the next purchase is paid (then the hook clears).</summary>
		internal static bool payNextPurchase;
		const float storeDelay = 1f;

		// a Purchase button on a UI Button buys when clicked
		void Start()
		{
			Button button = GetComponent<Button>();
			if (button != null && buttonType == ButtonType.Purchase) button.onClick.AddListener(PurchaseProduct);
		}

		public void PurchaseProduct()
		{
			if (buttonType != ButtonType.Purchase) return;
			bool paid = payNextPurchase;
			payNextPurchase = false;
			StartCoroutine(Answer(new Product(), paid));
		}

		IEnumerator Answer(Product product, bool paid)
		{
			yield return new WaitForSeconds(storeDelay);
			if (paid) onPurchaseComplete.Invoke(product);
			else onPurchaseFailed.Invoke(product, PurchaseFailureReason.PaymentDeclined);
		}
	}
}
