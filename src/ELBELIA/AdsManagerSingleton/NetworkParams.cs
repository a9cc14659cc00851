using System;

namespace ELBELIA.AdsManagerSingleton
{
    /// <summary>
    /// One entry of a network's settings: its type ("tracking", "video", "image", "banner" or
    /// "corner") and the parameters handed to the matching Init method.
    /// </summary>
    [Serializable]
    public class NetworkParams
    {
        public string type;
        public string[] parameters;
    }
}
