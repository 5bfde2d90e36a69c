// Stand-in for Unity IAP (UnityEngine.Purchasing, the store package): the types the game's scripts name. Not the real package; see README.
namespace UnityEngine.Purchasing
{
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
}
