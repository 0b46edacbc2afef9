using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System;

/// <summary>
/// Represents the mine shaft, responsible for handling mining operations, managing miners, and interacting with the controller.
/// </summary>
public class MineShaft : MonoBehaviour
{
	/// <summary>
	/// The mine shaft boost properties.
	/// </summary>
	public MineShaftBoost Boosts => mineShaftBoost;

	/// <summary>
	/// The gathering point to collect miners.
	/// </summary>
	public Vector3 GatheringPoint => gatheringPoint.position;

	/// <summary>
	/// The exploited point when the miners fetch the mineral.
	/// </summary>
	public Vector3 ExploitedPoint => exploitedPoint.position;

	/// <summary>
	/// Manager profile.
	/// </summary>
	public Profile Profiles { get { return profile; } set { profile = value; } }

	/// <summary>
	/// Mine shaft properties.
	/// </summary>
	public Properties Property { get { return properties; } set { properties = value; } }

	/// <summary>
	/// Idle miner.
	/// </summary>
	private int idleMiner;

	/// <summary>
	/// Represents the manager serializable properties.
	/// </summary>
	private Profile profile;

	/// <summary>
	/// Represents the serializable properties.
	/// </summary>
	private Properties properties;

	/// <summary>
	/// The miner offset position.
	/// </summary>
	[SerializeField]
	private float minerOffset;

	/// <summary>
	/// The level button.
	/// </summary>
	[SerializeField]
	private GUIButton levelButton;

	/// <summary>
	/// The manager button.
	/// </summary>
    [SerializeField]
	private GUIButton managerButton;

	/// <summary>
	/// The appoint button.
	/// </summary>
	[SerializeField]
	private GUIButton appointButton;

	/// <summary>
	/// The boosting button.
	/// </summary>
	[SerializeField]
	private GameObject boostButton;

	/// <summary>
	/// The boosting aura.
	/// </summary>
	[SerializeField]
	private GameObject boostAura;

	/// <summary>
	/// The miner prefab.
	/// </summary>
	[SerializeField]
	private GameObject minerPrefab;

	/// <summary>
	/// The mine shaft group.
	/// </summary>
	[SerializeField]
	private Transform mineShaftGroup;

	/// <summary>
	/// The gathering point.
	/// </summary>
	[SerializeField]
	private Transform gatheringPoint;

	/// <summary>
	/// The exploited point.
	/// </summary>
	[SerializeField]
	private Transform exploitedPoint;

	/// <summary>
	/// The crate animation.
	/// </summary>
	[SerializeField]
	private Animation crateAnimation;

	/// <summary>
	/// The no manager object.
	/// </summary>
	[SerializeField]
	private GameObject managerNull;

	/// <summary>
	/// The target manager object.
	/// </summary>
	[SerializeField]
	private GameObject targetManager;

	/// <summary>
	/// The skill sprite visualize.
	/// </summary>
	[SerializeField]
	private SpriteRenderer skillSprite;

	/// <summary>
	/// The mine shaft cash label.
	/// </summary>
	[SerializeField]
	private TextMeshPro cashLabel;

	/// <summary>
	/// The mine shaft level label.
	/// </summary>
	[SerializeField]
	private TextMeshPro levelLabel;

	/// <summary>
	/// The timer label.
	/// </summary>
	[SerializeField]
	private TextMeshPro timerLabel;

	/// <summary>
	/// Manager skill timer cooldown coroutine.
	/// </summary>
	private Coroutine managerCooldown;

	/// <summary>
	/// Manager skill timer boosting coroutine.
	/// </summary>
    private Coroutine managerBoosting;

	/// <summary>
	/// Mine shaft miner list.
	/// </summary>
	private List<Miner> minerList;

	/// <summary>
	/// Mine shaft boost.
	/// </summary>
	private MineShaftBoost mineShaftBoost;

	/// <summary>
	/// Wait for seconds, to freeze the process when the coroutine executed.
	/// </summary>
	private WaitForSeconds waitForSeconds;

	/// <summary>
	/// Initialize the mine shaft to listen the data from the controller.
	/// </summary>
	/// <param name="controller">The controller goes here.</param>
	public void Initialize(Controller controller)
	{
		// The list must exist before SetMiners, which spawns from its current count, and before
		// IdleMiner, which compares against its count.
		minerList = new List<Miner>();
		SetMiners(properties.miners);
		cashLabel.text = Utilities.ConvertCash(properties.cash);
		levelLabel.text = "Level\n" + properties.level;

		levelButton.onClicked.AddListener(() => controller.MineShaftPropertyDisplay(this));
		managerButton.onClicked.AddListener(() => Manager.instance.ManagerPropertyDisplay(this));
		// Called on the field because Boosts returns a copy of this struct, and a change made
		// through the copy would be lost.
		mineShaftBoost.Refresh();

		// The boost button is shown only when a manager profile is assigned. ManagerAssign later
		// sets it again from the remaining timers.
		boostButton.SetActive(profile != null);
		// Both timer coroutines share this one-second wait and take one off their counter per
		// pass, so the remaining values are in seconds.
		waitForSeconds = new WaitForSeconds(1);
	}

	/// <summary>
	/// Activating the manager skill.
	/// </summary>
	private void ActiveSkill()
	{
		// Only these three skills change this shaft's boost; any other skill leaves it at its
		// defaults.
		switch (profile.skill)
		{
			case Skill.MiningSpeed: mineShaftBoost.miningSpeed = profile.effective; break;
			case Skill.WalkingSpeed: mineShaftBoost.walkingSpeed = profile.effective; break;
			// An upgrade cost change alters prices right away, so affordability is checked again
			// at once.
			case Skill.UpgradeCost: mineShaftBoost.upgradeCost = profile.effective; Controller.instance.CheckUpdateMineShaft(); break;
		}
	}

	/// <summary>
	/// Activating and receiving the boost from manager.
	/// </summary>
	public void ManagerSkill()
	{
		// The button is hidden first so the skill cannot be started twice while it runs.
		boostButton.SetActive(false);
		// This balances the +1 given when the manager became ready, after its cooldown or on
		// assign with no timers running.
		Manager.instance.ActiveManager(-1);
		profile.maintainRemaining = profile.maintain;
		// The start time is stored so ManagerAssign can work out how far the timers ran while the
		// manager was away.
		profile.skillTime = DateTime.Now.ToString();
		ActiveSkill();

		// ActiveSkill already rechecks for UpgradeCost, so only MiningSpeed needs the extra check
		// here.
		if (profile.skill == Skill.MiningSpeed)
			Controller.instance.CheckUpdateMineShaft();

		// The boost runs first, and when it ends it chains into the cooldown.
		managerBoosting = StartCoroutine(ManagerBoosting());
		Sound.instance.Play("Boost");
	}

	/// <summary>
	/// Mine shaft manager skill cooldown timer.
	/// </summary>
	/// <returns>The frameworks goes here.</returns>
	private System.Collections.IEnumerator ManagerCooldown()
	{
		boostAura.SetActive(false);

		// The label shows the value before each wait. A cooldown of 3 shows 3, 2 and 1 and ends
		// after about three seconds.
		while (profile.cooldownRemaining > 0)
		{
			timerLabel.text = Utilities.ConvertTime(profile.cooldownRemaining);
			yield return waitForSeconds;			
			profile.cooldownRemaining--;
		}

		boostButton.SetActive(true);
		timerLabel.text = string.Empty;
		// Once the cooldown ends, the manager counts as ready again. ManagerSkill and
		// ManagerUnassign take this back with -1.
		Manager.instance.ActiveManager(1);
	}

	/// <summary>
	/// Mine shaft manager skill boosting timer.
	/// </summary>
	/// <returns>The frameworks goes here.</returns>
	private System.Collections.IEnumerator ManagerBoosting()
	{
		boostAura.SetActive(true);

		while (profile.maintainRemaining > 0)
		{
			timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
			yield return waitForSeconds;
			profile.maintainRemaining--;
		}

		// The boost values go back to their defaults before the cooldown starts. An UpgradeCost
		// skill then needs a price recheck.
		mineShaftBoost.Refresh();

		if (profile.skill == Skill.UpgradeCost)
			Controller.instance.CheckUpdateMineShaft();

		profile.cooldownRemaining = profile.cooldown;
		managerCooldown = StartCoroutine(ManagerCooldown());
	}

	/// <summary>
	/// Hiring or appoint the manager.
	/// </summary>
	public void ManagerAssign()
	{
		targetManager.SetActive(true);
		managerNull.SetActive(false);

		switch (profile.experience)
		{
			// Each experience level picks a skeleton skin by name.
			case Experience.Junior: targetManager.GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin("manager3"); break;
			case Experience.Senior: targetManager.GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin("manager2"); break;
			case Experience.Executive: targetManager.GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin("manager1"); break;
		}

		skillSprite.sprite = Manager.instance.GetSkillSprite(profile.skill, true);

		if (profile.skillTime != string.Empty)
		{
			// Both timers are measured from the moment the skill was activated. Example: maintain
			// 30, cooldown 60, offline 50.
			int offlineTime = Utilities.GetOfflineTime(profile.skillTime);

			if (profile.cooldownRemaining > 0)
			{
				// Cooldown ends maintain + cooldown seconds after activation. Example: 30 + 60 -
				// 50 = 40 left, clamped at 0.
				profile.cooldownRemaining = profile.maintain + profile.cooldown - offlineTime;

				if (profile.cooldownRemaining < 0)
					profile.cooldownRemaining = 0;
			}

			if (profile.maintainRemaining > 0)
			{
				// Example: 30 - 50 = -20, so the boost is over. The overshoot comes off the
				// cooldown: max(60 - 20, 0) = 40.
				profile.maintainRemaining = profile.maintain - offlineTime;

				if (profile.maintainRemaining <= 0)
				{
					profile.cooldownRemaining = Math.Max(profile.cooldown + profile.maintainRemaining, 0);
					profile.maintainRemaining = 0;
				}
			}
		}

		// The cooldown is checked first. If a boost is still running, its skill is applied again
		// because boost values are not stored in the profile.
		if (profile.cooldownRemaining > 0)
		{
			managerCooldown = StartCoroutine(ManagerCooldown());
		}
		else if (profile.maintainRemaining > 0)
		{
			ActiveSkill();
			managerBoosting = StartCoroutine(ManagerBoosting());
		}
		
		// Only a manager with no timer running counts as ready.
		if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
		{
			Manager.instance.ActiveManager(1);
		}

		boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0);
		// An assigned manager keeps the miners going.
		StartMining();
	}

	/// <summary>
	/// Unassign the manager.
	/// </summary>
	public void ManagerUnassign()
	{
		boostAura.SetActive(false);

		// Both coroutines stop before the profile is cleared, so neither reads it afterwards.
		if (managerCooldown != null)
		{
			StopCoroutine(managerCooldown);
		}

		if (managerBoosting != null)
		{
			StopCoroutine(managerBoosting);
		}

		// Only a ready manager was counted with +1, so only a ready manager is taken back.
		if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
		{
			Manager.instance.ActiveManager(-1);
		}

		// An unfinished boost becomes a full cooldown on the profile, so reassigning it resumes in
		// the cooldown branch.
		if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
		{
			profile.cooldownRemaining = profile.cooldown;			
			profile.maintainRemaining = 0;
		}
		
		// The boost is reverted while profile.skill is still readable. The profile is cleared
		// below.
		mineShaftBoost.Refresh();

		if (profile.skill == Skill.UpgradeCost)
			Controller.instance.CheckUpdateMineShaft();

		profile = null;
		timerLabel.text = string.Empty;
		managerNull.SetActive(true);
		boostButton.SetActive(false);
		targetManager.SetActive(false);
	}

	/// <summary>
	/// Call when upgrade the mine shaft properties.
	/// </summary>
	/// <param name="properties">The properties goes here.</param>
	public void Upgrade(Properties properties)
	{
		// Only the level-derived fields are copied; cash, floor and walkingSpeed keep their
		// current values.
		this.properties.level = properties.level;
		this.properties.miningSpeed = properties.miningSpeed;
		this.properties.workerCapacity = properties.workerCapacity;
		this.properties.totalExtraction = properties.totalExtraction;

		// Miners are only ever added. The comparison runs before the count is overwritten below.
		if (properties.miners > this.properties.miners)
			SetMiners(properties.miners);

		this.properties.miners = properties.miners;
		levelLabel.text = "Level\n" + properties.level;
	}

	/// <summary>
	/// Create the miner as a prefab.
	/// </summary>
	/// <param name="miners">The miner count to initialize.</param>
	private void SetMiners(int miners)
	{
		GameObject container = null;
		Vector3 spawnPosition = Vector3.zero;

		// The loop starts at the existing count, so only the new miners are created.
		for (int i = minerList.Count; i < miners; i++)
		{
			// Miner i is placed i * minerOffset to the right of the gathering point. With an
			// offset of 0.5, miner 3 sits 1.5 units right.
			spawnPosition = gatheringPoint.position + (Vector3.right * i * minerOffset);
			container = Instantiate(minerPrefab, spawnPosition, Quaternion.identity);
			minerList.Add(container.GetComponent<Miner>());

			container.transform.parent = mineShaftGroup;
			minerList[i].Initialize(this);
			// Each new miner starts out counted as idle.
			IdleMiner();
		}
	}

	/// <summary>
	/// Awaking the upgrade button.
	/// </summary>
	/// <param name="value">The flag true or false state.</param>
	public void CanUpgrade(bool value)
    {
		levelButton.Interactable(value);
    }

	/// <summary>
	/// Update the mine shaft cash label.
	/// </summary>
	/// <param name="cash">Cash value to count.</param>
	public void SetCash(double cash)
    {
		// The amount is added to the cash, so a negative value takes cash away.
		properties.cash += cash;
		cashLabel.text = Utilities.ConvertCash(properties.cash);

		// Mining restarts on its own only for a positive deposit, with a manager assigned and at
		// least one idle miner.
		if (cash > 0 && profile != null && idleMiner > 0)
		{
			StartMining();
		}
	}

	/// <summary>
	/// Counting the idle miner to re-check by mine shaft.
	/// </summary>
	public void IdleMiner()
    {
		idleMiner++;

		// The appoint button is enabled only when every miner has reported idle.
		if (idleMiner == minerList.Count)
            appointButton.Interactable(true);
    }

	/// <summary>
	/// Call one miner to start the mining process per one.
	/// </summary>
	public void StartMining()
    {
		// The idle count is reset here. Miners report back through IdleMiner when they stop.
		idleMiner = 0;
		appointButton.Interactable(false);

		for (int i = 0; i < minerList.Count; i++)
		{
			if (minerList[i].IsIdle)
				minerList[i].StartMining();
		}
	}
	
	/// <summary>
	/// Trigger flag crate animation.
	/// </summary>
	/// <param name="value">The flag true or false state.</param>
	public void CrateAnimation(bool value)
    {
		if (value)
			crateAnimation.PlayQueued("Crate Pour");
		else
			crateAnimation.PlayQueued("Crate Null");
	}

	/// <summary>
	/// The serializable properties of mine shaft.
	/// </summary>
	[Serializable]
	public struct Properties
	{
		/// <summary>
		/// The floor to represent the properties.
		/// </summary>
		public int floor;

		/// <summary>
		/// The current level of mine shaft.
		/// </summary>
		public int level;

		/// <summary>
		/// How many miner has to unlock.
		/// </summary>
		public int miners;

		/// <summary>
		/// The current cash of mine shaft.
		/// </summary>
		public double cash;

		/// <summary>
		/// How fast to extraction the mineral.
		/// </summary>
		public double miningSpeed;

		/// <summary>
		/// How much capacity a miner can hold up in a single load.
		/// </summary>
		public double workerCapacity;

		/// <summary>
		/// Calculation of performance of how much gold you get per second.
		/// </summary>
		public double totalExtraction;

		/// <summary>
		/// How fast to walk from miner location to the gathering point.
		/// </summary>
		public float walkingSpeed;
	}

	/// <summary>
    /// The temporary struct of mine shaft boost.
	/// </summary>
    [SerializeField]
	public struct MineShaftBoost
	{
		/// <summary>
		/// The upgrade cost.
		/// </summary>
		public int upgradeCost;

		/// <summary>
		/// The mining speed.
		/// </summary>
		public int miningSpeed;

		/// <summary>
		/// The walking speed.
		/// </summary>
        public int walkingSpeed;

		/// <summary>
		/// Revert back the default properties of mine shaft boost.
		/// </summary>
        public void Refresh()
		{
			// These defaults apply whenever no manager skill is active. ActiveSkill overwrites one
			// field with the profile's effective value.
			upgradeCost = 0;
			miningSpeed = 1;
			walkingSpeed = 1;
		}
    }
}
