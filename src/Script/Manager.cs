/*
 * Runs the manager hiring, assignment, selling and overview popups, and is reached by other
 * scripts through the static instance set in Awake. One of three ManagerPropertyDisplay overloads
 * records which target is shown (a mine shaft, the elevator or the warehouse). HireManager, Assign
 * and Unassign then act on that target, and CloseManagerPopup returns the pooled list items and
 * clears the record. Selling is two steps: SellConfirm stores the profile and its item, then Sell
 * (directly or after a rewarded ad) pays out, and CloseConfirm clears them. OverviewDisplay builds
 * one row per worksite, and ActiveAllManager fires every manager that is ready.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Manager : MonoBehaviour
{
    public static Manager instance = null;

    [SerializeField] private Graphic graphic;
    [SerializeField] private Elevator elevator;
    [SerializeField] private Warehouse warehouse;

    [SerializeField] private Text hirePriceLabel;
    [SerializeField] private Text totalExtractionLabel;
    [SerializeField] private Button hireButton;
    [SerializeField] private Button activeButton;

    [SerializeField] private GameObject overlay;
    [SerializeField] private GameObject iconNotify;
    [SerializeField] private GameObject profileItem;
    [SerializeField] private GameObject confirmPopup;
    [SerializeField] private GameObject overviewItem;

    [SerializeField] private RectTransform assignContent;
    [SerializeField] private RectTransform unassignContent;
    [SerializeField] private RectTransform profileItemPool;
    [SerializeField] private RectTransform overviewContent;

    [SerializeField] private Confirm confirm;
    [SerializeField] private SkillSprite[] skillSprite;
    [SerializeField] private ManagerAvatar[] managerAvatar;

    /// <summary>
    /// Running count of active managers, changed only through ActiveManager, which keeps it at zero
    /// or above and drives iconNotify from it.
    /// </summary>
    private int activeManager;
    /// <summary>
    /// Set by SellConfirm and read by Sell, then nulled by CloseConfirm, so Sell only works between
    /// a SellConfirm call and the closing of the popup.
    /// </summary>
    private Profile targetSell;
    private GameObject targetItem;
    /// <summary>
    /// Scratch list of unassigned profiles for the open popup, replaced on each display call.
    /// </summary>
    private List<Profile> cache;
    private List<Profile> profiles;
    /// <summary>
    /// Every ProfileItem ever created. An inactive entry counts as free and is the first one
    /// CreateProfile reuses.
    /// </summary>
    private List<GameObject> pools;
    private List<OverviewItem> overviews;
    private List<MineShaft> mineShafts;
    /// <summary>
    /// Set only by the mine shaft display and nulled on close. The MineShaft branches of
    /// HireManager, Assign and Unassign depend on it being set.
    /// </summary>
    private MineShaft targetMineShaft;

    /// <summary>
    /// A display overload sets one of these flags and CloseManagerPopup clears all three.
    /// HireManager runs its branch for each flag that is set.
    /// </summary>
    private bool elevatorManagerDisplay;
    private bool mineShaftManagerDisplay;
    private bool warehouseManagerDisplay;

    /// <summary>
    /// Widgets of the sell popup, plus a border sprite and a label colour for each experience tier.
    /// </summary>
    [Serializable]
    public struct Confirm
    {
        public Text price;
        public Text duration;
        public Text effective;
        public Text experience;
        public Image skillIcon;
        public Image managerImage;
        public Image managerAvatar;        
        public Sprite juniorManagerBorder;
        public Sprite seniorManagerBorder;
        public Sprite executiveManagerBorder;

        public Color juniorExperienceLabel;
        public Color seniorExperienceLabel;
        public Color executiveExperienceLabel;
    }

    [Serializable]
    public struct SkillSprite
    {
        public Skill skill;
        public Sprite enabled;
        public Sprite disable;
    }

    [Serializable]
    public struct ManagerAvatar
    {
        public Sprite avatar;
        public Experience experience;
    }

    public bool ElevatorManagerDisplay
    {
        get { return elevatorManagerDisplay; }
    }

    public bool MineShaftManagerDisplay
    {
        get { return mineShaftManagerDisplay; }
    }

    public bool WarehouseManagerDisplay
    {
        get { return warehouseManagerDisplay; }
    }

    /// <summary>
    /// Every hired manager. Awake does not create this list, so it must be set through this setter
    /// before a display, hire or sell call uses it.
    /// </summary>
    public List<Profile> Profiles
    {
        get { return profiles; }
        set { profiles = value; }
    }

    private void Awake()
    {
        instance = this;
        cache = new List<Profile>();
        pools = new List<GameObject>();
        overviews = new List<OverviewItem>();
        mineShafts = new List<MineShaft>();
    }

    /// <summary>
    /// Array.Find on a struct array returns a default entry when nothing matches, so an unlisted
    /// skill yields a null sprite instead of an exception.
    /// </summary>
    public Sprite GetSkillSprite(Skill skill, bool enabled)
    {
        var result = Array.Find(skillSprite, target => target.skill == skill);
        return enabled ? result.enabled : result.disable;
    }

    /// <summary>
    /// Same lookup by experience tier. An unlisted tier returns a null avatar.
    /// </summary>
    public Sprite GetManagerAvatar(Experience experience)
    {
        var result = Array.Find(managerAvatar, target => target.experience == experience);
        return result.avatar;
    }

    /// <summary>
    /// Shows the shaft's assigned manager in assignContent, then every unassigned MineShaft profile
    /// in unassignContent. It refreshes the hire button through Controller and opens the Manager
    /// dialog. It also records the shaft for later calls.
    /// </summary>
    public void ManagerPropertyDisplay(MineShaft mineShaft)
    {
        targetMineShaft = mineShaft;
        mineShaftManagerDisplay = true;

        if (mineShaft.Profiles != null)
            CreateProfile(assignContent.transform, mineShaft.Profiles);

        cache.Clear();
        // FindAll returns a new list. For example, profiles of (Elevator, unassigned), (MineShaft,
        // unassigned) and (MineShaft, assigned) give one item here.
        cache = profiles.FindAll(target => target.position == Position.MineShaft && !target.assign);

        if (cache.Count > 0)
        {
            for (var i = 0; i < cache.Count; i++)
                CreateProfile(unassignContent.transform, cache[i]);
        }

        Controller.instance.CheckHireManager();
        graphic.ShowPopup(true, Graphic.Dialog.Manager);
    }

    /// <summary>
    /// Elevator version of the display. It keeps no target, because the elevator is a serialized
    /// field.
    /// </summary>
    public void ManagerPropertyDisplay(Elevator elevator)
    {
        elevatorManagerDisplay = true;

        if (elevator.Profiles != null)
            CreateProfile(assignContent.transform, elevator.Profiles);

        cache.Clear();
        cache = profiles.FindAll(target => target.position == Position.Elevator && !target.assign);

        if (cache.Count > 0)
        {
            for (var i = 0; i < cache.Count; i++)
                CreateProfile(unassignContent.transform, cache[i]);
        }

        Controller.instance.CheckHireManager();
        graphic.ShowPopup(true, Graphic.Dialog.Manager);
    }

    /// <summary>
    /// Warehouse version, following the same steps.
    /// </summary>
    public void ManagerPropertyDisplay(Warehouse warehouse)
    {
        warehouseManagerDisplay = true;

        if (warehouse.Profiles != null)
            CreateProfile(assignContent.transform, warehouse.Profiles);

        cache.Clear();
        cache = profiles.FindAll(target => target.position == Position.Warehouse && !target.assign);

        if(cache.Count > 0)
        {
            for (var i = 0; i < cache.Count; i++)
                CreateProfile(unassignContent.transform, cache[i]);
        }

        Controller.instance.CheckHireManager();
        graphic.ShowPopup(true, Graphic.Dialog.Manager);
    }

    /// <summary>
    /// Gets a new profile from Controller for each open target. If the target has no manager, the
    /// profile is assigned at once and shown as assigned. Otherwise it is listed as unassigned.
    /// Either way it joins profiles, and idle cash is recalculated.
    /// </summary>
    public void HireManager()
    {
        if (mineShaftManagerDisplay)
        {
            var result = Controller.instance.GetManagerProfile(Position.MineShaft);

            if (targetMineShaft.Profiles == null)
            {
                result.assign = true;
                // The floor records which shaft the manager belongs to.
                result.floor = targetMineShaft.Property.floor;

                CreateProfile(assignContent.transform, result);
                targetMineShaft.Profiles = result;
                targetMineShaft.ManagerAssign();
            }
            else
                CreateProfile(unassignContent.transform, result);

            profiles.Add(result);
        }

        if (elevatorManagerDisplay)
        {
            var result = Controller.instance.GetManagerProfile(Position.Elevator);

            if (elevator.Profiles == null)
            {
                result.assign = true;
                CreateProfile(assignContent.transform, result);
                elevator.Profiles = result;
                elevator.ManagerAssign();
            }
            else
                CreateProfile(unassignContent.transform, result);

            profiles.Add(result);
        }

        if (warehouseManagerDisplay)
        {
            var result = Controller.instance.GetManagerProfile(Position.Warehouse);

            if (warehouse.Profiles == null)
            {
                result.assign = true;
                CreateProfile(assignContent.transform, result);
                warehouse.Profiles = result;
                warehouse.ManagerAssign();
            }
            else
                CreateProfile(unassignContent.transform, result);

            profiles.Add(result);
        }

        Controller.instance.UpdateIdleCash();
        Sound.instance.Play("Paper");
    }

    /// <summary>
    /// Enables the hire button only when canHire is true and shows the price in cash format.
    /// </summary>
    public void UpdateHireManager(double price, bool canHire)
    {
        hireButton.interactable = canHire;
        hirePriceLabel.text = Utilities.ConvertCash(price);
    }

    /// <summary>
    /// An empty slot takes the profile directly and gets its skill callback. An occupied slot first
    /// has its current holder unassigned, then takes the new profile.
    /// </summary>
    public void Assign(Profile profile, Position position)
    {
        switch(position)
        {
            case Position.MineShaft:
                if (targetMineShaft.Profiles == null)
                {
                    profile.floor = targetMineShaft.Property.floor;
                    CreateProfile(assignContent.transform, profile);
                    profile.skillAction = () => { targetMineShaft.ManagerSkill(); };
                    targetMineShaft.Profiles = profile;
                    targetMineShaft.ManagerAssign();
                    Controller.instance.UpdateIdleCash();
                }
                else
                {
                    profile.floor = targetMineShaft.Property.floor;
                    // The current holder's item is child 0, because CreateProfile makes every new
                    // item the first sibling. Its ProfileItem.Unassign runs before the new profile
                    // is placed.
                    assignContent.GetChild(0).GetComponent<ProfileItem>().Unassign();
                    CreateProfile(assignContent.transform, profile);
                    targetMineShaft.Profiles = profile;
                    targetMineShaft.ManagerAssign();
                }
                break;

            case Position.Elevator:
                if (elevator.Profiles == null)
                {
                    CreateProfile(assignContent.transform, profile);
                    profile.skillAction = () => { elevator.ManagerSkill(); };
                    elevator.Profiles = profile;
                    elevator.ManagerAssign();
                    Controller.instance.UpdateIdleCash();
                }
                else
                {
                    assignContent.GetChild(0).GetComponent<ProfileItem>().Unassign();
                    CreateProfile(assignContent.transform, profile);
                    elevator.Profiles = profile;
                    elevator.ManagerAssign();
                }
                break;

            case Position.Warehouse:
                if (warehouse.Profiles == null)
                {
                    CreateProfile(assignContent.transform, profile);
                    warehouse.Profiles = profile;
                    warehouse.ManagerAssign();
                    Controller.instance.UpdateIdleCash();
                }
                else
                {
                    assignContent.GetChild(0).GetComponent<ProfileItem>().Unassign();
                    CreateProfile(assignContent.transform, profile);
                    warehouse.Profiles = profile;
                    warehouse.ManagerAssign();
                }
                break;
        }

        Controller.instance.UpdateIdleCash();
    }

    /// <summary>
    /// Tells the target for this position to drop its manager, then lists the profile under
    /// unassigned again and recalculates idle cash.
    /// </summary>
    public void Unassign(Profile profile, Position position)
    {
        if (position == Position.Elevator)
            elevator.ManagerUnassign();

        if (position == Position.Warehouse)
            warehouse.ManagerUnassign();

        if (position == Position.MineShaft)
            targetMineShaft.ManagerUnassign();

        CreateProfile(unassignContent.transform, profile);
        Controller.instance.UpdateIdleCash();
    }

    /// <summary>
    /// Fills the sell popup from the profile and keeps the profile and its list item for Sell, then
    /// shows the overlay and the popup.
    /// </summary>
    public void SellConfirm(Profile profile, GameObject profileItem)
    {
        targetSell = profile;
        targetItem = profileItem;

        confirm.duration.text = "Duration: " + Utilities.ConvertTime(targetSell.maintain);

        switch (targetSell.skill)
        {
            // UpgradeCost reads as a percent cut and every other skill as a multiplier, so
            // effective 2 with MiningSpeed shows "x2 Mining Speed".
            case Skill.UpgradeCost: confirm.effective.text = "-" + profile.effective.ToString() + "% Upgrade Cost"; break;
            case Skill.MiningSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Mining Speed"; break;
            case Skill.LoadingSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Loading Speed"; break;
            case Skill.WalkingSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Walking Speed"; break;
            case Skill.MovementSpeed: confirm.effective.text = "x" + profile.effective.ToString() + " Movement Speed"; break;
            case Skill.LoadExpansion: confirm.effective.text = "x" + profile.effective.ToString() + " Load Expansion"; break;
        }

        switch(profile.experience)
        {
            case Experience.Junior:
                confirm.managerImage.sprite = confirm.juniorManagerBorder;
                confirm.experience.color = confirm.juniorExperienceLabel;
                break;

            case Experience.Senior:
                confirm.managerImage.sprite = confirm.seniorManagerBorder;
                confirm.experience.color = confirm.seniorExperienceLabel;
                break;

            case Experience.Executive:
                confirm.managerImage.sprite = confirm.executiveManagerBorder;
                confirm.experience.color = confirm.executiveExperienceLabel;
                break;
        }

        confirm.managerAvatar.sprite = GetManagerAvatar(profile.experience);
        // Shows the tier's enum name, such as "Senior".
        confirm.experience.text = Enum.GetName(typeof(Experience), targetSell.experience);
        confirm.price.text = Utilities.ConvertCash(targetSell.price);
        confirm.skillIcon.sprite = instance.GetSkillSprite(targetSell.skill, true);
        // Resizes the icon to the pixel size of the sprite just set.
        confirm.skillIcon.SetNativeSize();

        overlay.SetActive(true);
        confirmPopup.SetActive(true);
    }

    /// <summary>
    /// A finished ad sells at factor 1, which is the full price. A failed or unavailable ad only
    /// shows a notice.
    /// </summary>
    public void WatchAdsToSellFullPrice()
    {
        if (MyAdvertisement.instance.IsReady())
        {
            MyAdvertisement.instance.ShowReward
            (
                () =>
                {
                    Sell(1);
                    Tracking.instance.FB_CompleteAdvertisement("SellManager");
                },
                () =>
                {
                    Notify.instance.ShowNotification("No video rewarded.");
                    Sound.instance.Play("Notification");
                }
            );
        }
        else
        {
            Notify.instance.ShowNotification("No video rewarded.");
            Sound.instance.Play("Notification");
        }
    }

    /// <summary>
    /// Pays price divided by factor, rounded with Math.Round's default to-even rule. For example,
    /// price 1249 and factor 2 give 624.5, which rounds to 624.
    /// </summary>
    public void Sell(int factor)
    {
        var money = System.Math.Round(targetSell.price / factor);
        Controller.instance.SetCash(money);

        profiles.Remove(targetSell);
        // Deactivating the item marks it free for reuse in pools.
        targetItem.SetActive(false);
        CloseConfirm();

        Notify.instance.ShowNotification("Manager sold for " + Utilities.ConvertCash(money) + " cash");
        Sound.instance.Play("Rewarded");
    }

    public void CloseConfirm()
    {
        targetSell = null;
        targetItem = null;

        overlay.SetActive(false);
        confirmPopup.SetActive(false);
    }

    /// <summary>
    /// Reuses the first inactive pooled item, reparenting it, or creates a new one and adds it to
    /// the pool. Then it binds the profile to it.
    /// </summary>
    private void CreateProfile(Transform parent, Profile profile)
    {
        var result = pools.Find(target => target.activeSelf == false);

        if (result != null)
        {
            result.SetActive(true);
            result.GetComponent<RectTransform>().SetParent(parent);
        }
        else
        {
            result = Instantiate(profileItem, parent);
            pools.Add(result);
        }

        // The newest item goes to the top of its list, which is why Assign finds the assigned item
        // at child 0.
        result.transform.SetAsFirstSibling();
        result.GetComponent<ProfileItem>().Initialize(profile);
    }

    /// <summary>
    /// Moves every pooled item back under profileItemPool and deactivates it, so all are free for
    /// the next popup. Then it clears the target record and the display flags.
    /// </summary>
    public void CloseManagerPopup()
    {
        for (var i = 0; i < pools.Count; i++)
        {
            pools[i].GetComponent<RectTransform>().SetParent(profileItemPool);
            pools[i].SetActive(false);
        }

        if (mineShaftManagerDisplay)
        {
            targetMineShaft = null;
            mineShaftManagerDisplay = false;
        }

        if (elevatorManagerDisplay)
            elevatorManagerDisplay = false;

        if (warehouseManagerDisplay)
            warehouseManagerDisplay = false;

        graphic.ShowPopup(false, Graphic.Dialog.Manager);
    }

    /// <summary>
    /// Adds a row for the elevator, the warehouse and each shaft. A manager counts as ready when it
    /// exists with cooldownRemaining and maintainRemaining both 0.
    /// </summary>
    public void OverviewDisplay()
    {
        var readyManagers = 0;
        GameObject item = null;
        var totalExtraction = 0D;

        item = Instantiate(overviewItem, overviewContent);
        overviews.Add(item.GetComponent<OverviewItem>());
        overviews[overviews.Count - 1].Initialize(elevator.Profiles, Position.Elevator, elevator.Property.totalTransportation, elevator.Property.level);
        if (elevator.Profiles != null && elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0) readyManagers++;

        item = Instantiate(overviewItem, overviewContent);
        overviews.Add(item.GetComponent<OverviewItem>());
        overviews[overviews.Count - 1].Initialize(warehouse.Profiles, Position.Warehouse, warehouse.Property.totalTransportation, warehouse.Property.level);
        if (warehouse.Profiles != null && warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0) readyManagers++;

        // Refreshes the shaft list from Controller, and ActiveAllManager later iterates this same
        // list.
        mineShafts = Controller.instance.MineShafts;

        for (var i = 0; i < mineShafts.Count; i++)
        {
            item = Instantiate(overviewItem, overviewContent);
            overviews.Add(item.GetComponent<OverviewItem>());
            overviews[overviews.Count - 1].Initialize(mineShafts[i].Profiles, Position.MineShaft, mineShafts[i].Property.totalExtraction, mineShafts[i].Property.level);

            if (mineShafts[i].Profiles != null && mineShafts[i].Profiles.cooldownRemaining == 0 && mineShafts[i].Profiles.maintainRemaining == 0) readyManagers++;
            // Only shafts add to the total, shown per second. For example, shafts at 3 and 4.5
            // show 7.5/s after cash formatting.
            totalExtraction += mineShafts[i].Property.totalExtraction;
        }

        totalExtractionLabel.text = Utilities.ConvertCash(totalExtraction) + "/s";
        // The activate button is enabled only when at least one manager is ready.
        activeButton.interactable = readyManagers > 0;
        graphic.ShowPopup(true, Graphic.Dialog.Overview);
    }

    /// <summary>
    /// Disables the button, calls Active on every overview row, and runs the skill of each target
    /// that passes the same readiness test used in OverviewDisplay.
    /// </summary>
    public void ActiveAllManager()
    {
        activeButton.interactable = false;

        for (var i = 0; i < overviews.Count; i++)
            overviews[i].Active();

        if (elevator.Profiles != null && elevator.Profiles.cooldownRemaining == 0 && elevator.Profiles.maintainRemaining == 0)
            elevator.ManagerSkill();

        if (warehouse.Profiles != null && warehouse.Profiles.cooldownRemaining == 0 && warehouse.Profiles.maintainRemaining == 0)
            warehouse.ManagerSkill();

        for (var i = 0; i < mineShafts.Count; i++)
        {
            if (mineShafts[i].Profiles != null && mineShafts[i].Profiles.cooldownRemaining == 0 && mineShafts[i].Profiles.maintainRemaining == 0)
                mineShafts[i].ManagerSkill();
        }
    }

    /// <summary>
    /// Empties the row list and hides the Overview dialog.
    /// </summary>
    public void CloseOverview()
    {
        overviews.Clear();
        graphic.ShowPopup(false, Graphic.Dialog.Overview);
    }

    /// <summary>
    /// Adds a delta to the count and clamps it at zero. For example, +1 and then -2 gives -1, which
    /// clamps to 0 and hides the icon. Any count above 0 shows it.
    /// </summary>
    public void ActiveManager(int value)
    {
        activeManager += value;

        if (activeManager < 0)
            activeManager = 0;

        if (!iconNotify.activeInHierarchy && activeManager > 0)
            iconNotify.SetActive(true);

        if (iconNotify.activeInHierarchy && activeManager == 0)
            iconNotify.SetActive(false);
    }
}
