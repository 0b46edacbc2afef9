/*
 * Controls a barrier that blocks progress until it is bought and waited out. A locked fence shows
 * its cash price and duration. Paying sets process, and the Process coroutine counts remaining
 * down once per second. When remaining reaches 0, Unlock shows the unlock button, and pressing it
 * calls controller.UnlockFence. The countdown can be cut by a rewarded ad, which subtracts
 * reduced, or skipped by paying super cash in proportion to the time left.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class Fence : MonoBehaviour
{
    /// <summary>
    /// The full bar size is captured at Initialize; its width stands for 100%, and its height is
    /// the minimum width used in Display.
    /// </summary>
    float fillBarWidth;
    float fillBarHeight;
    Controller controller;
    Properties properties;
    WaitForSeconds waitForSeconds;
    [SerializeField]
    GameObject content;
    [SerializeField]
    GameObject description;
    [SerializeField]
    GameObject unlockLayout;
    [SerializeField]
    GameObject processLayout;
    [SerializeField]
    GUIButton unlockButton;
    [SerializeField]
    TextMeshPro durationLabel;
    [SerializeField]
    TextMeshPro cashPriceLabel;
    [SerializeField]
    TextMeshPro processTimeLabel;
    [SerializeField]
    TextMeshPro reducedTimeLabel;
    [SerializeField]
    TextMeshPro superCashPriceLabel;
    [SerializeField]
    SpriteRenderer processFillBar;

    public Properties Property { get { return properties; } set { properties = value; } }

    public void CanUnlock(bool value) {
        unlockButton.Interactable(value);
    }
    public void Initialize(Controller controller) {
        this.controller = controller;
        content.SetActive(true);
        fillBarWidth = processFillBar.size.x;
        fillBarHeight = processFillBar.size.y;
        waitForSeconds = new WaitForSeconds(1.0f);
        // A saved countdown resumes from its stored remaining value, with no offline catch-up
        // here.
        if (properties.process) {
            unlockButton.gameObject.SetActive(false);
            processLayout.SetActive(true);
            StartCoroutine(Process());
        }
        else if (properties.locked) {
            durationLabel.text = Utilities.ConvertTime(properties.duration);
            cashPriceLabel.text = Utilities.ConvertCash(properties.cashPrice);
            unlockLayout.SetActive(true);
        }
    }
    void ReduceTimeProcess() {
        // Clamps at 0: remaining 100 with reduced 300 gives 0, which stops the countdown coroutine
        // and makes the fence ready immediately.
        properties.remaining = properties.remaining < properties.reduced ? 0 : properties.remaining - properties.reduced;
        if (properties.remaining == 0) {
            StopAllCoroutines();
            Unlock();
        }
        else {
            Display();
        }
    }
    /// <summary>
    /// Handles two presses. In the locked state it charges cashPrice and starts the countdown.
    /// After the countdown, with process still true and remaining 0, it sets unlock and notifies
    /// the controller. Affordability is gated outside through CanUnlock.
    /// </summary>
    public void UnlockFence() {
        if (properties.process) {
            if (properties.remaining == 0) {
                properties.unlock = true;
                controller.UnlockFence();
                Sound.instance.Play("Explosion");
            }
        }
        else if (properties.locked) {
            unlockLayout.SetActive(false);
            unlockButton.gameObject.SetActive(false);
            controller.SetCash(-properties.cashPrice);
            properties.process = true;
            processLayout.SetActive(true);
            StartCoroutine(Process());
        }
    }
    public void WatchAdsToReduceProcessTime() {
        if (MyAdvertisement.instance.IsReady()) {
            MyAdvertisement.instance.ShowReward(() => {
                ReduceTimeProcess();
                Tracking.instance.FB_CompleteAdvertisement("RemoveBarrier");
            },
            () => {
                Notify.instance.ShowNotification("No video rewarded.");
                Sound.instance.Play("Notification");
            });
        }
        else {
            Notify.instance.ShowNotification("No video rewarded."); 
            Sound.instance.Play("Notification");
        }
    }
    public void UnlockFenceWithSuperCash() {
        int supercash = controller.GetSuperCash;
        // The price scales with the fraction left and is rounded up: superCashPrice 20 with 100 of
        // 600 s left gives 3.33, which rounds to 4.
        float percentage = (float)properties.remaining / properties.duration;
        int superCashPrice = Mathf.CeilToInt(properties.superCashPrice * percentage);
        if (superCashPrice > supercash) {
            Notify.instance.ShowNotification("Not enough super cash.");
            Sound.instance.Play("Notification");
        }
        else {
            controller.SetSuperCash(-superCashPrice);
            StopAllCoroutines();
            Unlock();
            Tracking.instance.FB_CashItem("UnlockBarrier", superCashPrice.ToString());
        }
    } 
    /// <summary>
    /// process stays true, so the next UnlockFence press takes its first branch and completes the
    /// unlock.
    /// </summary>
    void Unlock() {
        properties.remaining = 0;
        unlockButton.gameObject.SetActive(true);
        processLayout.SetActive(false);
        description.SetActive(true);
        CanUnlock(true);
    }
    void Display() {
        float percentage = 0.0f;
        Vector2 size = Vector2.zero;
        processTimeLabel.text = Utilities.ConvertTime(properties.remaining);
        size = processFillBar.size;
        percentage = (float)properties.remaining / properties.duration;
        size.x = percentage * fillBarWidth;
        // Keeps the bar at least as wide as it is tall: width 4 and height 0.5 at 5% gives 0.2,
        // which is clamped to 0.5.
        size.x = Mathf.Clamp(size.x, fillBarHeight, fillBarWidth);
        processFillBar.size = size;
        // Uses the same formula as UnlockFenceWithSuperCash, so the label matches the charge.
        superCashPriceLabel.text = Mathf.CeilToInt(properties.superCashPrice * percentage).ToString();
    }
    IEnumerator Process() {
        reducedTimeLabel.text = "-" + Utilities.ConvertTime(properties.reduced);
        superCashPriceLabel.text = properties.superCashPrice.ToString();
        while (properties.remaining > 0) {
            Display();
            yield return waitForSeconds;
            // Decrements only while positive, so remaining never goes below zero.
            if (properties.remaining > 0) {
                --properties.remaining;
            }
        }
        Unlock();
    }

    [System.Serializable]
    public struct Properties
    {
        public bool unlock;
        public bool locked;
        public bool process;
        /// <summary>
        /// Seconds removed per watched ad.
        /// </summary>
        public int reduced;
        public int duration;
        public int remaining;
        public int superCashPrice;
        public double cashPrice;
    }
}
