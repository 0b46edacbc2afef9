using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class Boost : MonoBehaviour { // class

    public static Boost instance=null;
    /// <summary>
    /// Guards against a second Boosting coroutine; set and cleared only by Boosting.
    /// </summary>
    private bool boosting = false;
    private int foreverBoost = 0; //the largest number of forever boost that player owned.
    private int idleCashBoost = 0; //this number only set when player play game in idle mode.

    private int adsBoostBonusTime = 0; // ads bonus duration.
    private int adsBoostRemaining = 0; // current boost remaining.
    private int adsBoostEffective = 0; // current boost bonus.
    private int adsBoostMaxDuration = 0; // ads boost max duration.

    private int totalBoostEffective = 0; // total boost effective.
    private int totalBoostRemaining = 0; // total boost remaining (use for counting remaining).
    private List<ItemBoost> itemBoost; // all item boost (forever boost) are not include.

    private WaitForSeconds waitForSeconds = null;

    [Header("Screen")]
    [SerializeField]
    private Graphic graphic;
    [SerializeField]
    private Text boostRemaining;
    [SerializeField]
    private Text idleCashBoostLabel;


    [Header("Boost")]
    [SerializeField]
    private Text boostTimeBonus;
    [SerializeField]
    private RectTransform fillBarInner;
    [SerializeField]
    private RectTransform fillBarOuter;

    [Header("Inventory")]
    [SerializeField]
    private GameObject boostEnabledPanel;
    [SerializeField]
    private GameObject boostDisablePanel;
    [SerializeField]
    private Text inventoryBoostRemaining;
    [SerializeField]
    private Text inventoryBoostEffective;
    [SerializeField]
    private Image[] boostItemIcon;

    // Combination effective and maintant (boost icon sprite).
    [Serializable]
    public struct BoostSprite {
        public Sprite icon;
        public int maintant;
        public int effective;
    }
    [SerializeField]
    private BoostSprite[] boostSprite;


    private static Action boostChanged;

    void Awake() {
        instance = this;
    }

    // properties
    public int BoostEffective {
        get { return totalBoostEffective; }
    }

    public int AdsBoostRemaining {
        get { return adsBoostRemaining; }
        set { adsBoostRemaining = value; }
    }

    public List<ItemBoost> ItemBoosts {
        get { return itemBoost; }
        set { itemBoost = value; }
    }

    public int IdleCashBoost {
        get {
            return idleCashBoost;
        }
        set {
            idleCashBoost = value;
            // The label shows only for multipliers above 1.
            idleCashBoostLabel.gameObject.SetActive(idleCashBoost > 1);
            idleCashBoostLabel.text = Constant.x + idleCashBoost;
        }
    }

    public int ForeverBoost {
        get {
            return foreverBoost;
        }
        set {
            foreverBoost = value;
            // Recalculation turns 0 into 1, so reading this back after setting 0 gives 1.
            BoostCalculate();
        }
    }


    // get boost icon sprite by get from array where effective and maintant property match with target.
    public Sprite GetBoostSprite(int effective, int maintain) {
        // With no matching entry, Array.Find returns a default BoostSprite, whose icon is null.
        return Array.Find(boostSprite, target => target.effective == effective && target.maintant == maintain).icon;
    }


    // Called when boost data are initialize or update, try to recalculate boost.
    void BoostCalculate() {

        // Item multipliers add rather than multiply, and only items with boostMaintant above 0
        // count. Example: items 2 and 3, ads 2 with time left, forever 3 give (2+3)*2*3 = 30.
        int itemEffective = 0;

        // repair boost don't last forever.
        // get item boost (item boosting).
        for (int i = 0; i < itemBoost.Count; i++) {
            if (itemBoost[i].boostMaintant > 0) {
                itemEffective += itemBoost[i].boostEffective;
            }
        }

        // some time no item boost.
        if (itemEffective == 0) {
            // No item boost means a neutral 1, so the products below are not zeroed.
            itemEffective = 1;
        }

        // ads boost multiplies item boost.
        if (adsBoostRemaining > 0) {
            itemEffective *= adsBoostEffective;
        }

        // use forever boost instead (forever boost).
        if (foreverBoost == 0) {
            // 0 is written back to the field as 1, which the panel checks below rely on.
            foreverBoost = 1;
        }

        // set totalBoostEffective.
        totalBoostEffective = itemEffective * foreverBoost;
        inventoryBoostEffective.text = Constant.x + totalBoostEffective; // text.

        // get total boost remaining use for be count down in boosting.
        if (itemBoost.Count > 0) {
            // set default from first item in list.
            totalBoostRemaining = itemBoost[0].boostRemaining;
            // loop for find slower remaining.
            for (int i = 0; i < itemBoost.Count; i++) {
                if (itemBoost[i].boostRemaining < totalBoostRemaining) {
                    totalBoostRemaining = itemBoost[i].boostRemaining;
                }
            }
        }
        // item boost count 0 mean all forever boost.
        else {
            totalBoostRemaining = 0;
        }

        // set boost icon display (NOT FOREVER!).
        for (int i = 0; i < boostItemIcon.Length; i++) {
            if (i < itemBoost.Count) {
                boostItemIcon[i].sprite = GetBoostSprite(itemBoost[i].boostEffective, itemBoost[i].boostMaintant);
                boostItemIcon[i].SetNativeSize();
                boostItemIcon[i].transform.parent.gameObject.SetActive(true);
            }
            else {
                boostItemIcon[i].transform.parent.gameObject.SetActive(false);
            }
        }


        // if item boost more than 0 and ads remanining > 0 mean player choose ads boost effective.
        // we need to swich ads remaining to be a total boost remaining.
        // use if because item boot don't counter down in here but ads boost do.
        if (totalBoostRemaining > 0) {
            // Ads time replaces the item time only when it is shorter; with no item time, ads time
            // alone drives the countdown.
            if (adsBoostRemaining > 0 && adsBoostRemaining < totalBoostRemaining) {
                totalBoostRemaining = adsBoostRemaining;
            }
        }
        // totalboost must be larger than 0 if function call this totalboost count down here (boosting()).......
        // totalboost equal to 0 mean item in item boost was finish counter, so no counting down in here.
        // we need touse ads remaining instead (is ads boost effective player chose).
        else {
            totalBoostRemaining = adsBoostRemaining;
        }

        // repair totalboost remaining is forever, when boosting is no longer boosting from boost item but forever still exist
        // this is for case first time openning game.
        if (totalBoostRemaining == 0 && foreverBoost > 1) {
            inventoryBoostRemaining.text = Constant.forever;
        }


        // totalBoost must be larger than 0 mean exist boost.
        if (totalBoostRemaining > 0 && boosting == false) {
            // A running coroutine reads the field on each loop, so it picks up the new remaining
            // without restarting.
            StartCoroutine(Boosting());
        }

        // enable or disable panel for player.
        boostDisablePanel.SetActive(totalBoostRemaining == 0 && foreverBoost == 1);
        boostEnabledPanel.SetActive(totalBoostRemaining > 0 || foreverBoost > 1);


        // When call boostCalculate everytime, the new idle cash will be be calculate.
        // if system is owner, call is try to call update cash right away.
        Controller.instance.UpdateIdleCash();
    }


    // called from controller class in start function.
    public void Initialize(int adsBoostBonusTime, int adsBoostMaxDuration, int adsBoostEffective) {
        this.adsBoostBonusTime = adsBoostBonusTime; // load from datacontroller use serverdata.
        this.adsBoostEffective = adsBoostEffective;
        this.adsBoostMaxDuration = adsBoostMaxDuration;
        waitForSeconds = new WaitForSeconds(1f); // every frame boosting mark as second.
        // ItemBoosts must be assigned before this call, since BoostCalculate walks the list.
        BoostCalculate(); // boost data are prepare ok to calculate.
        AdsBoostPopupDisplay(); // when game start, we need to display ads popup with data boost remaining.
    }

    // Called from DataController add new item boost into list.
    public void AddItemBoost(ItemBoost boost) {

        // when boosting update item boost with new item before firt time boosting are finished (didn't set boost back to 0)
        // we need to find if item already exist in list and add the new remaining to it instead.
        ItemBoost itemBoost = this.itemBoost.Find(target => target.boostEffective == boost.boostEffective);
        // null when item boost was finish (counter down) at last second (boosting set back to 0).
        if (itemBoost != null) {
            // Matching is by boostEffective alone, so a new item with the same multiplier only
            // extends the existing entry's time.
            itemBoost.boostRemaining += boost.boostRemaining; // update remaining more.
        }
        else {
            this.itemBoost.Add(boost); // this is new item.
        }

        // we can use incase adding item boost when ads boost are shown for now.
        BoostCalculate();
    }


    // from button open ads.
    public void AddAdsBoost() {
        if (MyAdvertisement.instance.IsReady()) {
            MyAdvertisement.instance.ShowReward(delegate {
                adsBoostRemaining += adsBoostBonusTime;
                // Ads time is capped. Example: bonus 1800, max 7200, remaining 6000 gives 7200,
                // not 7800.
                adsBoostRemaining = Mathf.Clamp(adsBoostRemaining, 0, adsBoostMaxDuration);
                AdsBoostRemainingDisplay();
                AdsBoostPopupDisplay();
                BoostCalculate();
                graphic.ShowPopup(false, Graphic.Dialog.Boost);
                Tracking.instance.FB_CompleteAdvertisement("BoostIncome");
            },
            delegate {
                Notify.instance.ShowNotification(Constant.noVideoReward);
                Sound.instance.Play(Constant.notification);
            });
        }
        else {
            Notify.instance.ShowNotification(Constant.noVideoReward);
            Sound.instance.Play(Constant.notification);
        }
    }

    // How long that player will be boosted if watch ads are completed.
    private void AdsBoostPopupDisplay() {
        // who long ads boost remaining.
        int duration = adsBoostMaxDuration - adsBoostRemaining;
        // Shows what one more ad would really add: the room left under the cap, at most one bonus.
        // Example: 7200 - 6000 = 1200.
        duration = Mathf.Clamp(duration, 0, adsBoostBonusTime);
        boostTimeBonus.text = Constant.forAnAdditional + Utilities.ConvertTime(duration);

        // ads boost fill bar.
        float fill = adsBoostRemaining + adsBoostBonusTime;
        // The inner bar previews the time after one more ad as a share of the cap. Example:
        // remaining 3600, bonus 1800, max 7200 give 0.75, so 285 of 380.
        fill = Mathf.Clamp(fill, adsBoostBonusTime, adsBoostMaxDuration);
        fill /= adsBoostMaxDuration;

        // scale bar.
        Vector2 scale = fillBarInner.sizeDelta;
        // The 25 floor keeps a stub of bar visible even at zero.
        scale.x = Mathf.Clamp(380 * fill, 25, 380);
        fillBarInner.sizeDelta = scale; // 25 - 380 default.

        // current boost
        float fill2 = (float)adsBoostRemaining / adsBoostMaxDuration;
        Vector2 scale2 = fillBarOuter.sizeDelta;
        scale2.x = Mathf.Clamp(380 * fill2, 25, 380);
        fillBarOuter.sizeDelta = scale2;
    }

    // remaining 00:00
    private void AdsBoostRemainingDisplay() {
        boostRemaining.text = Utilities.ConvertTime(adsBoostRemaining);
    }




    // called from boostcalculate.
    IEnumerator Boosting() {

        // when call boosting don't call other one again.
        boosting = true;

        // when total boost remaining are larger than 0 mean still have some boost remaining. 
        while (totalBoostRemaining > 0) {

            // counter down for ads boost remaining if first ads boost more than 0 first.
            if (adsBoostRemaining > 0) {
                // Displays are refreshed before the decrement, so they show the value at the start
                // of the second.
                AdsBoostPopupDisplay(); // update
                AdsBoostRemainingDisplay(); // update
                adsBoostRemaining--; // counter down 

                // reset ultil time remaining are 0.
                if (adsBoostRemaining == 0) {
                    boostRemaining.text = Constant.boost;
                }
            }

            // next time for item boost if it was update in game.
            inventoryBoostRemaining.text = Utilities.ConvertTime(totalBoostRemaining);
            totalBoostRemaining--;

            // item boost in list.
            for (int i = 0; i < itemBoost.Count; i++) {
                // Items tick down every second alongside the ads time, whichever of them set
                // totalBoostRemaining.
                itemBoost[i].boostRemaining--; // counter down.
            }

            yield return waitForSeconds; // wait 1 second.

            // if total boost remaining are set to 0 boosting, all we must be remove all item boost from list and refresh by call boostcalulate to refresh infomation.
            if (totalBoostRemaining == 0) {
                // Expired items are dropped only when the total reaches 0. BoostCalculate may set
                // a new total above 0, which keeps this loop running. Meanwhile boosting stays
                // true, so no second coroutine starts.
                itemBoost.RemoveAll(target => target.boostRemaining <= 0); // remove all item with no time remaining.
                BoostCalculate(); // refresh.
            }
        }

        // boosting are finish (total boost are 0).
        boosting = false;
    }


    public void OpenBoostPopup() {
        graphic.ShowPopup(true, Graphic.Dialog.Boost);
    }

    public void CloseBoostPopup() {
        graphic.ShowPopup(false, Graphic.Dialog.Boost);
    }
}
