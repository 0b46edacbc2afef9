/*
 * Groups the game's tuning values into one ScriptableObject. Each top-level field holds a
 * serializable struct, or an array of structs, for one part of the game, so a loader can fill the
 * whole tree of nested, named fields in one pass. The structs carry data only and have no methods.
 * Because they are value types, reading one into a local gives a copy, and changing that copy
 * leaves the asset unchanged.
 */
using System;
using UnityEngine;

// The game's tuning values; the host loads them from Setting.json beside this file.
public class Setting : ScriptableObject
{
	public Configuration		configuration;
	public MineShaftProperty	mineShaft;
	public ElevatorProperty		elevator;
	public WarehouseProperty	warehouse;
	public BoostProperty		boost;
	public CashProperty			cash;
	public Recruitment			recruiment;
	/// <summary>
	/// One entry per mine. Each entry carries its own Mineral value next to its prices, multipliers
	/// and bonus.
	/// </summary>
	public Mine[]				mine;
	public BlockUnlockAtFloor[]	blockUnlockAtFloor;

	[Serializable]
	public struct Configuration
	{
		public string	dataName;		// the PlayerPrefs key of the saved data.
		public double	startedCash;
		public float	idleCashRate;	// percent of the slowest workplace's output earned as idle cash.
		public int		minStorageTime;	// seconds away before offline cash is offered.
		public int		maxStorageTime;	// most seconds of offline cash.
	}

	[Serializable]
	public struct MineShaftProperty
	{
		public float	mineShaftOffset;
		public int		maxFloor;
		public int		barrierUnlockStep;
		public float	unlockBarrierFactor;
		public double	baseUnlockPrice;
		public float	unlockPriceFactor;
		public int		minSuperCashUnlock;
		public int		maxSuperCashUnlock;
		public float	upgradePriceFactor;
		public float	upgradeBonusFactor;
		public float	workerCapacityFactor;
		public float	defaultMiningTime;
		public float	defaultWalkingSpeed;
		public int		defaultMiners;
		public int[]	minerBoostAtLevel;
		public double	baseManagerPrice;
		public float	hireManagerFactor;
		/// <summary>
		/// The mine shaft, elevator and warehouse all use this same NextBoostAtLevel shape, so the
		/// three workplaces keep their level and super cash steps in one form.
		/// </summary>
		public NextBoostAtLevel[] nextBoostAtLevel;
	}

	[Serializable]
	public struct ElevatorProperty
	{
		public int		baseUpgradePrice;
		public float	upgradePriceFactor;
		public float	loadFactor;
		public float	upgradeLoadBonusFactor;
		public float	defaultLoadingTime;
		public float	defaultMovementSpeed;
		public float	movementSpeedFactor;
		public double	baseManagerPrice;
		public float	hireManagerFactor;
		public NextBoostAtLevel[] nextBoostAtLevel;
	}

	[Serializable]
	public struct WarehouseProperty
	{
		public int		baseUpgradePrice;
		public float	upgradePriceFactor;
		public float	loadFactor;
		public float	upgradeLoadBonusFactor;
		public float	defaultLoadingTime;
		public float	defaultWalkingSpeed;
		public int		defaultTransporter;
		public int[]	transporterBoostAtLevel;
		public double	baseManagerPrice;
		public float	hireManagerFactor;
		public NextBoostAtLevel[] nextBoostAtLevel;
	}

	[Serializable]
	public struct NextBoostAtLevel
	{
		public int level;
		public int superCash;
	}

	[Serializable]
	public struct BoostProperty
	{
		public int duration;	// seconds an ad adds.
		public int maxDuration;
		public int effective;
	}

	[Serializable]
	public struct CashProperty
	{
		public float	instantCashDuration;	// seconds of idle cash an instant cash item gives.
		public double	instantCashDefault;
	}

	[Serializable]
	public struct Recruitment
	{
		/// <summary>
		/// Each rate row pairs one Experience or Skill value with an int rate. The skillEffective
		/// rows carry their own figures.
		/// </summary>
		public ExperienceRate[]	experienceRate;
		public SkillRate[]		skillRate;
		public SkillEffective[]	skillEffective;
	}

	[Serializable]
	public struct ExperienceRate
	{
		public Experience	experience;
		public int			rate;
	}

	[Serializable]
	public struct SkillRate
	{
		public Skill	skill;
		public int		rate;
	}

	[Serializable]
	public struct SkillEffective
	{
		/// <summary>
		/// Holds both a skill and an experience, so the table can keep separate effective, maintain
		/// and cooldown values for each pairing.
		/// </summary>
		public Skill		skill;
		public Experience	experience;
		public int			effective;
		public int			maintain;
		public int			cooldown;
	}

	[Serializable]
	public struct Mine
	{
		public Mineral	mineral;
		public double	baseUnlockPrice;
		public float	baseMultiplier;
		public float	multiplierFactor;
		public int		resetPriceFactor;
		public int		superCashBonus;
	}

	[Serializable]
	public struct BlockUnlockAtFloor
	{
		public int blockTime;
		public int superCashToUnlock;
		public int processReduceTime;
	}
}
