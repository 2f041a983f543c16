// Stand-in for the app store behind IBillingService: nothing is ever paid for.
using System.Collections.Generic;
using UnityEngine;

namespace TabTale
{
    public interface IBillingService
    {
        bool IsPurchased(string iapId);
        // Buys an item; true when the store completed the purchase.
        bool PurchaseItem(string iapId);
        // Asks the store for earlier purchases; the ids it restored.
        IList<string> RestorePurchases();
    }

    public class BillingService : IBillingService
    {
        public bool IsPurchased(string iapId) { return false; }

        public bool PurchaseItem(string iapId)
        {
            Debug.Log("Billing: purchase of " + iapId + " failed (no store)");
            return false;
        }

        public IList<string> RestorePurchases()
        {
            Debug.Log("Billing: restore found no purchases");
            return new List<string>();
        }
    }
}
