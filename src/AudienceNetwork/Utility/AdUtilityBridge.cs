/*
 * Supplies screen-size figures and a size conversion for the Audience Network code, through one
 * shared bridge picked once per process. On Android the shared bridge is an
 * AdUtilityBridgeAndroid; elsewhere it is this class, which returns fixed sizes.
 */
using UnityEngine;

namespace AudienceNetwork.Utility
{
    internal class AdUtilityBridge: IAdUtilityBridge
    {
        public static readonly IAdUtilityBridge Instance;

        internal AdUtilityBridge() {}

        static AdUtilityBridge() {
            // The static constructor runs once, before Instance is first read, so every caller
            // shares the same platform-specific bridge.
            Instance = createInstance();
        }

        private static IAdUtilityBridge createInstance()
        {
            // Only Android uses the Android bridge; every other platform gets the fixed sizes below.
            if (Application.platform == RuntimePlatform.Android)
            {
                return new AdUtilityBridgeAndroid();
            }
            return new AdUtilityBridge();
        }

        public virtual double deviceWidth()
        {
            return 2208;
        }

        public virtual double deviceHeight()
        {
            return 1242;
        }

        /// <summary>
        /// Half of deviceWidth, matching the fixed factor of 2 that convert returns; height is
        /// likewise 1242 / 2 = 621.
        /// </summary>
        public virtual double width()
        {
            return 1104;
        }

        public virtual double height()
        {
            return 621;
        }

        public virtual double convert(double deviceSize)
        {
            // Ignores deviceSize and always reports a factor of 2.
            return 2;
        }

        public virtual void prepare()
        {

        }
    }
}
