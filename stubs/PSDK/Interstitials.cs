// Stand-in for the publishing SDK's interstitial ads (TabTale.Publishing): the ad shown is recorded in the log.
using UnityEngine;

namespace TabTale.Publishing
{
    public interface IInterstitials
    {
        void Show();
    }

    public class Interstitials : IInterstitials
    {
        public void Show()
        {
            Debug.Log("Interstitials: interstitial ad shown");
        }
    }
}
