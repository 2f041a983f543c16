/*
 * Two store commands, each answering its request signal. PurchaseItemCommand buys the injected
 * item and dispatches one result. RestorePurchasesCommand dispatches one successful result per
 * restored id. Both report through the same IAPPurchaseDoneSignal, so its listeners get the same
 * result type for a restore as for a purchase.
 */
using System.Collections.Generic;
using strange.extensions.command.impl;
using UnityEngine;

namespace TabTale
{
    // Answers RequestBuyInAppItemSignal: buys the item through the store and reports the outcome with
    // IAPPurchaseDoneSignal (its listeners re-read IBillingService.IsPurchased).
    public class PurchaseItemCommand : Command
    {
        [Inject]
        public IAPConfigData iap { get; set; }

        [Inject]
        public IBillingService billingService { get; set; }

        [Inject]
        public IAPPurchaseDoneSignal iapPurchaseDoneSignal { get; set; }

        public override void Execute()
        {
            PurchaseIAPResult result = new PurchaseIAPResult();
            result.iapId = iap.iapId;
            // PurchaseItem returns its outcome directly, so the result is dispatched within
            // Execute. A false return still dispatches, with success false.
            result.success = billingService.PurchaseItem(iap.iapId);
            Debug.Log("PurchaseItemCommand: " + iap.iapId + (result.success ? " bought" : " not bought"));
            iapPurchaseDoneSignal.Dispatch(result);
        }
    }

    // Answers RequestRestoreSignal: asks the store for earlier purchases and reports each restored item.
    public class RestorePurchasesCommand : Command
    {
        [Inject]
        public IBillingService billingService { get; set; }

        [Inject]
        public IAPPurchaseDoneSignal iapPurchaseDoneSignal { get; set; }

        public override void Execute()
        {
            // An empty list logs 0 and dispatches nothing. Otherwise ids are reported in the order
            // the store returns them.
            IList<string> restored = billingService.RestorePurchases();
            Debug.Log("RestorePurchasesCommand: " + restored.Count + " purchase(s) restored");
            foreach (string iapId in restored)
            {
                PurchaseIAPResult result = new PurchaseIAPResult();
                result.iapId = iapId;
                result.success = true;
                iapPurchaseDoneSignal.Dispatch(result);
            }
        }
    }
}
