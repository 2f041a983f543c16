using UnityEngine;

namespace TabTale
{
    // Tells whether the device is online, by the engine's reachability check (which contacts nothing).
    public class NetworkCheck
    {
        public bool HasInternetConnection()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
