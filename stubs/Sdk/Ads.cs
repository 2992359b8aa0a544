// Stand-in for the game's ad wrapper MyAdManager (no ad network here): ads are ready and finish at once.
using System;
using UnityEngine;

public class MyAdManager : MonoBehaviour
{
    private static MyAdManager instance;

    // The one in the scene, else a new one, as SingletonManager<MyAdManager>.Instance finds it.
    public static MyAdManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<MyAdManager>();
                if (instance == null)
                {
                    instance = new GameObject("MyAdManager").AddComponent<MyAdManager>();
                }
            }
            return instance;
        }
    }

    public bool IsInterstitialValid()
    {
        Debug.Log("[MyAdManager] IsInterstitialValid true");
        return true;
    }

    public bool IsRewardVidieoReady()
    {
        Debug.Log("[MyAdManager] IsRewardVidieoReady true");
        return true;
    }

    public void ShowRewardVideo(Action onReward, Action onFail = null)
    {
        Debug.Log("[MyAdManager] ShowRewardVideo rewarded");
        onReward?.Invoke();
    }

    public void ShowInterstitial(Action onClose)
    {
        Debug.Log("[MyAdManager] ShowInterstitial closed");
        onClose?.Invoke();
    }
}
