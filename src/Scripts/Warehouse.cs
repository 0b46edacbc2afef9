/*
 * Runs the warehouse stage. Transporters walk from their resting spots to the exploited point,
 * take cash out of the elevator, walk back and credit it to Controller. Without a manager,
 * StartTransport starts one round and the round ends with every transporter idle. With a manager,
 * the Transport coroutines loop on their own. A manager's skill runs as two one-second countdowns
 * kept on the profile, maintain and then cooldown, and while it runs the WarehouseBoost
 * multipliers raise walking speed, loading speed or load size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Spine.Unity;

public class Warehouse : MonoBehaviour
{
    /// <summary>
    /// Null while no manager is assigned. Transport and SetTransporters check it to decide whether
    /// transporters keep working without a click.
    /// </summary>
    Profile profile;
    Properties properties;
    Coroutine managerCooldown;
    Coroutine managerBoosting;
    WarehouseBoost warehouseBoost;
    WaitForSeconds waitForSeconds;
    /// <summary>
    /// How many transporters have been spawned. SetTransporters only ever raises it, and Transport
    /// compares the idle count against it.
    /// </summary>
    int transporters;
    List<Transform> idleTransporters;
    [SerializeField]
    float transporterOffset;
    [SerializeField]
    Elevator elevator;
    [SerializeField]
    GUIButton levelButton;
    [SerializeField]
    GUIButton managerButton;
    [SerializeField]
    GUIButton appointButton;
    [SerializeField]
    Transform gatheringPoint;
    [SerializeField]
    Transform exploitedPoint;
    [SerializeField]
    GameObject transporterPrefab;
    [SerializeField]
    GameObject boostAura;
    [SerializeField]
    GameObject managerNull;
    [SerializeField]
    GameObject boostButton;
    [SerializeField]
    GameObject targetManager;
    [SerializeField]
    SpriteRenderer skillSprite;
    [SerializeField]
    TextMeshPro levelLabel;
    [SerializeField]
    TextMeshPro timerLabel;

    /// <summary>
    /// The struct is returned by value, so a caller's changes do not reach this warehouse.
    /// </summary>
    public WarehouseBoost Boosts { get { return warehouseBoost; } }
    public Vector3 GatheringPoint { get { return gatheringPoint.position; } }
    public Vector3 ExploitedPoint { get { return exploitedPoint.position; } }
    public Profile Profiles { get { return profile; } set { profile = value; } }
    public Properties Property { get { return properties; } set { properties = value; } }

    /// <summary>
    /// Creates the idle list and the one-second wait that later calls rely on. Refresh replaces the
    /// all-zero default multipliers, which would give transporters zero speed and divide the
    /// loading time by zero.
    /// </summary>
    public void Initialize() {
        idleTransporters = new List<Transform>();
        levelLabel.text = "Level\n" + properties.level;
        levelButton.onClicked.AddListener(() => Controller.instance.WarehousePropertyDisplay());
        managerButton.onClicked.AddListener(() => Manager.instance.ManagerPropertyDisplay(this));
        warehouseBoost.Refresh();
        boostButton.SetActive(profile != null);
        waitForSeconds = new WaitForSeconds(1.0f);
        SetTransporters(properties.transporter);
    }
    /// <summary>
    /// Sets the boost field that matches the profile's skill to its effective value. The upgrade
    /// cost case also asks Controller to recheck the upgrade.
    /// </summary>
    void ActiveSkill() {
        switch (profile.skill) {
            case Skill.WalkingSpeed:
                warehouseBoost.walkingSpeed = profile.effective;
                break;
            case Skill.LoadingSpeed:
                warehouseBoost.loadingSpeed = profile.effective;
                break;
            case Skill.LoadExpansion:
                warehouseBoost.loadExpansion = profile.effective;
                break;
            case Skill.UpgradeCost:
                warehouseBoost.upgradeCost = profile.effective;
                Controller.instance.CheckUpdateWarehouse();
                break;
        }
    }
    /// <summary>
    /// Calls ActiveManager(-1) to balance the +1 given when the skill became ready. It stores the
    /// start time as DateTime.Now text so GetOfflineTime can parse it later.
    /// </summary>
    public void ManagerSkill() {
        boostButton.SetActive(false);
        Manager.instance.ActiveManager(-1);
        profile.maintainRemaining = profile.maintain;
        profile.skillTime = System.DateTime.Now.ToString();
        ActiveSkill();
        managerBoosting = StartCoroutine(ManagerBoosting());
        Sound.instance.Play("Boost");
    }
    /// <summary>
    /// Counts down one second per wait, then shows the boost button again and gives back the
    /// ActiveManager +1.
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
    IEnumerator ManagerBoosting() {
        boostAura.SetActive(true);
        while (profile.maintainRemaining > 0) {
            timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
            yield return waitForSeconds;
            --profile.maintainRemaining;
        }
        // Refresh restores neutral multipliers, and then the full cooldown starts.
        warehouseBoost.Refresh();
        if (profile.skill == Skill.UpgradeCost) {
            Controller.instance.CheckUpdateWarehouse();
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
            int offlineTime = Utilities.GetOfflineTime(profile.skillTime);
            // && binds tighter than ||, so the cooldown is recomputed if a cooldown was running,
            // or if a running boost would have ended while away. Both countdowns are measured from
            // skillTime. For example, with maintain 30 and cooldown 60, being away 50 seconds
            // during a boost gives a cooldown of 30 + 60 - 50 = 40 and a maintain of 0.
            if (profile.cooldownRemaining > 0 || profile.maintainRemaining > 0 && offlineTime >= profile.maintain) {
                profile.cooldownRemaining = Mathf.Max(profile.maintain + profile.cooldown - offlineTime, 0);
            }
            // With maintain 30 and 20 seconds away, the condition above is false and the boost
            // resumes below with 10 seconds left.
            if (profile.maintainRemaining > 0) {
                profile.maintainRemaining = Mathf.Max(profile.maintain - offlineTime, 0);
            }
        }
        if (profile.cooldownRemaining > 0) {
            managerCooldown = StartCoroutine(ManagerCooldown());
        }
        else if (profile.maintainRemaining > 0) {
            ActiveSkill();
            managerBoosting = StartCoroutine(ManagerBoosting());
        }
        // The +1 is given only when the skill is ready. When a cooldown is still running,
        // ManagerCooldown gives it when the cooldown ends.
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0) {
            Manager.instance.ActiveManager(1);
        }
        boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);
        Dispatch();
    }
    public void ManagerUnassign() {
        boostAura.SetActive(false);
        if (managerCooldown != null) {
            StopCoroutine(managerCooldown);
        }
        if (managerBoosting != null) {
            StopCoroutine(managerBoosting);
        }
        if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0) {
            Manager.instance.ActiveManager(-1);
        }
        // A boost cut short becomes a full cooldown with maintain cleared, so reassigning the
        // manager cannot resume it.
        if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0) {
            profile.cooldownRemaining = profile.cooldown;
            profile.maintainRemaining = 0;
        }
        warehouseBoost.Refresh();
        if (profile.skill == Skill.UpgradeCost) {
            Controller.instance.CheckUpdateWarehouse();
        }
        // Clearing the profile lets each running Transport finish its current trip and then go
        // idle instead of starting another.
        profile = null;
        timerLabel.text = string.Empty;
        managerNull.SetActive(true);
        boostButton.SetActive(false);
        targetManager.SetActive(false);
    }
    public void CanUpgrade(bool value) {
        levelButton.Interactable(value);
    }
    public void Upgrade(Properties properties) {
        this.properties = properties;
        SetTransporters(properties.transporter);
        levelLabel.text = "Level\n" + properties.level;
    }
    /// <summary>
    /// Only adds transporters, never removes them. Each new one rests transporterOffset further
    /// right: an offset of 1.5 puts the third one (index 2) 3 units right of the gathering point.
    /// </summary>
    void SetTransporters(int count) {
        for (; transporters < count; transporters++) {
            Vector3 position = gatheringPoint.position + Vector3.right * transporters * transporterOffset;
            idleTransporters.Add(Instantiate(transporterPrefab, position, Quaternion.identity).transform);
        }
        // Without this call, new transporters would wait for a click while the manager keeps the
        // others looping.
        if (profile != null) {
            Dispatch();
        }
    }
    public void StartTransport() {
        if (profile == null) {
            Dispatch();
        }
    }
    /// <summary>
    /// Keeps the appoint button disabled while any transporter is out. Each transporter puts itself
    /// back in the idle list when its trip ends.
    /// </summary>
    void Dispatch() {
        appointButton.Interactable(false);
        for (int i = 0; i < idleTransporters.Count; i++) {
            StartCoroutine(Transport(idleTransporters[i]));
        }
        idleTransporters.Clear();
    }
    IEnumerator Transport(Transform transporter) {
        Vector3 restingPosition = transporter.position;
        Animator animator = transporter.GetComponentInChildren<Animator>();
        animator.Play("Walk");
        while (transporter.position != exploitedPoint.position) {
            // Speeds, load and boosts are read at the moment of use, so an upgrade or skill change
            // affects trips already under way.
            transporter.position = Vector3.MoveTowards(transporter.position, exploitedPoint.position, Time.deltaTime * properties.walkingSpeed * warehouseBoost.walkingSpeed);
            yield return null;
        }
        double load = properties.loadPerTransporter * warehouseBoost.loadExpansion;
        double amount = System.Math.Min(elevator.Property.cash, load);
        if (amount > 0) {
            animator.Play("Idle");
            elevator.Collect(true);
            // Loading takes the amount divided by the boosted loading speed: 60 cash at speed 20
            // takes 3 seconds.
            yield return new WaitForSeconds((float)(amount / (properties.loadingSpeed * warehouseBoost.loadingSpeed)));
            elevator.Collect(false);
            // Recomputed because the elevator's cash may have changed during the wait, for example
            // taken by another transporter.
            amount = System.Math.Min(elevator.Property.cash, load);
            elevator.SetCash(-amount);
        }
        animator.transform.eulerAngles += Vector3.up * 180;
        animator.Play("Collect");
        while (transporter.position != restingPosition) {
            transporter.position = Vector3.MoveTowards(transporter.position, restingPosition, Time.deltaTime * properties.walkingSpeed * warehouseBoost.walkingSpeed);
            yield return null;
        }
        animator.transform.eulerAngles += Vector3.up * 180;
        animator.Play("Idle");
        // Cash is credited only on return, multiplied by the global boost.
        if (amount > 0) {
            Controller.instance.SetCash(amount * Boost.instance.BoostEffective);
        }
        if (profile != null) {
            StartCoroutine(Transport(transporter));
        }
        else {
            idleTransporters.Add(transporter);
            if (idleTransporters.Count == transporters) {
                appointButton.Interactable(true);
            }
        }
    }

    [System.Serializable]
    public struct Properties
    {
        public int level;
        public int transporter;
        public double loadPerTransporter;
        public double loadingSpeed;
        public float walkingSpeed;
        public double totalTransportation;
    }

    public struct WarehouseBoost
    {
        public int upgradeCost;
        public int loadingSpeed;
        public int walkingSpeed;
        public int loadExpansion;

        /// <summary>
        /// Neutral values: multipliers of 1 and no upgrade cost change. ManagerBoosting and
        /// ManagerUnassign call it to end a skill's effect.
        /// </summary>
        public void Refresh() {
            upgradeCost = 0;
            loadingSpeed = 1;
            walkingSpeed = 1;
            loadExpansion = 1;
        }
    }
}
