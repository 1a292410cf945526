// Stand-in for the ads, store, leaderboard and share SDK (not the SDK itself). Each call prints
// one line and answers ""; a rewarded video is always ready (ads 106). A video's result comes
// back through VectorAdsInstance.mCallBack, delivered by the host. Nothing grants a purchase.
using System;
using UnityEngine;

namespace com.vector
{
    public static class VectorAds
    {
        public static string invokeAds(int id, string arg)
        {
            Console.WriteLine("ads {0} {1}", id, arg);
            return id == 106 ? "true" : "";
        }
    }

    public static class VectorNative
    {
        public static string invokeNative(int id, string arg)
        {
            Console.WriteLine("native {0} {1}", id, arg);
            return "";
        }
    }
}

public class VectorAdsInstance : MonoBehaviour
{
    public delegate void InvokeAdsCallback(int type, string msg);
    public InvokeAdsCallback mCallBack;

    // Interstitial.
    public static void ShowNGS()
    {
        Console.WriteLine("ads interstitial");
    }
}
