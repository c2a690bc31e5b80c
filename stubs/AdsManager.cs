// Stand-in for the ad networks (StartApp, Unity Ads, Heyzap) behind the game's AdsManager:
// each call logs the ad it names and shows nothing, and no ad is ever clicked.
using UnityEngine;

public class AdsManager
{
    public static AdsManager Instance = new AdsManager();
    public bool isinterstitialclicked;

    public void ShowStartApp()
    {
        Debug.Log("Ad: StartApp");
    }

    public void ShowInterstitial()
    {
        Debug.Log("Ad: interstitial");
    }

    public void ShowUnityAdd()
    {
        Debug.Log("Ad: Unity Ads");
    }

    public void ShowHeyzappadd()
    {
        Debug.Log("Ad: Heyzap");
    }
}
