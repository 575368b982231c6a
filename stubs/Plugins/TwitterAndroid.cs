// Stand-in for the Twitter for Android plug-in: a plain stand-in with no service behind it; the game
// never offers sharing (NBShareManager.shareAvailable() is false).
using System;
using UnityEngine;

public static class TwitterAndroidManager
{
    public static event Action twitterInitializedEvent;
    public static event Action<string> requestFailedEvent;
    public static event Action<string> loginDidSucceedEvent;
    public static event Action<string> loginDidFailEvent;

    internal static void Fail(string error)
    {
        if (requestFailedEvent != null) requestFailedEvent(error);
    }
}

public static class TwitterAndroid
{
    public static void init(string consumerKey, string consumerSecret) { TwitterAndroidManager.Fail("Twitter is not available"); }
    public static void showLoginDialog() { TwitterAndroidManager.Fail("Twitter is not available"); }
    public static bool isLoggedIn() { return false; }
    public static void postUpdate(string status) { Debug.Log("Twitter: not posted: " + status); }
    public static void postUpdateWithImage(string status, byte[] image) { Debug.Log("Twitter: not posted: " + status); }
}
