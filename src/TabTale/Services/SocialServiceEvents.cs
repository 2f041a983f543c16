using UnityEngine;

namespace TabTale
{
    // Start-up of the social services; no social network is linked to this build, so Init only records the start.
    public class SocialServiceEvents
    {
        private bool initialized;

        public void Init()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            Debug.Log("SocialServiceEvents: started (no social network linked)");
        }
    }
}
