/*
 * Fetches a server time as Unix seconds and uses it to decide whether the player may claim the
 * next gift in a seven-day cycle. Initialize starts a coroutine that requests the time and, only
 * on success, shows the daily button and stores the converted local time in current.
 * DailyGiftDisplay compares current's calendar date with lastGift, fills each day slot's icons and
 * amount labels from the inspector-configured days array, marks claimed slots and opens the popup.
 * CollectGift grants the current day's gifts through Collect, records current as lastGift and
 * advances dailyGift. CloseDailyGiftPopup may then chain a rating prompt.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DailyGifts : MonoBehaviour
{
    /// <summary>
    /// Index of the next day to claim. It runs from 0 to 6, reaches 7 after the seventh claim, and
    /// is wrapped back to 0 the next time DailyGiftDisplay runs.
    /// </summary>
    int dailyGift;
    /// <summary>
    /// Stays at its default value if the time request fails or has not finished. If lastGift is
    /// also at its default, the date check in DailyGiftDisplay then yields false.
    /// </summary>
    DateTime current;
    DateTime lastGift;
    [SerializeField]
    Rating rating;
    [SerializeField]
    Graphic graphic;
    [SerializeField]
    Button collectButton;
    [SerializeField]
    GameObject dailyButton;
    /// <summary>
    /// One UI slot per day, indexed in parallel with days. Child 3 of each slot is the claimed
    /// mark. Gift icons sit at child 1, or at children 0 upward for the last slot, and each icon
    /// has a Text at its child 0.
    /// </summary>
    [SerializeField]
    GameObject[] daysItem;
    [SerializeField]
    Days[] days;
    [SerializeField]
    string timeUrl = "http://time.example/index.php?index=get_time";

    /// <summary>
    /// Expose the cycle counter and the last claim time so outside code can read and set them.
    /// </summary>
    public int DailyGift { get { return dailyGift; } set { dailyGift = value; } }
    public DateTime LastGift { get { return lastGift; } set { lastGift = value; } }

    public void Initialize() {
        StartCoroutine(Initializing());
    }

    IEnumerator Initializing() {
        WWW www = new WWW(timeUrl);
        yield return www;
        if (www.error == null) {
            dailyButton.SetActive(true);
            current = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // The response text is parsed as seconds since the Unix epoch in UTC and then shifted
            // to the device's local zone; for example, "86400" gives 2 January 1970 00:00 UTC.
            current = current.AddSeconds(Convert.ToDouble(www.text)).ToLocalTime();
        }
    }

    public void DailyGiftDisplay() {
        // Claiming is allowed whenever the calendar date differs, not after a full 24 hours. A
        // lastGift at 23:59 on the 1st and a current of 00:01 on the 2nd gives true.
        bool collect = current.Day != lastGift.Day || current.Month != lastGift.Month || current.Year != lastGift.Year;
        // After the seventh claim dailyGift is 7, and wrapping it here starts a new cycle the next
        // time the popup opens.
        if (dailyGift == 7) {
            dailyGift = 0;
        }
        collectButton.interactable = collect;
        for (int i = 0; i < daysItem.Length; i++) {
            // Every slot except the last shows only its first gift, under child 1.
            if (i < daysItem.Length - 1) {
                daysItem[i].transform.GetChild(1).GetComponent<Image>().sprite = days[i].gifts[0].sprite;
                daysItem[i].transform.GetChild(1).GetComponent<Image>().SetNativeSize();
                switch (days[i].gifts[0].itemTYPE) {
                    case ItemTYPE.SuperCash:
                        daysItem[i].transform.GetChild(1).GetChild(0).GetComponent<Text>().text = days[i].gifts[0].superCash.ToString();
                        break;
                    case ItemTYPE.BoostIncome:
                        daysItem[i].transform.GetChild(1).GetChild(0).GetComponent<Text>().text = days[i].gifts[0].count.ToString();
                        break;
                    case ItemTYPE.InstantCash:
                        // Instant cash labels scale with the player's present instant cash; factor
                        // 2 with 500 instant cash shows ConvertCash(1000).
                        daysItem[i].transform.GetChild(1).GetChild(0).GetComponent<Text>().text = Utilities.ConvertCash(days[i].gifts[0].instantCashFactor * Controller.instance.GetInstantCash());
                        break;
                }
            }
            else {
                // The last slot lays out all of its gifts, one per child index j.
                for (int j = 0; j < days[i].gifts.Length; j++) {
                    daysItem[i].transform.GetChild(j).GetComponent<Image>().sprite = days[i].gifts[j].sprite;
                    daysItem[i].transform.GetChild(j).GetComponent<Image>().SetNativeSize();
                    switch (days[i].gifts[j].itemTYPE) {
                        case ItemTYPE.SuperCash:
                            daysItem[i].transform.GetChild(j).GetChild(0).GetComponent<Text>().text = days[i].gifts[j].superCash.ToString();
                            break;
                        case ItemTYPE.BoostIncome:
                            daysItem[i].transform.GetChild(j).GetChild(0).GetComponent<Text>().text = days[i].gifts[j].count.ToString();
                            break;
                        case ItemTYPE.InstantCash:
                            daysItem[i].transform.GetChild(j).GetChild(0).GetComponent<Text>().text = Utilities.ConvertCash(days[i].gifts[j].instantCashFactor * Controller.instance.GetInstantCash());
                            break;
                    }
                }
            }
            // Slots before dailyGift show the claimed mark; dailyGift 3 marks slots 0, 1 and 2.
            daysItem[i].transform.GetChild(3).gameObject.SetActive(i < dailyGift);
        }
        graphic.ShowPopup(true, Graphic.Dialog.DailyGift);
    }
    public void CollectGift() {
        // Expects dailyGift to be 0–6, as DailyGiftDisplay leaves it. The button is disabled
        // first, so one display allows one claim.
        collectButton.interactable = false;
        daysItem[dailyGift].transform.GetChild(3).gameObject.SetActive(true);
        // Index 6, the seventh day, grants every gift in its list, while other days grant only the
        // first, matching the layout in DailyGiftDisplay.
        if (dailyGift == 6) {
            for (int i = 0; i < days[dailyGift].gifts.Length; i++) { 
                Collect(days[dailyGift].gifts[i]);
            }
        }
        else {
            Collect(days[dailyGift].gifts[0]);
        }
        Sound.instance.Play("Rewarded");
        Notify.instance.ShowNotification("Collect successfully.");
        // Storing current rather than the device clock keeps the next date check on server time.
        lastGift = current;
        ++dailyGift;
    }
    /// <summary>
    /// Super cash is credited straight to Controller. Instant cash and boost gifts become a new
    /// Item added to Inventory. For instant cash, the amount is fixed now as the present instant
    /// cash times the factor. Any other type grants nothing.
    /// </summary>
    void Collect(Gifts gift) {
        Item item = new Item();
        switch (gift.itemTYPE) {
            case ItemTYPE.SuperCash:
                Controller.instance.SetSuperCash(gift.superCash);
                break;
            case ItemTYPE.InstantCash:
                item.itemTYPE = ItemTYPE.InstantCash;
                item.itemCount = gift.count;
                item.instantCash = Controller.instance.GetInstantCash() * gift.instantCashFactor;
                item.instantCashFactor = gift.instantCashFactor;
                Inventory.instance.Add(item);
                break;
            case ItemTYPE.BoostIncome:
                item.itemTYPE = ItemTYPE.BoostIncome;
                item.itemCount = gift.count;
                item.boostDuration = gift.boostDuration;
                item.boostEffective = gift.boostEffective;
                Inventory.instance.Add(item);
                break;
        }
    }
    public void CloseDailyGiftPopup() {
        graphic.ShowPopup(false, Graphic.Dialog.DailyGift);
        // Shows the rating prompt when dailyGift is 2 or 6 and Rated is 0, which is the state
        // right after the second or sixth claim of a cycle.
        if ((dailyGift == 2 && rating.Rated == 0) || (dailyGift == 6 && rating.Rated == 0)) {
            graphic.ShowPopup(true, Graphic.Dialog.Rating);
        }
    }

    [System.Serializable]
    public struct Days
    {
        /// <summary>
        /// Only element 0 is shown or granted for days 0–5; day 6 uses the whole array.
        /// </summary>
        public Gifts[] gifts;
    }

    [System.Serializable]
    public struct Gifts
    {
        public ItemTYPE itemTYPE;
        public Sprite sprite;
        public int count;
        [Header("Super Cash")]
        public int superCash;
        [Header("Boost Income")]
        public int boostDuration;
        public int boostEffective;
        [Header("Instant Cash")]
        public int instantCashFactor;
    }
}
