// Stands in for the rewarded-video ad service behind MyAdvertisement: always ready, and the video is watched to its end.
using System;

public class MyAdvertisement
{
    public static MyAdvertisement instance = new MyAdvertisement();

    // Test-only switch: false makes the ad service not ready.
    public static bool Ready = true;

    // Test-only switch: true makes the video skipped, so failed is called.
    public static bool Skip = false;

    public bool IsReady()
    {
        return Ready;
    }

    public void ShowReward(Action rewarded, Action failed)
    {
        if (Skip)
            failed();
        else
            rewarded();
    }
}
