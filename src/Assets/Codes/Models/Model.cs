using UnityEngine;

/// <summary>
/// Represents a model properties of the game, including settings and profiles.
/// </summary>
public class Model : MonoBehaviour
{
	/// <summary>
	/// The cached manager profile.
	/// </summary>
	private Profile cacheProfile;

	/// <summary>
	/// The boost levels of the current position.
	/// </summary>
	private Setting.NextBoostAtLevel[] nextBoostAtLevel;

	/// <summary>
	/// The game setting.
	/// </summary>
	[SerializeField]
	private Setting setting;

	/// <summary>
	/// Get the mine price to unlock.
	/// </summary>
	/// <param name="mineral">The mineral type to get the mine unlock price.</param>
	/// <returns>The mine unlock price to goes here.</returns>
	public double GetMineUnlockPrice(Mineral mineral)
    {
		return System.Array.Find(setting.mine, (target) => target.mineral == mineral).baseUnlockPrice;
    }
	
	/// <summary>
	/// Get the prestige price.
	/// </summary>
	/// <param name="mineral">The mineral to get the.</param>
	/// <param name="reset">The reset number to represent the prestige price mine.</param>
	/// <returns>Returns the prestige price.</returns>
	public double GetPrestigePrice(Mineral mineral, int reset)
    {
		Setting.Mine mine = System.Array.Find(setting.mine, (target) => target.mineral == mineral);
		// Example: base 1000, multiplierFactor 2 and reset / resetPriceFactor of 3 give 1000 * 2^3
		// = 8000.
		return System.Math.Round(mine.baseUnlockPrice * System.Math.Pow(mine.multiplierFactor, reset / mine.resetPriceFactor));
	}

	/// <summary>
	/// Get the super cash bonus reward on reset prestige.
	/// </summary>
	/// <param name="mineral">The mineral to represent the bonus.</param>
	/// <returns>Returns the bonus super cash.</returns>
	public int GetSuperCashBonusOnReset(Mineral mineral)
    {
		return System.Array.Find(setting.mine, (target) => target.mineral == mineral).superCashBonus;
	}

	/// <summary>
	/// Returns the mine multiplier between price to next level.
	/// </summary>
	/// <param name="mineral">The mine of mineral type.</param>
	/// <param name="reset">The reset  number to  calculator.</param>
	/// <returns>The real results of the multiplier.</returns>
	public float GetMineMultiplier(Mineral mineral, int reset)
    {
		Setting.Mine mine = System.Array.Find(setting.mine, (target) => target.mineral == mineral);
		// Rounded to two decimals. Example: base 1, factor 1.5, reset 2 gives 2.25.
		return (float)System.Math.Round(mine.baseMultiplier * System.Math.Pow(mine.multiplierFactor, reset), 2);
	}

	/// <summary>
	/// To request a manager based on several experience of skill.
	/// </summary>
	/// <param name="position">The location of manager.</param>
	/// <param name="price">The price to charge of manager.</param>
	/// <returns>Returns results of profile manager.</returns>
	public Profile GetManagerProfile(Position position, double price)
	{
		int rate = 0;
		int random = 0;
		cacheProfile = new Profile();
		cacheProfile.position = position;
		cacheProfile.price = price;

		{
			rate = 0;

			// The experience is a weighted pick. Random.Range with int arguments excludes the
			// total, so the draw is in [0, total).
			for (int i = 0; i < setting.recruiment.experienceRate.Length; i++)
			{
				rate += setting.recruiment.experienceRate[i].rate;
			}

			random = UnityEngine.Random.Range(0, rate);

			for (int i = 0; i < setting.recruiment.experienceRate.Length; i++)
			{
				// Walk the weights, subtracting each one until the draw falls inside. Example:
				// weights 60, 30, 10 and a draw of 75 give 75 - 60 = 15 < 30, so the second entry.
				if (random < setting.recruiment.experienceRate[i].rate)
				{
					cacheProfile.experience = setting.recruiment.experienceRate[i].experience;
					break;
				}

				random -= setting.recruiment.experienceRate[i].rate;
			}
		}

		{
			rate = 0;

			for (int i = 0; i < setting.recruiment.skillRate.Length; i++)
			{
				rate += setting.recruiment.skillRate[i].rate;
			}

			// filter based on position skill
			do
			{
				// Redraw until the skill fits the position. The skill table must give weight to at
				// least one allowed skill for each position, or this never ends.
				random = UnityEngine.Random.Range(0, rate);

				for (int i = 0; i < setting.recruiment.skillRate.Length; i++)
				{
					if (random < setting.recruiment.skillRate[i].rate)
					{
						cacheProfile.skill = setting.recruiment.skillRate[i].skill;
						break;
					}

					random -= setting.recruiment.skillRate[i].rate;
				}
			}
			// Elevator excludes MiningSpeed and WalkingSpeed. Warehouse excludes MiningSpeed and
			// MovementSpeed. MineShaft excludes LoadExpansion, MovementSpeed and LoadingSpeed.
			while ((position == Position.Elevator && cacheProfile.skill == Skill.MiningSpeed) ||
				(position == Position.Elevator && cacheProfile.skill == Skill.WalkingSpeed) ||
				(position == Position.Warehouse && cacheProfile.skill == Skill.MiningSpeed) ||
				(position == Position.Warehouse && cacheProfile.skill == Skill.MovementSpeed) ||
				(position == Position.MineShaft && cacheProfile.skill == Skill.LoadExpansion) ||
				(position == Position.MineShaft && cacheProfile.skill == Skill.MovementSpeed) ||
				(position == Position.MineShaft && cacheProfile.skill == Skill.LoadingSpeed));
		}

		// filter based on experience skill effective
		Setting.SkillEffective skillEffective = System.Array.Find(setting.recruiment.skillEffective, (target) => target.skill == cacheProfile.skill && target.experience == cacheProfile.experience);
		// The timers and strength come from the entry matching both the drawn skill and the drawn
		// experience.
		cacheProfile.cooldown = skillEffective.cooldown;
		cacheProfile.maintain = skillEffective.maintain;
		cacheProfile.effective = skillEffective.effective;
		return cacheProfile;
	}

	/// <summary>
	/// Retrieve the instant cash to goes.
	/// </summary>
	/// <param name="idleCash">The cash to  hold.</param>
	/// <returns>The result double of the instant cash.</returns>
	public double GetInstantCash(double idleCash)
    {
		// Example: idle cash 12.5 with duration 3600 gives 45000. A result of 0 or less falls back
		// to the default.
		double result = System.Math.Round(idleCash * setting.cash.instantCashDuration);
		return result > 0 ? result : setting.cash.instantCashDefault;
	}

	/// <summary>
	/// Calculate how much superCash can unlock the mine shaft.
	/// </summary>
	/// <param name="floor">The floor to calculate.</param>
	/// <param name="idleCash">The idle cash to receive.</param>
	/// <returns>Returns the super cash unlock mine shaft.</returns>
	public int GetMineShaftPriceWithSuperCash(int floor, double idleCash)
    {
		double baseCash = GetMineShaftPriceWithCash(floor);
		// Price per minute of idle cash, truncated. Example: 600000 / 100 / 60 = 100, then clamped
		// to the configured range.
		int result = (int)(baseCash / idleCash / 60);
		result = Mathf.Clamp(result,
			setting.mineShaft.minSuperCashUnlock,
			setting.mineShaft.maxSuperCashUnlock);
		return result;
    }

	/// <summary>
	/// Calculation of how much level up can in a cash.
	/// </summary>
	/// <param name="cash">How much cash you have to determine level can buy.</param>
	/// <param name="floor">The floor of mine shaft.</param>
	/// <param name="currentLevel">The current level of mine.</param>
	/// <param name="position">The position of scheme upgrading.</param>
	/// <param name="reduce">How much the level can reduce.</param>
	/// <returns>Returns the total of level up.</returns>
	public int GetMaxUpgradeLevel(double cash, int floor, int currentLevel, Position position, int reduce)
	{
		float upgradePriceFactor = 0f;

		switch (position)
		{
			case Position.Elevator: upgradePriceFactor = setting.elevator.upgradePriceFactor; break;
			case Position.MineShaft: upgradePriceFactor = setting.mineShaft.upgradePriceFactor; break;
			case Position.Warehouse: upgradePriceFactor = setting.warehouse.upgradePriceFactor; break;
		}

		// Per-level price growth. A factor of 10 gives r = 1.1.
		float r = (upgradePriceFactor + 100f) / 100f;
		double priceBalance = GetUpgradePrice(floor, currentLevel, 1, position);
		// reduce is a percentage off the next level's price. A value of 20 leaves 80%.
		priceBalance -= priceBalance / 100f * reduce;
		// This inverts the geometric sum p(r^n - 1)/(r - 1). Example: p 100, r 1.1, cash 331 gives
		// log_1.1(1.331) = 3 levels (100 + 110 + 121). The cast drops partial levels.
		return (int)System.Math.Log((cash / priceBalance) * (r - 1f) + 1.0f, r);
	}

	/// <summary>
	/// Retrieve the fence with specified floor.
	/// </summary>
	/// <param name="floor">The floor number to retrieve.</param>
	/// <returns>The properties of fence.</returns>
	public Fence.Properties GetFenceProperty(int floor)
    {
		// Integer division. Example: step 5, floor 10 gives index 1. The floor must be at least
		// barrierUnlockStep or the index is -1.
		int increaseFloor = floor / setting.mineShaft.barrierUnlockStep - 1;
		Fence.Properties property = new Fence.Properties();
		// Dividing by unlockBarrierFactor removes one barrier multiplication from the shaft price.
		property.cashPrice = System.Math.Round(GetMineShaftPriceWithCash(floor) / setting.mineShaft.unlockBarrierFactor);
		property.duration = setting.blockUnlockAtFloor[increaseFloor].blockTime;
		property.superCashPrice = setting.blockUnlockAtFloor[increaseFloor].superCashToUnlock;
		property.reduced = setting.blockUnlockAtFloor[increaseFloor].processReduceTime;
		property.remaining = property.duration;
		property.process = false;
		property.locked = true;
		return property;
	}
	
	/// <summary>
	/// Calculate the next boost when you level up.
	/// </summary>
	/// <param name="level">The level to calculate.</param>
	/// <param name="position">One of position type available.</param>
	/// <returns>Returns the next boost, based on the next level up.</returns>
	public int GetNextBoostAtLevel(int level, Position position)
    {
		int result = int.MaxValue;

		switch (position)
		{
			case Position.Elevator: nextBoostAtLevel = setting.elevator.nextBoostAtLevel; break;
			case Position.MineShaft: nextBoostAtLevel = setting.mineShaft.nextBoostAtLevel; break;
			case Position.Warehouse: nextBoostAtLevel = setting.warehouse.nextBoostAtLevel; break;
		}

		// The boost table is read as ascending by level. int.MaxValue means no further boost.
		if (level > nextBoostAtLevel[nextBoostAtLevel.Length - 1].level)
			return result;

		for (int i = 0; i < nextBoostAtLevel.Length; i++)
		{
			// Example with boosts at 10, 25, 50: level 10 gives 25, and level 50 gives
			// int.MaxValue.
			if (level < nextBoostAtLevel[i].level)
			{
				result = nextBoostAtLevel[i].level;
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// Get the last boost of level.
	/// </summary>
	/// <param name="level">The level to get.</param>
	/// <param name="position">The type of position to get.</param>
	/// <returns>Returns the last boost of level.</returns>
	public int GetLastBoostAtLevel(int level, Position position)
    {
		int result = 0;

		switch (position)
		{
			case Position.Elevator: nextBoostAtLevel = setting.elevator.nextBoostAtLevel; break;
			case Position.MineShaft: nextBoostAtLevel = setting.mineShaft.nextBoostAtLevel; break;
			case Position.Warehouse: nextBoostAtLevel = setting.warehouse.nextBoostAtLevel; break;
		}

		// Example with boosts at 10, 25, 50: level 30 gives 25, level 60 gives 50, and anything
		// below 10 gives 0.
		if (level < nextBoostAtLevel[0].level)
			return result;

		result = nextBoostAtLevel[nextBoostAtLevel.Length - 1].level;

		for (int i = 0; i < nextBoostAtLevel.Length; i++)
		{
			if (level < nextBoostAtLevel[i].level)
			{
				// i - 1 is never negative because the guard above ensures level >= the first boost
				// level.
				result = nextBoostAtLevel[i - 1].level;
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// Get the total of super cash.
	/// </summary>
	/// <param name="nextLevel">The next level to sum of.</param>
	/// <param name="currentLevel">The current level ready to idle.</param>
	/// <param name="position">The position of boost.</param>
	/// <returns>Returns the total result of super cash</returns>
	public int GetSuperCashBonus(int nextLevel, int currentLevel, Position position)
    {
		int result = 0;

		switch (position)
		{
			case Position.Elevator: nextBoostAtLevel = setting.elevator.nextBoostAtLevel; break;
			case Position.MineShaft: nextBoostAtLevel = setting.mineShaft.nextBoostAtLevel; break;
			case Position.Warehouse: nextBoostAtLevel = setting.warehouse.nextBoostAtLevel; break;
		}

		if (currentLevel > nextBoostAtLevel[nextBoostAtLevel.Length - 1].level)
			return result;

		for (int i = 0; i < nextBoostAtLevel.Length; i++)
		{
            // sum the super cash of boosts between the current and next level
            if (nextBoostAtLevel[i].level > currentLevel && nextBoostAtLevel[i].level <= nextLevel)
            {              
				result += nextBoostAtLevel[i].superCash;
				continue;
            }
		}

		return result;
	}

	/// <summary>
	/// Get the total manager price based on count.
	/// </summary>
	/// <param name="count">The total manager that has been hired.</param>
	/// <param name="position">Where the position of manager located.</param>
	/// <returns>Returns the manager price upon based magnifying count.</returns>
	public double GetManagerPrice(int count, Position position)
	{
		if (position == Position.Elevator)
			return System.Math.Round(setting.elevator.baseManagerPrice * System.Math.Pow(setting.elevator.hireManagerFactor, count));

		if (position == Position.MineShaft)
			return System.Math.Round(setting.mineShaft.baseManagerPrice * System.Math.Pow(setting.mineShaft.hireManagerFactor, count));

		if (position == Position.Warehouse)
			return System.Math.Round(setting.warehouse.baseManagerPrice * System.Math.Pow(setting.warehouse.hireManagerFactor, count));

		return 0;
	}

	/// <summary>
	/// Get the mine shaft price based on magnifying of floor.
	/// </summary>
	/// <param name="floor">The floor to update magnifying price.</param>
	/// <returns>Returns the result of price with cash.</returns>
	public double GetMineShaftPriceWithCash(int floor)
    {
		// Integer division applies the barrier factor once per completed step. Example: base 100,
		// price factor 2, barrier 3, step 5, floor 6 gives 100 * 64 * 3 = 19200.
		return System.Math.Round(setting.mineShaft.baseUnlockPrice *
			System.Math.Pow(setting.mineShaft.unlockPriceFactor, floor) *
			System.Math.Pow(setting.mineShaft.unlockBarrierFactor, floor / setting.mineShaft.barrierUnlockStep));
    }

	/// <summary>
	/// Calculation of how much power of performance.
	/// </summary>
	/// <param name="loop">How many loading passes per trip.</param>
	/// <param name="distance">The distance between exploited object to warehouse.</param>
	/// <param name="speed">The walking speed.</param>
	/// <param name="performance">The mining speed.</param>
	/// <param name="capacity">How much capacity can you hold up.</param>
	/// <returns>Returns the total of power performance.</returns>
	public double GetTotalPerformance(int loop, float distance, float speed, double performance, double capacity)
    {
		// Output per second is one load over the time to fill it loop times plus the walk there
		// and back. Example: 100 / (100/20 + 10/1) gives 7. Math.Round rounds halves to even.
		return System.Math.Round(capacity / (capacity / performance * loop + (distance * 2) / speed));
	}

	/// <summary>
	/// Get the total price of level upgrading.
	/// </summary>
	/// <param name="floor">The floor to requested.</param>
	/// <param name="currentLevel">The current level of mine shaft id.</param>
	/// <param name="step">How much step increaset of level.</param>
	/// <param name="position">Where the position location to charge the price.</param>
	/// <returns>Returns the total price of upgrading.</returns>
	public double GetUpgradePrice(int floor, int currentLevel, int step, Position position)
	{
		float upgradePriceFactor = 0;
		double basePrice = 0;

		switch (position)
		{
			case Position.Elevator:
				{
					basePrice = setting.elevator.baseUpgradePrice;
					upgradePriceFactor = setting.elevator.upgradePriceFactor;
					break;
				}

			case Position.MineShaft:
				{
					// Mine shaft upgrade prices scale with that floor's unlock price.
					basePrice = GetMineShaftPriceWithCash(floor);
					upgradePriceFactor = setting.mineShaft.upgradePriceFactor;
					break;
				}

			case Position.Warehouse:
				{
					basePrice = setting.warehouse.baseUpgradePrice;
					upgradePriceFactor = setting.warehouse.upgradePriceFactor;
					break;
				}
		}

		// progressive price
		float r = (upgradePriceFactor + 100f) / 100f;
		// The sum of step levels starting at currentLevel. Example: base 100, r 1.1, level 0, step
		// 3 gives 100 * 0.331 / 0.1 = 331.
		return System.Math.Round(basePrice * ((System.Math.Pow(r, currentLevel + step) - System.Math.Pow(r, currentLevel)) / (r - 1f)));
	}

	/// <summary>
	/// Calculation of the mine shaft property.
	/// </summary>
	/// <param name="distance">The distance between exploited object to warehouse.</param>
	/// <param name="floor">The floor of mine shaft.</param>
	/// <param name="currentLevel">The current level of mine shaft id.</param>
	/// <param name="step">How much step increaset of level.</param>
	/// <param name="multiplier">The mine multiplier.</param>
	/// <returns>Returns the unlocked property.</returns>
	public MineShaft.Properties GetMineShaftProperty(float distance, int floor, int currentLevel, int step, float multiplier)
    {
		MineShaft.Properties property = new MineShaft.Properties();
		double priceNow = GetMineShaftPriceWithCash(floor);

		// calculate property
		double factor = setting.mineShaft.workerCapacityFactor / System.Math.Pow(setting.mineShaft.workerCapacityFactor, floor);
		// The factor equals workerCapacityFactor^(1 - floor).
		float r = (setting.mineShaft.upgradeBonusFactor + 100f) / 100f;

		// calculate how many miners has unlocked
		int miners = 0;

		for (int i = 0; i < setting.mineShaft.minerBoostAtLevel.Length; i++)
		{
			// Each threshold reached adds a miner. With thresholds 10, 25, 50, level 30 adds 2.
			if (currentLevel + step >= setting.mineShaft.minerBoostAtLevel[i])
				miners++;
		}

		property.floor = floor;
		property.level = currentLevel + step;
		property.walkingSpeed = setting.mineShaft.defaultWalkingSpeed;
		property.miners = setting.mineShaft.defaultMiners + miners;
		// Capacity grows by r for each level above 1 and is scaled by the mine multiplier.
		property.workerCapacity = System.Math.Round(priceNow * factor * System.Math.Pow(r, (currentLevel + step) - 1) * multiplier);
		property.miningSpeed = System.Math.Round(property.workerCapacity / setting.mineShaft.defaultMiningTime);
		property.totalExtraction = GetTotalPerformance(1, distance, property.walkingSpeed, property.miningSpeed, property.workerCapacity);
		return property;
	}

	/// <summary>
	/// Calculation of the elevator property.
	/// </summary>
	/// <param name="distance">The distance between exploited object to warehouse.</param>
	/// <param name="currentLevel">The current level of elevator id.</param>
	/// <param name="step">How much step increaset of level.</param>
	/// <returns>Returns the unlocked property of the elevator.</returns>
	public Elevator.Properties GetElevatorProperty(float distance, int currentLevel, int step)
    {
		Elevator.Properties property = new Elevator.Properties();
		int basePrice = setting.elevator.baseUpgradePrice;
		float r = (setting.elevator.loadFactor + 100f) / 100f;
		float loadBonus = (setting.elevator.upgradeLoadBonusFactor + 100f) / 100f;
		property.level = currentLevel + step;
		property.load = System.Math.Round(r * basePrice * System.Math.Pow(loadBonus, (currentLevel + step) - 1));
		property.loadingSpeed = System.Math.Round(property.load / setting.elevator.defaultLoadingTime);
		// Example: default speed 2, factor 5, level 10 gives 2 + 10 * 0.1 = 3.0, rounded to two
		// decimals.
		property.movementSpeed = (float)System.Math.Round(setting.elevator.defaultMovementSpeed + ((currentLevel + step) * (setting.elevator.defaultMovementSpeed * (setting.elevator.movementSpeedFactor / 100f))), 2);
		property.totalTransportation = GetTotalPerformance(1, distance, property.movementSpeed, property.loadingSpeed, property.load);
		return property;
	}

	/// <summary>
	/// Calculation of the warehouse property.
	/// </summary>
	/// <param name="distance">The distance between exploited object to warehouse.</param>
	/// <param name="currentLevel">The current level of warehouse id.</param>
	/// <param name="step">How much step increaset of level.</param>
	/// <returns>Returns the unlocked property of the warehouse.</returns>
	public Warehouse.Properties GetWarehouseProperty(float distance, int currentLevel, int step)
    {
		Warehouse.Properties property = new Warehouse.Properties();
		int basePrice = setting.warehouse.baseUpgradePrice;
		float r = (setting.warehouse.loadFactor + 100f) / 100f;
		float loadBonus = (setting.warehouse.upgradeLoadBonusFactor + 100f) / 100f;

		// calculate how many transporter has unlocked
		int transporter = 0;

		for (int i = 0; i < setting.warehouse.transporterBoostAtLevel.Length; i++)
		{
			if (currentLevel + step >= setting.warehouse.transporterBoostAtLevel[i])
				transporter++;
		}

		property.level = currentLevel + step;
		property.transporter = setting.warehouse.defaultTransporter + transporter;
		property.loadPerTransporter = System.Math.Round(r * basePrice * System.Math.Pow(loadBonus, (currentLevel + step) - 1));
		property.loadingSpeed = System.Math.Round(property.loadPerTransporter / setting.warehouse.defaultLoadingTime);
		property.walkingSpeed = setting.warehouse.defaultWalkingSpeed;
		// A loop of 2 counts two loading passes per trip.
		property.totalTransportation = GetTotalPerformance(2, distance, property.walkingSpeed, property.loadingSpeed, property.loadPerTransporter);
		return property;
	}
}
