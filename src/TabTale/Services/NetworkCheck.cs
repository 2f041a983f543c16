using System.Net.NetworkInformation;

namespace TabTale
{
    // Tells whether the device is online. Like Unity's reachability check it asks only whether a network
    // interface is up and contacts nothing; the host or a test may force the answer.
    public class NetworkCheck
    {
        // Set by the host or a test: true or false forces the answer, null (the default) asks the machine.
        public static bool? ForcedConnection { get; set; }

        public bool HasInternetConnection()
        {
            if (ForcedConnection.HasValue)
            {
                return ForcedConnection.Value;
            }
            try
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (NetworkInformationException)
            {
                return false;
            }
        }
    }
}
