/*
 * Runs the elevator that gathers cash from the mine shafts. The Transport coroutine moves the
 * cabin to each shaft in turn, takes cash up to a capacity of load × loadExpansion, returns to its
 * start position, and adds the load to properties.cash. Without a manager, each StartTransport
 * runs one trip; with a profile assigned, Transport restarts itself after every trip. A manager's
 * skill sets one ElevatorBoost multiplier for maintain seconds in ManagerBoosting, followed by
 * cooldown seconds in ManagerCooldown. ManagerAssign recomputes both timers from the time elapsed
 * since the skill was used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Spine.Unity;

public class Elevator : MonoBehaviour
{
    Profile profile;
    Vector3 cabinPosition;
    Properties properties;
    List<MineShaft> mineShafts;
    /// <summary>
    /// Handles to the running timer coroutines, kept so ManagerUnassign can stop them.
    /// </summary>
    Coroutine managerCooldown;
    Coroutine managerBoosting;
    ElevatorBoost elevatorBoost;
    WaitForSeconds waitForSeconds;
    /// <summary>
    /// Reference count changed by Collect; collectDown plays while it is above zero.
    /// </summary>
    int collect;
    /// <summary>
    /// True while a Transport loop is running; checked before starting one so that two loops do not
    /// run at once.
    /// </summary>
    bool transporting;
    float movementSpeed;
    double transferDuration;
    double cashAfterTransfer;
    double cashBeforeTransfer;
    double totalCashTransport;
    [SerializeField]
    Cabin cabin;
    [SerializeField]
    Animator assistant;
    [SerializeField]
    SpriteRenderer cable;
    [SerializeField]
    Controller controller;
    [SerializeField]
    GUIButton levelButton;
    [SerializeField]
    GUIButton managerButton;
    [SerializeField]
    GUIButton appointButton;
    [SerializeField]
    Transform targetCabin;
    [SerializeField]
    GameObject boostAura;
    [SerializeField]
    GameObject managerNull;
    [SerializeField]
    GameObject floorBoard;
    [SerializeField]
    GameObject boostButton;
    [SerializeField]
    GameObject targetManager;
    [SerializeField]
    SpriteRenderer skillSprite;
    [SerializeField]
    ParticleSystem collectUp;
    [SerializeField]
    ParticleSystem collectDown;
    [SerializeField]
    TextMeshPro cashLabel;
    [SerializeField]
    TextMeshPro levelLabel;
    [SerializeField]
    TextMeshPro cabinLabel;
    [SerializeField]
    TextMeshPro timerLabel;

    public ElevatorBoost Boosts { get { return elevatorBoost; } }
    public List<MineShaft> MineShafts { set { mineShafts = value; } }
    public Profile Profiles { get { return profile; } set { profile = value; } }
    public Properties Property { get { return properties; } set { properties = value; } }

    /// <summary>
    /// Needs mineShafts, profile and properties set beforehand. It adds one cable extension and one
    /// floor board per existing shaft.
    /// </summary>
    public void Initialize(float mineShaftOffset) {
        cabin.Fill(0.0f);
        cabinPosition = targetCabin.position;
        cabinLabel.text = "0";
        cashLabel.text = Utilities.ConvertCash(properties.cash);
        levelLabel.text = "Level\n" + properties.level;
        levelButton.onClicked.AddListener(() => controller.ElevatorPropertyDisplay());
        managerButton.onClicked.AddListener(() => Manager.instance.ManagerPropertyDisplay(this));
        elevatorBoost.Refresh();
        boostButton.SetActive(profile != null);
        waitForSeconds = new WaitForSeconds(1.0f);
        for (int i = 0; i < mineShafts.Count; i++) {
            UpdateCable(i, mineShaftOffset, properties.totalTransportation);
        }
    }
    public void Collect(bool value) {
        // Calls must balance: two true calls and one false call leave 1, so the effect keeps
        // playing.
        collect = value ? collect + 1 : collect - 1;
        if (collect == 0) {
            collectDown.Stop();
        }
        else if (collectDown.isPlaying == false) {
            collectDown.Play();
        }
    }
    /// <summary>
    /// Writes profile.effective into the matching multiplier, which Refresh later resets.
    /// UpgradeCost also makes the controller recheck upgrade affordability, since the cost changes.
    /// </summary>
    void ActiveSkill() {
        switch (profile.skill) {
            case Skill.MovementSpeed:
                elevatorBoost.movementSpeed = profile.effective;
                break;
            case Skill.LoadingSpeed:
                elevatorBoost.loadingSpeed = profile.effective;
                break;
            case Skill.LoadExpansion:
                elevatorBoost.loadExpansion = profile.effective;
                break;
            case Skill.UpgradeCost:
                elevatorBoost.upgradeCost = profile.effective;
                controller.CheckUpdateElevator();
                break;
        }
    }
    /// <summary>
    /// Marks the manager busy with ActiveManager(-1) and stamps skillTime with local time for later
    /// offline catch-up. Because Transport reads the speed only at the start of each leg, a
    /// movement boost takes effect from the next leg.
    /// </summary>
    public void ManagerSkill() {
        boostButton.SetActive(false);
        Manager.instance.ActiveManager(-1);
        profile.maintainRemaining = profile.maintain;
        profile.skillTime = System.DateTime.Now.ToString();
        ActiveSkill();
        if (profile.skill == Skill.MovementSpeed) {
            Controller.instance.CheckUpdateMineShaft();
        }
        managerBoosting = StartCoroutine(ManagerBoosting());
        Sound.instance.Play("Boost");
    }
    /// <summary>
    /// Counts cooldownRemaining down once per second, then shows the boost button again and marks
    /// the manager available.
    /// </summary>
    IEnumerator ManagerCooldown() {
        boostAura.SetActive(false);
        while (profile.cooldownRemaining > 0) {
            timerLabel.text = Utilities.ConvertTime(profile.cooldownRemaining);
            yield return waitForSeconds;
            --profile.cooldownRemaining;
        }
        boostButton.SetActive(true);
        timerLabel.text = string.Empty;
        Manager.instance.ActiveManager(1);
    }
    /// <summary>
    /// When the boost runs out, every multiplier returns to neutral and a full-length cooldown
    /// starts.
    /// </summary>
    IEnumerator ManagerBoosting() {
        boostAura.SetActive(true);
        while (profile.maintainRemaining > 0) {
            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
            yield return waitForSeconds;
            --profile.maintainRemaining;
        }
        elevatorBoost.Refresh();
        if (profile.skill == Skill.UpgradeCost) {
            Controller.instance.CheckUpdateElevator();
        }
        profile.cooldownRemaining = profile.cooldown;
        managerCooldown = StartCoroutine(ManagerCooldown());
    }
    public void ManagerAssign() {
        targetManager.SetActive(true);
        managerNull.SetActive(false);
        switch (profile.experience) {
            case Experience.Junior:
                targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager3");
                break;
            case Experience.Senior:
                targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager2");
                break;
            case Experience.Executive:
                targetManager.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin("manager1");
                break;
        }
        skillSprite.sprite = Manager.instance.GetSkillSprite(profile.skill, true);
        if (profile.skillTime != string.Empty) {
            // offlineTime is the seconds since skillTime. Example with maintain 30 and cooldown
            // 60, 50 s later: a saved boost gives maintainRemaining 30−50 = −20, so
            // cooldownRemaining = max(60−20, 0) = 40. A saved cooldown gives 30+60−50 = 40.
            int offlineTime = Utilities.GetOfflineTime(profile.skillTime);
            if (profile.cooldownRemaining > 0) {
                profile.cooldownRemaining = profile.maintain + profile.cooldown - offlineTime;
                if (profile.cooldownRemaining < 0) {
                    profile.cooldownRemaining = 0;
                }
            }
            if (profile.maintainRemaining > 0) {
                profile.maintainRemaining = profile.maintain - offlineTime;
                if (profile.maintainRemaining <= 0) {
                    profile.cooldownRemaining = Mathf.Max(profile.cooldown + profile.maintainRemaining, 0);
                    profile.maintainRemaining = 0;
                }
            }
        }
        // Only one timer coroutine starts, and cooldown takes precedence.
        if (profile.cooldownRemaining > 0) {
            managerCooldown = StartCoroutine(ManagerCooldown());
        }
        else if (profile.maintainRemaining > 0) {
            ActiveSkill();
            managerBoosting = StartCoroutine(ManagerBoosting());
        }
        // A manager with both timers at zero counts as available, which balances the −1 from
        // ManagerSkill or ManagerUnassign.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0) {
            Manager.instance.ActiveManager(1);
        }
        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);
        // Assigning a manager starts the self-repeating transport loop if none is running and at
        // least one shaft exists.
        if (transporting == false && mineShafts.Count > 0) {
            transporting = true;
            StartCoroutine(Transport());
        }
    }
    /// <summary>
    /// Stops both timers before the profile reference is dropped. The appoint button stays disabled
    /// during a running trip; Transport re-enables it when that trip ends with no profile.
    /// </summary>
    public void ManagerUnassign() {
        boostAura.SetActive(false); 
        if (transporting) {
            appointButton.Interactable(false);
        }
        if (managerCooldown != null) {
            StopCoroutine(managerCooldown);
        }
        if (managerBoosting != null) {
            StopCoroutine(managerBoosting);
        }
        // Reverses the ActiveManager(1) given while the manager was idle and ready.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0) {
            Manager.instance.ActiveManager(-1);
        }
        // An unfinished boost forfeits its remaining time, and the profile enters a full cooldown.
        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0) {
            profile.cooldownRemaining = profile.cooldown;
            profile.maintainRemaining = 0;
        }
        elevatorBoost.Refresh();
        if (profile.skill == Skill.UpgradeCost) {
            Controller.instance.CheckUpdateElevator();
        }
        profile = null;
        timerLabel.text = string.Empty;
        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
    public void CanUpgrade(bool value) {
        levelButton.Interactable(value);
    }
    /// <summary>
    /// Copies only the stat fields, so the cash already collected is kept.
    /// </summary>
    public void Upgrade(Properties properties) {
        this.properties.level = properties.level;
        this.properties.load = properties.load;
        this.properties.loadingSpeed = properties.loadingSpeed;
        this.properties.movementSpeed = properties.movementSpeed;
        this.properties.totalTransportation = properties.totalTransportation;
        levelLabel.text = "Level\n" + properties.level;
    }
    public void UpdateCable(int floor, float mineShaftOffset, double totalTransportation) {
        // Each call lengthens the cable by mineShaftOffset and places a numbered board at that
        // shaft's height; floor 0 is labelled "1".
        Vector2 size = cable.size;
        size.y += mineShaftOffset;
        cable.size = size;
        Vector3 position = new Vector3(cabinPosition.x, mineShafts[floor].transform.position.y, cabinPosition.z);
        GameObject floorBoard = Instantiate(this.floorBoard, position, Quaternion.identity);
        floorBoard.GetComponentInChildren<TextMeshPro>().text = (floor + 1).ToString();
        properties.totalTransportation = totalTransportation;
        // Starts the loop when a manager is assigned and idle, such as when the first shaft
        // appears after assignment.
        if (transporting == false && profile != null) {
            transporting = true;
            StartCoroutine(Transport());
        }
    }
    public void SetCash(double cash) {
        properties.cash += cash;
        cashLabel.text = Utilities.ConvertCash(properties.cash);
    }
    public void StartTransport() {
        // A manual trip is ignored when there are no shafts or a manager already drives the trips.
        if (mineShafts.Count == 0 || profile != null) {
            return;
        }
        transporting = true;
        appointButton.Interactable(false);
        StartCoroutine(Transport());
    }
    IEnumerator Transport() {
        cabinLabel.text = "0";
        totalCashTransport = 0.0;
        // The speed is captured once per leg.
        movementSpeed = properties.movementSpeed * elevatorBoost.movementSpeed;
        for (int i = 0; i < mineShafts.Count; i++) {
            Vector3 target = new Vector3(targetCabin.position.x, mineShafts[i].transform.position.y, targetCabin.position.z);
            while (targetCabin.position != target) {
                targetCabin.position = Vector3.MoveTowards(targetCabin.position, target, Time.deltaTime * movementSpeed);
                yield return null;
            }
            cashBeforeTransfer = mineShafts[i].Property.cash;
            // Shafts holding no cash are passed without stopping.
            if (cashBeforeTransfer == 0) {
                continue;
            }
            assistant.Play("Collect");
            mineShafts[i].CrateAnimation(true); 
            // Loading time is the amount to take divided by loadingSpeed × boost. With capacity
            // 100, 80 already carried and a rate of 10: a shaft holding 50 overflows, giving
            // (100−80)/10 = 2 s, while one holding 15 gives 1.5 s.
            transferDuration = totalCashTransport + cashBeforeTransfer > properties.load * elevatorBoost.loadExpansion ? (properties.load * elevatorBoost.loadExpansion - totalCashTransport) / (properties.loadingSpeed * elevatorBoost.loadingSpeed) : cashBeforeTransfer / (properties.loadingSpeed * elevatorBoost.loadingSpeed);
            yield return new WaitForSeconds((float)transferDuration);
            mineShafts[i].CrateAnimation(false);
            // Re-read after the wait, because the shaft's cash can grow while loading; the amount
            // taken is capped at the free capacity.
            cashAfterTransfer = mineShafts[i].Property.cash;
            if (totalCashTransport + cashAfterTransfer <= properties.load * elevatorBoost.loadExpansion) {
                mineShafts[i].SetCash(-cashAfterTransfer);
            } else {
                mineShafts[i].SetCash(-(properties.load * elevatorBoost.loadExpansion - totalCashTransport));
            }
            // The running total clamps at capacity: 80 plus 50 becomes 100, and the shaft lost 20
            // above.
            if (totalCashTransport + cashAfterTransfer > properties.load * elevatorBoost.loadExpansion) {
                totalCashTransport = properties.load * elevatorBoost.loadExpansion;
            } else {
                totalCashTransport += cashAfterTransfer;
            }
            cabin.Fill((float)(totalCashTransport / (properties.load * elevatorBoost.loadExpansion)));
            cabinLabel.text = Utilities.ConvertCash(totalCashTransport);
            // A full cabin skips the remaining shafts.
            if (totalCashTransport == properties.load * elevatorBoost.loadExpansion) {
                break;
            }
        }
        movementSpeed = properties.movementSpeed * elevatorBoost.movementSpeed;
        while (targetCabin.position != cabinPosition) {
            targetCabin.position = Vector3.MoveTowards(targetCabin.position, cabinPosition, Time.deltaTime * movementSpeed);
            yield return null;
        }
        if (totalCashTransport > 0.0) {
            collectUp.Play();
            assistant.Play("Collect");
            // Unloading uses the same rate: 100 at rate 10 waits 10 s before the cash is added.
            yield return new WaitForSeconds((float)(totalCashTransport / (properties.loadingSpeed * elevatorBoost.loadingSpeed)));
            SetCash(totalCashTransport);
            assistant.Play("Idle");
            cabinLabel.text = "0";
            cabin.Fill(0.0f);
            collectUp.Stop();
        }
        // The profile is checked at the end of each trip. With a manager, a fresh Transport
        // coroutine is started as this one ends.
        if (profile == null) {
            transporting = false;
            appointButton.Interactable(true);
        }
        else {
            StartCoroutine(Transport());
        }
    }

    [System.Serializable]
    public struct Properties
    {
        public int level;
        public double load;
        public double cash;
        public double loadingSpeed;
        public double totalTransportation;
        public float movementSpeed;
    }

    [SerializeField]
    public struct ElevatorBoost
    {
        /// <summary>
        /// Multipliers where 1 is neutral; upgradeCost's neutral value is 0, as Refresh sets.
        /// </summary>
        public int upgradeCost;
        public int loadingSpeed;
        public int loadExpansion;
        public int movementSpeed;

        public void Refresh() {
            upgradeCost = 0;
            loadingSpeed = 1;
            loadExpansion = 1;
            movementSpeed = 1;
        }
    }
}
