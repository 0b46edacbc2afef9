// Stands in for the analytics service behind Tracking: each event is logged with its values through Debug.Log.
using UnityEngine;

public class Tracking
{
    public static Tracking instance = new Tracking();

    public int SectionTime { get; set; }
    public int ActiveTime { get; set; }

    public void FB_CompleteAdvertisement(string placement)
    {
        Debug.Log("Tracking CompleteAdvertisement " + placement);
    }

    public void FB_CashItem(string item, string price)
    {
        Debug.Log("Tracking CashItem " + item + " " + price);
    }

    public void FB_SectionTime(int sectionTime)
    {
        Debug.Log("Tracking SectionTime " + sectionTime);
    }

    public void FB_ActiveTime(int activeTime)
    {
        Debug.Log("Tracking ActiveTime " + activeTime);
    }

    public void FB_FloorUnlocked(string mine, int floor)
    {
        Debug.Log("Tracking FloorUnlocked " + mine + " " + floor);
    }
}
