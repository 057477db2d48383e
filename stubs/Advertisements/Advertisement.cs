// Stand-in for the ad service: no ad is fetched; Show prints that an interstitial was shown.
using System;

namespace UnityEngine.Advertisements {
    public static class Advertisement {
        public static bool isInitialized { get; private set; }
        public static int shownCount { get; private set; }

        public static void Initialize(string gameId) {
            isInitialized = true;
            Console.WriteLine("ads: started for " + gameId);
        }

        public static void Show() {
            if (!isInitialized)
                return;
            shownCount++;
            Console.WriteLine("ads: interstitial shown");
        }
    }
}
