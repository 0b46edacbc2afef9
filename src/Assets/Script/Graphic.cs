/*
 * Acts as the UI view layer: other code passes values it has already computed, and these methods
 * format them and write them into Text, Image, Button and RectTransform references. Those
 * references are set in the Inspector and grouped into one serializable struct per screen or
 * popup. ShowPopup opens and closes dialogs and keeps a shared overlay, a popup sound and the
 * FlyCam drag lock in step with them. Methods that take a Position send the same kind of update to
 * the Elevator, MineShaft or Warehouse popup through a switch, and Position values with no case
 * are ignored. The class holds no state besides these serialized references.
 */
using TMPro;
using System;
using UnityEngine;
using UnityEngine.UI;

public class Graphic : MonoBehaviour
{
    /// <summary>
    /// Names each dialog ShowPopup can toggle; each value maps to one GameObject in Popup, and Shop
    /// and WorldMap are the only ones that leave the overlay untouched.
    /// </summary>
    [Serializable]
    public enum Dialog
    {
        Shop, Boost, Rating, Setting, Collect, Manager, WorldMap, Elevator, Overview, Warehouse, MineShaft, Inventory, DailyGift
    }

    /// <summary>
    /// Holds the shared backdrop overlay plus one root GameObject per Dialog value; ShowPopup calls
    /// SetActive on these, so each must be assigned before its dialog is toggled.
    /// </summary>
    [Serializable]
    public struct Popup
    {
        public GameObject overlay;
        public GameObject worldMap, shopPopup, boostPopup, ratingPopup, collectPopup, settingPopup, managerPopup, overviewPopup, elevatorPopup, mineShaftPopup, warehousePopup, inventoryPopup, dailyGiftPopup;
    }

    /// <summary>
    /// cash and superCash are written together with the shop's copies by CashDisplay and
    /// SuperCashDisplay.
    /// </summary>
    [Serializable]
    public struct MainScreen
    {
        public Text cash, idleCash, superCash, boostTime;
    }

    /// <summary>
    /// boothOffset is the vertical distance per booth that SetShopBoothPosition uses to scroll
    /// content.
    /// </summary>
    [Serializable]
    public struct ShopPopup
    {
        public float boothOffset;
        public Text cash, superCash;
        public RectTransform content;
    }

    [Serializable]
    public struct BoostPopup
    {
        public Text boostTimeLabel;
        public RectTransform fillInner, fillOuter;
    }

    /// <summary>
    /// The two DoubleIdleCash methods set description and doubleButton to opposite active states,
    /// so only one of them shows after either call.
    /// </summary>
    [Serializable]
    public struct CollectPopup
    {
        public Text offlineCash, offlineTime;
        public GameObject description, doubleButton;
    }

    /// <summary>
    /// normalButton and disableButton are the two sprites that MusicButtonDisplay and
    /// SoundButtonDisplay swap onto musicIcon and soundIcon.
    /// </summary>
    [Serializable]
    public struct SettingPopup
    {
        public Text musicLabel, soundLabel;
        public Image musicIcon, soundIcon;
        public Sprite normalButton, disableButton;
    }

    /// <summary>
    /// CashDisplay keeps this label equal to the main screen cash label.
    /// </summary>
    [Serializable]
    public struct WorldMap
    {
        public Text cash;
    }

    /// <summary>
    /// The three building popups share a layout: level info with a two-bar progress slider, current
    /// stats each paired with an upgrade bonus, and an upgrade button with a handle marking the
    /// chosen step.
    /// </summary>
    [Serializable]
    public struct ElevatorPopup
    {
        //INFOMATION
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner, levelSlideOuter;
        public Text superCashBonusLabel;

        //PROPERTIES
        [Header("Properties")]
        public Text movementSpeed;
        public Text bonusMovementSpeed;
        public Text load, bonusLoad;
        public Text loadingSpeed, bonusLoadingSpeed;
        public Text totalTransportation, bonusTotalTransportation;

        //FEATURES
        [Header("Features")]
        public Text upgradePrice, upgradeLevel;
        public Button upgradeButton;
        public RectTransform upgradeSteps;
        public RectTransform upgradeHandle;
    }

    /// <summary>
    /// Same three sections as ElevatorPopup, with transporter-based stats filled by
    /// WarehousePropertyDisplay.
    /// </summary>
    [Serializable]
    public struct WarehousePopup
    {
        //INFOMATION
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner, levelSlideOuter;
        public Text superCashBonusLabel;

        //PROPERTIES
        [Header("Properties")]
        public Text totalTransportation;
        public Text bonusTotalTransportation;
        public Text transporter;
        public Text bonusTransporter;
        public Text walkingSpeed;
        public Text bonusWalkingSpeed;
        public Text loadPerTransporter;
        public Text bonusloadPerTransporter;
        public Text loadingSpeed;
        public Text bonusLoadingSpeed;

        //FEATURES
        [Header("Features")]
        public Text upgradePrice;
        public Text upgradeLevel;
        public Button upgradeButton;
        public RectTransform upgradeSteps;
        public RectTransform upgradeHandle;
    }

    /// <summary>
    /// Same three sections again, with miner-based stats filled by MineShaftPropertyDisplay.
    /// </summary>
    [Serializable]
    public struct MineShaftPopup
    {
        //INFOMATION
        [Header("Infomation")]
        public Text level;
        public Text nextBoostAtLevel;
        public RectTransform levelSlideInner;
        public RectTransform levelSlideOuter;
        public Text superCashBonusLabel;

        //PROPERTIES
        [Header("Properties")]
        public Text totalExtraction;
        public Text bonusTotalExtraction;
        public Text miners;
        public Text bonusMiners;
        public Text walkingSpeed;
        public Text bonusWalkingSpeed;
        public Text miningSpeed;
        public Text bonusMiningSpeed;
        public Text workerCapacity;
        public Text bonusWorkerCapacity;

        //FEATURES
        [Header("Features")]
        public Text upgradePrice;
        public Text upgradeLevel;
        public Button upgradeButton;
        public RectTransform upgradeSteps;
        public RectTransform upgradeHandle;
    }

    /// <summary>
    /// Camera whose dragging ShowPopup switches off while a dialog is open; it must be assigned,
    /// since every ShowPopup call sets its CanDrag.
    /// </summary>
    [SerializeField] private FlyCam flyCam;
    [SerializeField] private Popup popup;
    [SerializeField] private WorldMap worldMap;
    [SerializeField] private ShopPopup shopPopup;
    [SerializeField] private BoostPopup boostPopup;
    [SerializeField] private MainScreen mainScreen;
    [SerializeField] private SettingPopup settingPopup;
    [SerializeField] private CollectPopup collectPopup;
    [SerializeField] private ElevatorPopup elevatorPopup;
    [SerializeField] private MineShaftPopup mineShaftPopup;
    [SerializeField] private WarehousePopup warehousePopup;

    /// <summary>
    /// Formats the value once and assigns the same string to the world map, main screen and shop
    /// labels through chained assignment, so all three read the same after each call.
    /// </summary>
    public void CashDisplay(double cash)
    {
        this.worldMap.cash.text = this.mainScreen.cash.text = this.shopPopup.cash.text = Utilities.ConvertCash(cash);
    }

    public void IdleCashDisplay(double idleCash)
    {
        // The /s suffix marks a per-second rate.
        this.mainScreen.idleCash.text = Utilities.ConvertCash(idleCash) + "/s";
    }

    /// <summary>
    /// Super cash is a plain integer, shown without ConvertCash formatting, on both the shop and
    /// the main screen.
    /// </summary>
    public void SuperCashDisplay(int superCash)
    {
        this.shopPopup.superCash.text = superCash.ToString();
        this.mainScreen.superCash.text = superCash.ToString();
    }

    /// <summary>
    /// offlineTime is an int passed to ConvertTime and shown beside the formatted offline earnings.
    /// </summary>
    public void OfflineCashDisplay(double offlineCash, int offlineTime)
    {
        this.collectPopup.offlineTime.text = Utilities.ConvertTime(offlineTime);
        this.collectPopup.offlineCash.text = Utilities.ConvertCash(offlineCash);
    }

    /// <summary>
    /// Reverse of DoubleIdleCashRefreshDisplay: description visible, double button hidden.
    /// </summary>
    public void DoubleIdleCashRewardedDisplay()
    {
        this.collectPopup.description.SetActive(true);
        this.collectPopup.doubleButton.SetActive(false);
    }

    /// <summary>
    /// Shows the double button again and hides the description.
    /// </summary>
    public void DoubleIdleCashRefreshDisplay()
    {
        this.collectPopup.description.SetActive(false);
        this.collectPopup.doubleButton.SetActive(true);
    }

    /// <summary>
    /// value true opens the given dialog and false closes it. Each step first checks the current
    /// activeInHierarchy, so a call that matches the present state changes nothing and plays no
    /// sound. The FlyCam drag lock at the end is set on every call, including calls that changed
    /// nothing.
    /// </summary>
    public void ShowPopup(bool value, Dialog dialog)
    {
        // && binds tighter than ||, so this reads: the overlay state differs from value and the
        // dialog is neither Shop nor WorldMap. Shop and WorldMap therefore open and close without
        // the overlay. ShowPopup(true, Boost) with the overlay hidden shows it, and a second such
        // call skips it.
        if (value && !this.popup.overlay.activeInHierarchy && dialog != Dialog.Shop && dialog != Dialog.WorldMap || !value && this.popup.overlay.activeInHierarchy && dialog != Dialog.Shop && dialog != Dialog.WorldMap)
        {
            this.popup.overlay.SetActive(value);
        }

        switch (dialog)
        {
            // Every case repeats one pattern on its own GameObject: it toggles only when the
            // active state differs from value, and plays the Popup sound only on a real toggle.
            case Dialog.Shop:
                if (value && !this.popup.shopPopup.activeInHierarchy || !value && this.popup.shopPopup.activeInHierarchy)
                {
                    this.popup.shopPopup.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
            case Dialog.Boost:
                if (value && !this.popup.boostPopup.activeInHierarchy || !value && this.popup.boostPopup.activeInHierarchy)
                {
                    this.popup.boostPopup.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
            case Dialog.WorldMap:
                if (value && !this.popup.worldMap.activeInHierarchy || !value && this.popup.worldMap.activeInHierarchy)
                {
                    this.popup.worldMap.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
            case Dialog.Rating:
                if (value && !this.popup.ratingPopup.activeInHierarchy || !value && this.popup.ratingPopup.activeInHierarchy)
                {
                    this.popup.ratingPopup.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
            case Dialog.Collect:
                if (value && !this.popup.collectPopup.activeInHierarchy || !value && this.popup.collectPopup.activeInHierarchy)
                {
                    this.popup.collectPopup.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
            case Dialog.Setting:
                if (value && !this.popup.settingPopup.activeInHierarchy || !value && this.popup.settingPopup.activeInHierarchy)
                {
                    this.popup.settingPopup.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
            case Dialog.Manager:
                if (value && !this.popup.managerPopup.activeInHierarchy || !value && this.popup.managerPopup.activeInHierarchy)
                {
                    this.popup.managerPopup.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
            case Dialog.Overview:
                if (value && !this.popup.overviewPopup.activeInHierarchy || !value && this.popup.overviewPopup.activeInHierarchy)
                {
                    this.popup.overviewPopup.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
            case Dialog.Elevator:
                if (value && !this.popup.elevatorPopup.activeInHierarchy || !value && this.popup.elevatorPopup.activeInHierarchy)
                {
                    this.popup.elevatorPopup.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
            case Dialog.MineShaft:
                if (value && !this.popup.mineShaftPopup.activeInHierarchy || !value && this.popup.mineShaftPopup.activeInHierarchy)
                {
                    this.popup.mineShaftPopup.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
            case Dialog.Warehouse:
                if (value && !this.popup.warehousePopup.activeInHierarchy || !value && this.popup.warehousePopup.activeInHierarchy)
                {
                    this.popup.warehousePopup.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
            case Dialog.Inventory:
                if (value && !this.popup.inventoryPopup.activeInHierarchy || !value && this.popup.inventoryPopup.activeInHierarchy)
                {
                    this.popup.inventoryPopup.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
            case Dialog.DailyGift:
                if (value && !this.popup.dailyGiftPopup.activeInHierarchy || !value && this.popup.dailyGiftPopup.activeInHierarchy)
                {
                    this.popup.dailyGiftPopup.SetActive(value);
                    Sound.instance.Play("Popup");
                }
                break;
        }

        // Opening any dialog, Shop included, stops camera dragging, and closing one allows it
        // again. The exception is closing Shop while Inventory is still active, which keeps
        // dragging off. The lock depends only on this dialog and that Inventory check.
        if (dialog == Dialog.Shop && this.popup.inventoryPopup.activeInHierarchy && !value)
            this.flyCam.CanDrag = false;
        else
            this.flyCam.CanDrag = !value;
    }

    /// <summary>
    /// value true shows MUSIC OFF with the disabled sprite, and false shows MUSIC ON with the
    /// normal sprite.
    /// </summary>
    public void MusicButtonDisplay(bool value)
    {
        this.settingPopup.musicLabel.text = !value ? "MUSIC ON" : "MUSIC OFF";
        this.settingPopup.musicIcon.sprite = !value ? this.settingPopup.normalButton : this.settingPopup.disableButton;
    }

    /// <summary>
    /// Same mapping as MusicButtonDisplay, applied to the sound label and icon.
    /// </summary>
    public void SoundButtonDisplay(bool value)
    {
        this.settingPopup.soundLabel.text = !value ? "SOUND ON" : "SOUND OFF";
        this.settingPopup.soundIcon.sprite = !value ? this.settingPopup.normalButton : this.settingPopup.disableButton;
    }

    /// <summary>
    /// Moves the shop content vertically to index times boothOffset and keeps x: boothOffset 400
    /// with index 3 puts it at y 1200, and index 0 puts it at y 0.
    /// </summary>
    public void SetShopBoothPosition(int index)
    {
        this.shopPopup.content.anchoredPosition = new Vector2(this.shopPopup.content.anchoredPosition.x, this.shopPopup.boothOffset * index);
    }

    /// <summary>
    /// Writes the level into the popup chosen by position; level 12 shows Level 12.
    /// </summary>
    public void LevelDisplay(int level, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                this.elevatorPopup.level.text = "Level " + level.ToString();
                break;
            case Position.MineShaft:
                this.mineShaftPopup.level.text = "Level " + level.ToString();
                break;
            case Position.Warehouse:
                this.warehousePopup.level.text = "Level " + level.ToString();
                break;
        }
    }

    /// <summary>
    /// int.MaxValue is the sentinel for no further boost and shows the Boost Maximium text instead
    /// of a level number; LevelSlideDisplay checks the same sentinel.
    /// </summary>
    public void NextBoostAtLevelDisplay(int level, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                this.elevatorPopup.nextBoostAtLevel.text = level == int.MaxValue ? "Boost Maximium" : "Next boost at level " + level.ToString();
                break;
            case Position.MineShaft:
                this.mineShaftPopup.nextBoostAtLevel.text = level == int.MaxValue ? "Boost Maximium" : "Next boost at level " + level.ToString();
                break;
            case Position.Warehouse:
                this.warehousePopup.nextBoostAtLevel.text = level == int.MaxValue ? "Boost Maximium" : "Next boost at level " + level.ToString();
                break;
        }
    }

    /// <summary>
    /// Sizes two bars on a 300-unit scale over the range from last to next. levelSlideOuter uses
    /// current and levelSlideInner uses current plus step. Width is (level − last) / (next − last)
    /// × 300, clamped to 36..300 so a bar never disappears or overflows. Last 25, next 50, current
    /// 30 and step 10 give inner (15/25) × 300 = 180 and outer (5/25) × 300 = 60.
    /// </summary>
    public void LevelSlideDisplay(int current, int next, int last, int step, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                // At the int.MaxValue sentinel both bars are set to full width without dividing.
                if (next == int.MaxValue)
                {
                    this.elevatorPopup.levelSlideInner.sizeDelta = new Vector2(300, this.elevatorPopup.levelSlideInner.sizeDelta.y);
                    this.elevatorPopup.levelSlideOuter.sizeDelta = new Vector2(300, this.elevatorPopup.levelSlideOuter.sizeDelta.y);
                }
                else
                {
                    Vector2 size = this.elevatorPopup.levelSlideInner.sizeDelta;
                    // The cast makes the division floating point; integer division would truncate
                    // to 0 for any level short of next, so the bar would not grow.
                    size.x = ((float)(current + step - last) / (next - last)) * 300f;
                    size.x = Mathf.Clamp(size.x, 36, 300);
                    this.elevatorPopup.levelSlideInner.sizeDelta = size;

                    Vector2 size2 = this.elevatorPopup.levelSlideOuter.sizeDelta;
                    size2.x = ((float)(current - last) / (next - last)) * 300f;
                    size2.x = Mathf.Clamp(size2.x, 36, 300);
                    this.elevatorPopup.levelSlideOuter.sizeDelta = size2;
                }
                break;
            // Same computation as the Elevator case, applied to the MineShaft bars; the Warehouse
            // case below repeats it too.
            case Position.MineShaft:
                if (next == int.MaxValue)
                {
                    this.mineShaftPopup.levelSlideInner.sizeDelta = new Vector2(300, this.mineShaftPopup.levelSlideInner.sizeDelta.y);
                    this.mineShaftPopup.levelSlideOuter.sizeDelta = new Vector2(300, this.mineShaftPopup.levelSlideOuter.sizeDelta.y);
                }
                else
                {
                    Vector2 size = this.mineShaftPopup.levelSlideInner.sizeDelta;
                    size.x = ((float)(current + step - last) / (next - last)) * 300f;
                    size.x = Mathf.Clamp(size.x, 36, 300);
                    this.mineShaftPopup.levelSlideInner.sizeDelta = size;

                    Vector2 size2 = this.mineShaftPopup.levelSlideOuter.sizeDelta;
                    size2.x = ((float)(current - last) / (next - last)) * 300f;
                    size2.x = Mathf.Clamp(size2.x, 36, 300);
                    this.mineShaftPopup.levelSlideOuter.sizeDelta = size2;
                }
                break;
            case Position.Warehouse:
                if (next == int.MaxValue)
                {
                    this.warehousePopup.levelSlideInner.sizeDelta = new Vector2(300, this.warehousePopup.levelSlideInner.sizeDelta.y);
                    this.warehousePopup.levelSlideOuter.sizeDelta = new Vector2(300, this.warehousePopup.levelSlideOuter.sizeDelta.y);
                }
                else
                {
                    Vector2 size = this.warehousePopup.levelSlideInner.sizeDelta;
                    size.x = ((float)(current + step - last) / (next - last)) * 300f;
                    size.x = Mathf.Clamp(size.x, 36, 300);
                    this.warehousePopup.levelSlideInner.sizeDelta = size;

                    Vector2 size2 = this.warehousePopup.levelSlideOuter.sizeDelta;
                    size2.x = ((float)(current - last) / (next - last)) * 300f;
                    size2.x = Mathf.Clamp(size2.x, 36, 300);
                    this.warehousePopup.levelSlideOuter.sizeDelta = size2;
                }
                break;
        }
    }

    /// <summary>
    /// price arrives already formatted as a string and is written unchanged.
    /// </summary>
    public void UpgradePriceDisplay(string price, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                this.elevatorPopup.upgradePrice.text = price;
                break;
            case Position.MineShaft:
                this.mineShaftPopup.upgradePrice.text = price;
                break;
            case Position.Warehouse:
                this.warehousePopup.upgradePrice.text = price;
                break;
        }
    }

    /// <summary>
    /// Only sets the Button's interactable flag; the button stays visible when upgrade is false.
    /// </summary>
    public void UpgradeButtonDisplay(bool upgrade, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                this.elevatorPopup.upgradeButton.interactable = upgrade;
                break;
            case Position.MineShaft:
                this.mineShaftPopup.upgradeButton.interactable = upgrade;
                break;
            case Position.Warehouse:
                this.warehousePopup.upgradeButton.interactable = upgrade;
                break;
        }
    }

    /// <summary>
    /// Shows the step multiplier; level 10 gives x10 Level.
    /// </summary>
    public void UpgradeLevelDisplay(int level, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                this.elevatorPopup.upgradeLevel.text = "x" + level.ToString() + " Level";
                break;
            case Position.MineShaft:
                this.mineShaftPopup.upgradeLevel.text = "x" + level.ToString() + " Level";
                break;
            case Position.Warehouse:
                this.warehousePopup.upgradeLevel.text = "x" + level.ToString() + " Level";
                break;
        }
    }

    /// <summary>
    /// Maps step to a child slot of upgradeSteps: 1 goes to 0, 10 to 1, 50 to 2, and any other
    /// value, such as 100, to 3. upgradeSteps therefore needs at least four children, or GetChild
    /// throws.
    /// </summary>
    public void UpgradeStepDisplay(int step, Position position)
    {
        int index = 0;
        switch (step)
        {
            case 1: index = 0; break;
            case 10: index = 1; break;
            case 50: index = 2; break;
            default: index = 3; break;
        }

        switch (position)
        {
            case Position.Elevator:
                // Reparenting moves the handle under the chosen slot. Zeroing localPosition
                // centres it on that slot's pivot, and SetAsFirstSibling puts it first in the
                // slot's child order, so UI draws it behind the slot's other children.
                this.elevatorPopup.upgradeHandle.SetParent(this.elevatorPopup.upgradeSteps.GetChild(index));
                this.elevatorPopup.upgradeHandle.localPosition = Vector3.zero;
                this.elevatorPopup.upgradeHandle.SetAsFirstSibling();
                break;
            case Position.MineShaft:
                this.mineShaftPopup.upgradeHandle.SetParent(this.mineShaftPopup.upgradeSteps.GetChild(index));
                this.mineShaftPopup.upgradeHandle.localPosition = Vector3.zero;
                this.mineShaftPopup.upgradeHandle.SetAsFirstSibling();
                break;
            case Position.Warehouse:
                this.warehousePopup.upgradeHandle.SetParent(this.warehousePopup.upgradeSteps.GetChild(index));
                this.warehousePopup.upgradeHandle.localPosition = Vector3.zero;
                this.warehousePopup.upgradeHandle.SetAsFirstSibling();
                break;
        }
    }

    /// <summary>
    /// Hides the label for 0 and shows it for any other value, negatives included; the +N text is
    /// written either way.
    /// </summary>
    public void BonusSuperCashDisplay(int value, Position position)
    {
        switch (position)
        {
            case Position.Elevator:
                this.elevatorPopup.superCashBonusLabel.gameObject.SetActive(value == 0 ? false : true);
                this.elevatorPopup.superCashBonusLabel.text = "+" + value.ToString();
                break;
            case Position.Warehouse:
                this.warehousePopup.superCashBonusLabel.gameObject.SetActive(value == 0 ? false : true);
                this.warehousePopup.superCashBonusLabel.text = "+" + value.ToString();
                break;
            case Position.MineShaft:
                this.mineShaftPopup.superCashBonusLabel.gameObject.SetActive(value == 0 ? false : true);
                this.mineShaftPopup.superCashBonusLabel.text = "+" + value.ToString();
                break;
        }
    }

    /// <summary>
    /// Each stat appears twice, as the current value and as a + delta to the upgraded value, worked
    /// out here by subtraction. Per-second stats get a /s suffix, amounts go through ConvertCash,
    /// and counts and walking speed use plain ToString.
    /// </summary>
    public void WarehousePropertyDisplay(Warehouse.Properties current, Warehouse.Properties upgrade)
    {
        this.warehousePopup.loadingSpeed.text = Utilities.ConvertCash(current.loadingSpeed) + "/s";
        this.warehousePopup.bonusLoadingSpeed.text = "+" + Utilities.ConvertCash(upgrade.loadingSpeed - current.loadingSpeed);
        this.warehousePopup.loadPerTransporter.text = Utilities.ConvertCash(current.loadPerTransporter);
        this.warehousePopup.bonusloadPerTransporter.text = "+" + Utilities.ConvertCash(upgrade.loadPerTransporter - current.loadPerTransporter);
        this.warehousePopup.walkingSpeed.text = current.walkingSpeed.ToString();
        this.warehousePopup.bonusWalkingSpeed.text = "+" + (upgrade.walkingSpeed - current.walkingSpeed).ToString();
        this.warehousePopup.transporter.text = current.transporter.ToString();
        this.warehousePopup.bonusTransporter.text = "+" + (upgrade.transporter - current.transporter).ToString();
        this.warehousePopup.totalTransportation.text = Utilities.ConvertCash(current.totalTransportation) + "/s";
        this.warehousePopup.bonusTotalTransportation.text = "+" + Utilities.ConvertCash(upgrade.totalTransportation - current.totalTransportation);
    }

    public void ElevatorPropertyDisplay(Elevator.Properties current, Elevator.Properties upgrade)
    {
        this.elevatorPopup.load.text = Utilities.ConvertCash(current.load);
        this.elevatorPopup.bonusLoad.text = "+" + Utilities.ConvertCash(upgrade.load - current.load);
        this.elevatorPopup.movementSpeed.text = current.movementSpeed.ToString();
        // Rounds the speed delta to two decimal places; the current movementSpeed on the line
        // above is shown without rounding.
        this.elevatorPopup.bonusMovementSpeed.text = "+" + Math.Round((upgrade.movementSpeed - current.movementSpeed), 2);
        this.elevatorPopup.loadingSpeed.text = Utilities.ConvertCash(current.loadingSpeed) + "/s";
        this.elevatorPopup.bonusLoadingSpeed.text = "+" + Utilities.ConvertCash(upgrade.loadingSpeed - current.loadingSpeed);
        this.elevatorPopup.totalTransportation.text = Utilities.ConvertCash(current.totalTransportation) + "/s";
        this.elevatorPopup.bonusTotalTransportation.text = "+" + Utilities.ConvertCash(upgrade.totalTransportation - current.totalTransportation);
    }

    /// <summary>
    /// Same current-plus-delta pattern for the mine shaft: totalExtraction and miningSpeed are
    /// per-second rates, and workerCapacity is formatted as an amount.
    /// </summary>
    public void MineShaftPropertyDisplay(MineShaft.Properties current, MineShaft.Properties upgrade)
    {
        this.mineShaftPopup.totalExtraction.text = Utilities.ConvertCash(current.totalExtraction) + "/s";
        this.mineShaftPopup.bonusTotalExtraction.text = "+" + Utilities.ConvertCash(upgrade.totalExtraction - current.totalExtraction);
        this.mineShaftPopup.miners.text = current.miners.ToString();
        this.mineShaftPopup.bonusMiners.text = "+" + (upgrade.miners - current.miners).ToString();
        this.mineShaftPopup.walkingSpeed.text = current.walkingSpeed.ToString();
        this.mineShaftPopup.bonusWalkingSpeed.text = "+" + (upgrade.walkingSpeed - current.walkingSpeed).ToString();
        this.mineShaftPopup.miningSpeed.text = Utilities.ConvertCash(current.miningSpeed) + "/s";
        this.mineShaftPopup.bonusMiningSpeed.text = "+" + Utilities.ConvertCash(upgrade.miningSpeed - current.miningSpeed);
        this.mineShaftPopup.workerCapacity.text = Utilities.ConvertCash(current.workerCapacity);
        this.mineShaftPopup.bonusWorkerCapacity.text = "+" + Utilities.ConvertCash(upgrade.workerCapacity - current.workerCapacity);
    }
}
