using System.Collections.Generic;

namespace TabTale
{
    // A reward handed to the ad flow: key names the rewarded thing (a tool or decoration name, a
    // recipe id, or a reward key), value is the amount.
    public class GameElementData
    {
        public GameElementType type;
        public string key;
        public int value;

        public GameElementData(GameElementType type, string key, int value)
        {
            this.type = type;
            this.key = key;
            this.value = value;
        }
    }

    // Sent with IAPPurchaseDoneSignal after a store purchase.
    public class PurchaseIAPResult
    {
        public string iapId;
        public bool success;
    }

    // A notification the device delivered or the player tapped (UTNotificationService).
    public class NotificationData
    {
        public int id;
        public string title;
        public string text;
        public IDictionary<string, string> userData;
    }
}
