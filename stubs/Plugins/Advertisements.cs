// Stand-in for the Unity Ads service (UnityEngine.Advertisements). Ads exist on the touch platforms
// (TD_PLATFORM Android or IPhonePlayer); a shown video reports Finished through its callback.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isReady()
        {
            return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            ShowResult result = isReady() ? ShowResult.Finished : ShowResult.Failed;
            Debug.Log("Ad shown: " + result);
            if (options != null && options.resultCallback != null) options.resultCallback(result);
        }
    }
}
