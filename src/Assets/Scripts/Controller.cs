/*
 * Runs one mine of an idle mining game. Start reads the saved data for the selected mine and
 * builds its shafts, elevator, warehouse, fences, managers, boosts and daily gifts, then restores
 * the cash balances and computes idle and offline earnings. Every cash change goes through
 * SetCash, which rechecks what can be afforded: upgrades, new shafts, fences and managers. Each
 * property popup stores targetUpgradeStep, and the matching Upgrade method reads it, so the popup
 * has to be shown before an upgrade is bought. SaveData copies live component state back into data
 * on pause, on quit, or before switching mines; a switch writes the data and reloads the Splash
 * scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using TMPro;
using UnityEngine.SceneManagement;

public class Controller : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to whichever Controller awoke most recently, giving other scripts static
	/// access.
	/// </summary>
	public static Controller instance = null;
	
	/// <summary>
	/// Changed through SetCash everywhere except UnlockMine, which subtracts from it directly.
	/// </summary>
	private double cash;

	/// <summary>
	/// Earning rate computed by UpdateIdleCash; UpdateOfflineCash multiplies it by the time spent
	/// away.
	/// </summary>
	private double idleCash;
    /// <summary>
    /// Offline earnings waiting in the collect popup; CollectIdleCash pays them out and resets them
    /// to zero.
    /// </summary>
    private double offlineCash;
	/// <summary>
	/// Time.time at the last pause; the next pause adds the gap to the tracked active time.
	/// </summary>
	private float activeTime;


	private int superCash;
	/// <summary>
	/// Level count picked by the most recently shown property popup; all three Upgrade methods read
	/// this one shared value.
	/// </summary>
	private int targetUpgradeStep;
	/// <summary>
	/// Either 1 or 2; set to 2 after a rewarded ad and back to 1 after collecting or recalculating.
	/// </summary>
	private int offlineCashFactor	= 1;
	/// <summary>
	/// Steps of 1, 10 and 50 are used as given; any other value makes the popup use the maximum
	/// affordable level count.
	/// </summary>
	private int upgradeElevatorStep = 1;
	private int upgradeMineShaftStep = 1;
	private int upgradeWarehouseStep = 1;
	/// <summary>
	/// Set in Start; the resume branch of OnApplicationPause needs it, so offline cash is never
	/// processed before loading has finished.
	/// </summary>
	private bool firstStartGame;
	/// <summary>
	/// These flags mark which property popup is open, so the CheckUpdate methods can refresh it
	/// whenever cash changes.
	/// </summary>
	private bool elevatorPropertyDisplay;
	private bool warehousePropertyDisplay;
	private bool mineShaftPropertyDisplay;



	private Mineral mineral;
	private Database.Data data;
	/// <summary>
	/// Shaft whose popup is open; CloseMineShaftPopup sets it back to null.
	/// </summary>
	private MineShaft targetMineShaft;
	private List<ItemBoost> itemBoost;
	private List<MineShaft> mineShafts;
	
	[SerializeField]
	private Model			model;
	[SerializeField]
	private Sound			sound;
	[SerializeField]
	private Boost			boost;
	[SerializeField]
	private Rating			rating;
	[SerializeField]
	private Setting			setting;
	[SerializeField]
	private Graphic			graphic;
	[SerializeField]
	private Manager			manager;
	[SerializeField]
	private Database		database;
	[SerializeField]
	private Elevator		elevator;
	[SerializeField]
	private Warehouse		warehouse;
	[SerializeField]
	private Inventory		inventory;
	[SerializeField]
	private DailyGifts		dailyGifts;
	[SerializeField]
	private Environment		environment;
	[SerializeField]
	private CollectItem		collectCash;
	[SerializeField]
	private Transform		barrier;
	[SerializeField]
	private GUIButton		unlockButton;
	[SerializeField]
	private GameObject		debrisParticle;
	[SerializeField]
	private GameObject		mineShaftPrefab;
	[SerializeField]
	private TextMeshPro		unlockSuperCash;
	[SerializeField]
	private TextMeshPro		unlockPriceLabel;
	[SerializeField]
	private Fence[]			fenceGroup;

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{	
		// Raised before loading so later pause and resume events are handled.
		firstStartGame = true;

		data = database.GetData;
		// The order matters. LoadMineFirstTime seeds a fresh save. The elevator, warehouse, fence
		// and manager loaders all read mineShafts, so LoadMineShaft must come before them.
		// Initialize runs last because SetCash touches every component.
		LoadMineFirstTime		();
		LoadEnvironment			();
		LoadDailyGifts			();
		LoadMineShaft			();
		LoadElevator			();
		LoadWarehouse			();
		LoadInventory			();
		LoadManager				();
		LoadFence				();
		LoadBoost				();
		Initialize				();
	}

	private void Initialize()
    {
		// cash starts at 0, so adding the saved value restores it and also runs the first
		// affordability checks.
		SetCash			(data.cash);
		SetSuperCash	(data.superCash);
		// Idle cash must be known first, because offline earnings are calculated from it.
		UpdateIdleCash	();
        UpdateOfflineCash(); 
	}

	private void LoadMineFirstTime()
    {
		// Runs only when no mine entries exist yet; a fresh save is given the configured starting
		// cash before data.Initialize.
		if (data.mine.Count > 0)
			return;

		data.cash = setting.configuration.startedCash;
		data.Initialize();
    }
	
    private void LoadMineShaft()
    {
		mineShafts		= new List<MineShaft>();

		GameObject	mineTarget = null;
		Vector3		offsetPos = Vector3.zero;

		// Each saved shaft is placed one offset lower than the previous one, measured from the
		// barrier's scene position. For example, with an offset of 3 the shaft at index 2 sits 6
		// units below the barrier.
		for (int i = 0; i < data.mine[data.targetMine].mineShaft.Count; i++)
		{
			offsetPos	= barrier.position + Vector3.down * setting.mineShaft.mineShaftOffset * i;
			mineTarget	= Instantiate(mineShaftPrefab, offsetPos, Quaternion.identity);
			
			mineShafts.Add(mineTarget.GetComponent<MineShaft>());
			// The saved property must be assigned before Initialize, which receives this
			// controller.
			mineShafts[i].Property = data.mine[data.targetMine].mineShaft[i];
			mineShafts[i].Initialize(this);
		}

		UpdateBarrier();
	}

	private void LoadElevator()
    {
		// With saved shafts the stored elevator is reused; otherwise the model builds default
		// properties for a depth of one shaft offset.
		if (mineShafts.Count != 0)
		{
			elevator.Property = data.mine[data.targetMine].elevator;
		}
		else
			elevator.Property = model.GetElevatorProperty(setting.mineShaft.mineShaftOffset, 1, 0);

		// The elevator receives this same list object, so shafts added later by UnlockMineShaft
		// are visible to it.
		elevator.MineShafts		= mineShafts;
		elevator.Initialize		(setting.mineShaft.mineShaftOffset);
	}

 	private void LoadEnvironment()
	{
		// The mine index is used directly as a Mineral enum value.
		mineral						= (Mineral)data.targetMine;
		environment.Initialize		(mineral);
	}
    
	private void LoadWarehouse()
	{
		if (mineShafts.Count == 0)
		{
			// The warehouse's working width comes from the distance between its gathering and
			// exploited points.
			float warehouseLocalPosX = warehouse.GatheringPoint.x - warehouse.ExploitedPoint.x;

			warehouse.Property = model.GetWarehouseProperty(warehouseLocalPosX, 1, 0);
		}
		else
		{
			warehouse.Property = data.mine[data.targetMine].warehouse;
		}

		warehouse.Initialize();
	}

	private void LoadFence()
    {
		// A fenceIndex of 0 means it was never set; it is initialised to the first unlock step and
		// the mine entry is written back into the list.
		if (data.mine[data.targetMine].fenceIndex == 0)
		{
			var mine		= data.mine[data.targetMine];
			mine.fenceIndex = setting.mineShaft.barrierUnlockStep;

			data.mine[data.targetMine] = mine;
		}

		// Fewer shafts than the first fence step means no fence applies yet.
		if (mineShafts.Count < setting.mineShaft.barrierUnlockStep)
			return;
		
		// Converts the fence shaft count into a slot in fenceGroup. For example, with a step of 5
		// and fenceIndex 10, the slot is 10/5-1 = 1.
		int fenceArrayIndex = data.mine[data.targetMine].fenceIndex / setting.mineShaft.barrierUnlockStep - 1;

		for (int i = 0; i < fenceGroup.Length; i++)
		{
			if (fenceArrayIndex == i)
			{
				// A fence is restored only when the shaft count has reached fenceIndex; an
				// unlocked fence returns early and leaves the later fences as they are.
				if (mineShafts.Count == data.mine[data.targetMine].fenceIndex)
				{
					if (!data.mine[data.targetMine].fence.locked)
						return;

					Fence.Properties fenceProperty	= data.mine[data.targetMine].fence;
					
					// For a timed unlock still in progress, the time spent offline is taken off
					// the remaining time, which is clamped at zero.
					if (data.mine[data.targetMine].fence.process && !data.mine[data.targetMine].fence.unlock)
					{
						fenceProperty.remaining -= Utilities.GetOfflineTime(data.mine[data.targetMine].offline);

						if (fenceProperty.remaining < 0)
							fenceProperty.remaining = 0;
					}

					fenceGroup[i].Property		= fenceProperty;
					fenceGroup[i].Initialize	(this);
					continue;
				}
			}

			// Fences in earlier slots have already been passed and are hidden.
			if (fenceArrayIndex > i)
				fenceGroup[i].gameObject.SetActive(false);
		}
	}

	private void LoadInventory()
    {
		inventory.Items = data.mine[data.targetMine].itemList;
    }
	
	private void LoadManager()
    {
		// On a mine with no shafts and a resetCount of exactly 1, the stored manager profiles are
		// discarded before loading.
		if (data.mine[data.targetMine].profile.Count > 0 && mineShafts.Count == 0)
		{
			if (data.mine[data.targetMine].resetCount == 1)
				data.mine[data.targetMine].profile.Clear();
		}

		manager.Profiles = data.mine[data.targetMine].profile;

		Profile profile = null;

		// Each assigned profile is attached to the component its position names, and its
		// skillAction is set to trigger that component's skill.
		for (int i = 0; i < data.mine[data.targetMine].profile.Count; i++)
		{
			if (!data.mine[data.targetMine].profile[i].assign)
				continue;

			if (data.mine[data.targetMine].profile[i].position == Position.MineShaft)
			{
				profile = data.mine[data.targetMine].profile[i];

				// The floor is copied into a local so the lambda calls the right shaft later.
				int floor = data.mine[data.targetMine].profile[i].floor;

				profile.skillAction = ()=>
				{
					mineShafts[floor].ManagerSkill();
				};

				mineShafts[data.mine[data.targetMine].profile[i].floor].Profiles = profile;
				mineShafts[data.mine[data.targetMine].profile[i].floor].ManagerAssign();
			}

			if (data.mine[data.targetMine].profile[i].position == Position.Elevator)
			{
				profile = data.mine[data.targetMine].profile[i];

				profile.skillAction = ()=>
				{
					elevator.ManagerSkill();
				};

				elevator.Profiles = data.mine[data.targetMine].profile[i];
				elevator.ManagerAssign();
			}

			if (data.mine[data.targetMine].profile[i].position == Position.Warehouse)
			{
				profile = data.mine[data.targetMine].profile[i];

				profile.skillAction = ()=>
				{
					warehouse.ManagerSkill();
				};
				warehouse.Profiles = data.mine[data.targetMine].profile[i];
				warehouse.ManagerAssign();
			}
		}
	}

    private void LoadBoost()
    {
		// The time spent offline is taken off both the ad boost and each item boost, and each
		// result is clamped at zero.
		int defaultOfflineTime	= Utilities.GetOfflineTime(data.mine[data.targetMine].offline);

		int adsBoostRemaining	= data.mine[data.targetMine].adsBoostRemaining;

		adsBoostRemaining -= defaultOfflineTime;

		if (adsBoostRemaining < 0)
			adsBoostRemaining = 0;

		boost.AdsBoostRemaining = adsBoostRemaining;

		itemBoost = data.mine[data.targetMine].itemBoost;

		for (int i = 0; i < itemBoost.Count; i++)
		{
			itemBoost[i].boostRemaining -= defaultOfflineTime;
			
			if (itemBoost[i].boostRemaining < 0)
				itemBoost[i].boostRemaining = 0;
		}

		// Boosts that have run out are removed from the stored list itself, since itemBoost refers
		// to it.
		itemBoost.RemoveAll(target => target.boostRemaining == 0);

		boost.ItemBoosts = itemBoost;
		boost.ForeverBoost = data.foreverBoost;
		boost.IdleCashBoost = data.idleCashBoost;
		boost.Initialize(setting.boost.duration, setting.boost.maxDuration, setting.boost.effective);
    }

	private void LoadDailyGifts()
    {
		dailyGifts.DailyGift	= data.dailyGifts;

		// An empty lastGift is replaced with the string form of the default DateTime so
		// Convert.ToDateTime can parse it.
		if (data.lastGift == string.Empty)
			data.lastGift = new DateTime().ToString();

        dailyGifts.LastGift		= Convert.ToDateTime(data.lastGift);
		dailyGifts.Initialize	();
    }

	public void UpdateIdleCash()
	{
		// Idle income needs both the elevator and the warehouse to have managers, and only shafts
		// with managers count. The result is the slowest of shafts, elevator and warehouse. For
		// example, shafts 300, elevator 200 and warehouse 250 give 200; with a rate of 5 that
		// becomes round(200/100*5) = 10.
		if (elevator.Profiles != null && warehouse.Profiles != null)
		{
			double miningSpeed = 0;

			for (int i = 0; i < mineShafts.Count; i++)
			{
				if (mineShafts[i].Profiles == null)
					continue;

				miningSpeed += mineShafts[i].Property.totalExtraction;
			}

			double slowestSpeed = miningSpeed;

			if (slowestSpeed > elevator.Property.totalTransportation)
				slowestSpeed = elevator.Property.totalTransportation;

			if (slowestSpeed > warehouse.Property.totalTransportation)
				slowestSpeed = warehouse.Property.totalTransportation;

			idleCash = Math.Round((slowestSpeed / 100) * setting.configuration.idleCashRate);
		}
		else
			idleCash = 0;

		// The super cash price for the next shaft depends on idleCash, so the label and its parent
		// are shown only when there is idle income.
		if (idleCash > 0)
			unlockSuperCash.text = model.GetMineShaftPriceWithSuperCash(mineShafts.Count, idleCash).ToString();

		unlockSuperCash.transform.parent.gameObject.SetActive(idleCash > 0);
		
		graphic.IdleCashDisplay(idleCash);
	}
	private void UpdateBarrier()
    {
		// Once the maximum floor count is built, the barrier is hidden for good.
		if (mineShafts.Count == setting.mineShaft.maxFloor)
		{
			barrier.gameObject.SetActive(false);
			return;
		}

		// At each fence step, the barrier hides while a fence is pending, that is, when fenceIndex
		// equals the shaft count. For example, with a step of 5, 10 shafts and fenceIndex 10, it
		// is hidden; once fenceIndex passes 10 it shows again.
		if (mineShafts.Count % setting.mineShaft.barrierUnlockStep == 0 && mineShafts.Count > 0)
		{
			if (data.mine[data.targetMine].fenceIndex == mineShafts.Count)
			{
				barrier.gameObject.SetActive(false);
				return;
			}

			if (!barrier.gameObject.activeInHierarchy)
				barrier.gameObject.SetActive(true);
		}

		if (mineShafts.Count > 0)
		{
			// The barrier moves one offset below the lowest shaft, which is where the next shaft
			// will be placed.
			barrier.position = mineShafts[mineShafts.Count - 1].transform.position + (Vector3.down * setting.mineShaft.mineShaftOffset);
		}
		
		double price = model.GetMineShaftPriceWithCash(mineShafts.Count);

		unlockButton.Interactable(cash >= price);
		unlockPriceLabel.text = Utilities.ConvertCash(price);
    }

	public void UnlockFence()
	{
		// Advances fenceIndex by one step, so UpdateBarrier sees it past the shaft count and
		// brings the barrier back.
		Database.Mine targetMine		= data.mine[data.targetMine];
		targetMine.fenceIndex			+= setting.mineShaft.barrierUnlockStep;
		data.mine[data.targetMine]		= targetMine;

		// For example, 10 shafts with a step of 5 give slot 1.
		int fenceArrayIndex = mineShafts.Count / setting.mineShaft.barrierUnlockStep - 1;
		
		Instantiate(debrisParticle, fenceGroup[fenceArrayIndex].transform.position, Quaternion.identity);
		fenceGroup[fenceArrayIndex].gameObject.SetActive(false);

		UpdateBarrier();
	}

	private void UpdateFence()
    {
		// Called right after a new shaft is unlocked; it prepares the fence only when the new
		// count lands on a step and is below the maximum.
		if (mineShafts.Count == setting.mineShaft.maxFloor)
			return;

		if (mineShafts.Count % setting.mineShaft.barrierUnlockStep != 0)
			return;

		// The slot comes from the current fenceIndex, and the fence's price comes from the model
		// for this shaft count.
		int fenceArrayIndex = data.mine[data.targetMine].fenceIndex / setting.mineShaft.barrierUnlockStep - 1;

		fenceGroup[fenceArrayIndex].Property	= model.GetFenceProperty(mineShafts.Count);
		fenceGroup[fenceArrayIndex].CanUnlock	(fenceGroup[fenceArrayIndex].Property.cashPrice <= cash);

		fenceGroup[fenceArrayIndex].Initialize	(this);
	}
	
	private void UpdateOfflineCash()
    {
		// Time away is clamped to the maximum storage time, and anything below the minimum earns
		// nothing.
		int offlineTime = Utilities.GetOfflineTime(data.mine[data.targetMine].offline);
		offlineTime = Mathf.Clamp(offlineTime, 0, setting.configuration.maxStorageTime);

		if (offlineTime == 0 || offlineTime < setting.configuration.minStorageTime)
			return;

		// Earnings not yet collected are kept, doubled if an ad was watched, and the new amount is
		// added. For example, idle cash 10 over a time of 600 adds 6000.
		offlineCash = offlineCash * offlineCashFactor + idleCash * offlineTime;
		offlineCashFactor = 1;
		graphic.DoubleIdleCashRefreshDisplay();

		if (offlineCash == 0)
			return;

		graphic.OfflineCashDisplay	(offlineCash, offlineTime);
		graphic.ShowPopup			(true, Graphic.Dialog.Collect);

		// Reads the tracked section count, then increments it before reporting the old value.
		int sectionTime = Tracking.instance.SectionTime;
		Tracking.instance.SectionTime++;
		Tracking.instance.FB_SectionTime(sectionTime);
    }

    private void CheckUnlockNewShaft()
    {
		double price	= model.GetMineShaftPriceWithCash(mineShafts.Count);
		
		unlockButton.Interactable(price <= cash);
    }

 	public void CheckUpdateMineShaft()
	{
		double upgradePrice = 0;
		
		for (int i = 0; i < mineShafts.Count; i++)
		{
			upgradePrice = model.GetUpgradePrice(mineShafts[i].Property.floor, mineShafts[i].Property.level, 1, Position.MineShaft);

			// upgradeCost is a percentage discount; for example, a price of 1000 with 20 becomes
			// 800.
			upgradePrice -= (upgradePrice / 100) * mineShafts[i].Boosts.upgradeCost;

			mineShafts[i].CanUpgrade(upgradePrice <= cash);
		}

		// Refreshes the open popup so its price and button follow the new balance.
		if (mineShaftPropertyDisplay && targetMineShaft != null)
			MineShaftPropertyDisplay(targetMineShaft);
	}

	public void CheckUpdateElevator()
	{
		double upgradePrice = model.GetUpgradePrice(0, elevator.Property.level, 1, Position.Elevator);
		upgradePrice -= (upgradePrice / 100) * elevator.Boosts.upgradeCost;

		elevator.CanUpgrade(upgradePrice <= cash);

		if(elevatorPropertyDisplay)
			ElevatorPropertyDisplay();
	}
    
	public void CheckUpdateWarehouse()
	{
		double upgradePrice = model.GetUpgradePrice(0, warehouse.Property.level, 1, Position.Warehouse);
		upgradePrice	-= (upgradePrice / 100) * warehouse.Boosts.upgradeCost;

		warehouse.CanUpgrade(upgradePrice <= cash);

		if(warehousePropertyDisplay)
			WarehousePropertyDisplay();
	}

	private void CheckUnlockFence()
    {
		if (mineShafts.Count == setting.mineShaft.maxFloor)
			return;

		if (mineShafts.Count < setting.mineShaft.barrierUnlockStep)
			return;

		int fenceArrayIndex = mineShafts.Count / setting.mineShaft.barrierUnlockStep - 1;
		
		if (fenceGroup[fenceArrayIndex].Property.process)
			return;

		double cashPrice		= fenceGroup[fenceArrayIndex].Property.cashPrice;
		fenceGroup[fenceArrayIndex].CanUnlock(cashPrice <= cash);
	}

	public void CheckHireManager()
    {
		double price	= 0;

		// When several manager displays are flagged, the last matching check sets the price.
		if (manager.ElevatorManagerDisplay)
			price = model.GetManagerPrice(data.mine[data.targetMine].elevatorRecruitment, Position.Elevator);

		if (manager.MineShaftManagerDisplay)
			price = model.GetManagerPrice(data.mine[data.targetMine].mineShaftRecruitment, Position.MineShaft);

		if (manager.WarehouseManagerDisplay)
			price = model.GetManagerPrice(data.mine[data.targetMine].warehouseRecruitment, Position.Warehouse);

		manager.UpdateHireManager(price, price <= cash);
	}

	/// <summary>
	/// Adds the value, so a negative value spends super cash.
	/// </summary>
	public void SetSuperCash(int	value)
	{
		superCash	+= value;
		graphic.SuperCashDisplay(superCash);
	}

	public void DoubleIdleCashReward()
    {
		// The double payout runs only from the ad's success callback; a failed ad or no available
		// ad shows a notice.
		if (MyAdvertisement.instance.IsReady())
			MyAdvertisement.instance.ShowReward(()=>
			{
				DoubleIdleCash();
				Tracking.instance.FB_CompleteAdvertisement("DoubleOfflineCash");
			}, 
			()=>
			{
				Notify.instance.ShowNotification("No video rewarded.");
				Sound.instance.Play("Notification");
			});
		else
        {
			Notify.instance.ShowNotification("No video rewarded.");
			Sound.instance.Play("Notification");
		}
    }

    private void DoubleIdleCash()
    {
		// Changes only the factor and the display; the money itself is paid by CollectIdleCash.
		offlineCashFactor		= 2;

		int time = Mathf.Clamp(Utilities.GetOfflineTime(data.mine[data.targetMine].offline), 0, setting.configuration.maxStorageTime);
		graphic.OfflineCashDisplay(offlineCash * offlineCashFactor, time);
		graphic.DoubleIdleCashRewardedDisplay();
	}

	public void CollectIdleCash()
    {
		// Payout equals pending cash × factor × idle cash boost; for example, 6000 × 2 × 1 =
		// 12000.
		collectCash.Collect(offlineCash * offlineCashFactor * data.idleCashBoost);
		offlineCash					= 0;
		offlineCashFactor			= 1;

		graphic.DoubleIdleCashRefreshDisplay();
		graphic.ShowPopup			(false, Graphic.Dialog.Collect);

		Sound.instance.Play("Collect");
	}

	public double GetInstantCash()
	{
		return model.GetInstantCash(idleCash);
	}
    public Mineral GetMineral
    {
        get { return mineral; }
    }
    
    public Database.Data Data
    {
		get { return data; }
		set { data = value; }
    }
    public List<MineShaft> MineShafts
    {
        get {return mineShafts;}
    }
	public Profile GetManagerProfile(Position position)
    {
		// The price uses the recruitment count before it is incremented; the incremented count is
		// written back into the mine entry and the price is charged through SetCash.
		int recruitment = 0;

		Database.Mine mine = data.mine[data.targetMine];

		switch (position)
		{
			case Position.MineShaft:
				recruitment = data.mine[data.targetMine].mineShaftRecruitment;
				mine.mineShaftRecruitment++;
				data.mine[data.targetMine] = mine;
				break;

			case Position.Elevator:
				recruitment = data.mine[data.targetMine].elevatorRecruitment;
				mine.elevatorRecruitment++;
				data.mine[data.targetMine] = mine;
				break;

			case Position.Warehouse:
				recruitment = data.mine[data.targetMine].warehouseRecruitment;
				mine.warehouseRecruitment++;
				data.mine[data.targetMine] = mine;
				break;
		}

		double price = model.GetManagerPrice(recruitment, position);
		SetCash(-price);

        return model.GetManagerProfile(position, price);
    }

    public int GetSuperCash
    {
        get{return superCash;}
    }
    
    /// <summary>
    /// The single route for changing cash; pass a negative value to spend. Every affordability
    /// check reruns after each change.
    /// </summary>
    public void SetCash(double value)
	{
		cash		+= value;
		graphic.CashDisplay(cash);
		CheckUpdateMineShaft	();
		CheckUpdateElevator		();
		CheckUpdateWarehouse	();
		CheckUnlockNewShaft		();
		CheckUnlockFence		();
		CheckHireManager		();
	}
	/// <summary>
	/// Each step setter redraws its popup right away so the new step's price shows.
	/// </summary>
	public void SetUpgradeElevatorStep(int step)
    {
		upgradeElevatorStep = step;
		graphic.UpgradeStepDisplay(step, Position.Elevator);
		ElevatorPropertyDisplay();
	}
	public void SetUpgradeMineShaftStep(int step)
	{
		upgradeMineShaftStep = step;
		graphic.UpgradeStepDisplay(step, Position.MineShaft);
		// Uses targetMineShaft, so a shaft popup must have been opened first.
		MineShaftPropertyDisplay(targetMineShaft);
	}
	public void SetUpgradeWarehouseStep(int step)
	{
		upgradeWarehouseStep = step;

		graphic.UpgradeStepDisplay(step, Position.Warehouse);
		WarehousePropertyDisplay();
	}
    public void UnlockMineShaftWithSuperCash()
    {
		// The price depends on both the shaft count and idleCash, so it is read before
		// UnlockMineShaft changes either.
		int price = model.GetMineShaftPriceWithSuperCash(mineShafts.Count, idleCash);

		if (price > superCash)
		{
			Notify.instance.ShowNotification("Not enough super cash.");
			Sound.instance.Play("Notification");

			return;
		}

		// Unlock first so UpdateFence and UpdateBarrier see the new count, then spend and
		// recalculate idle income.
		UnlockMineShaft			();
		UpdateFence				();
		SetSuperCash			(-price);
		UpdateIdleCash			();
		UpdateBarrier			();
		Tracking.instance.FB_CashItem("UnlockMineShaft", price.ToString());
    }

	public void UnlockMineShaftWithCash()
	{
		double price	= model.GetMineShaftPriceWithCash(mineShafts.Count);

		if (price > cash)
			return;

		UnlockMineShaft	();
		UpdateFence		();
		SetCash			(-price);
		UpdateIdleCash	();
        UpdateBarrier   ();
	}

    private void UnlockMineShaft()
    {
		Vector3 position = Vector3.zero;

		// The first shaft goes where the barrier stands; every later shaft goes one offset below
		// the last.
		if (mineShafts.Count == 0)
			position = barrier.position;
		else
			position = mineShafts[mineShafts.Count - 1].transform.position + Vector3.down * setting.mineShaft.mineShaftOffset;
		
        GameObject mine = Instantiate(mineShaftPrefab, position, Quaternion.identity);
        // The debris effect is placed at x = 0 and z = 0, at the new shaft's height.
        Instantiate(debrisParticle, Vector3.up * position.y, Quaternion.identity);
        mineShafts.Add(mine.GetComponent<MineShaft>());
		
		float localPosX			= mineShafts[mineShafts.Count - 1].ExploitedPoint.x - mineShafts[mineShafts.Count - 1].GatheringPoint.x;
		float mult				= model.GetMineMultiplier((Mineral)data.targetMine, data.mine[data.targetMine].resetCount);

		// New shafts start from the model's level-1 properties, scaled by the mine and reset-count
		// multiplier.
		MineShaft.Properties targetProperty	= model.GetMineShaftProperty(localPosX, mineShafts.Count - 1, 1, 0, mult);

		mineShafts[mineShafts.Count - 1].Property	= targetProperty;
		mineShafts[mineShafts.Count - 1].Initialize(this);

		// Added to the saved list as well, which keeps the count in step with mineShafts for
		// SaveData's loop.
		data.mine[data.targetMine].mineShaft.Add(targetProperty);

        // The new total depth is used to work out the elevator's performance and extend its cable.
        float scrollPos = setting.mineShaft.mineShaftOffset * mineShafts.Count;
        double speed    = model.GetTotalPerformance(1, scrollPos, elevator.Property.movementSpeed, elevator.Property.loadingSpeed, elevator.Property.load);
        
        elevator.UpdateCable(mineShafts.Count - 1, setting.mineShaft.mineShaftOffset, speed);
		sound.Play("Explosion");

        // Asks for a rating once five shafts exist, unless a rating is already recorded.
        if (mineShafts.Count == 5 && rating.Rated == 0)
            graphic.ShowPopup(true, Graphic.Dialog.Rating);

		Tracking.instance.FB_FloorUnlocked(Enum.GetNames(typeof(Mineral))[data.targetMine], mineShafts.Count);
    }

	public void UpgradeElevator()
	{
		// Uses targetUpgradeStep from ElevatorPropertyDisplay; the check uses the unrounded
		// discounted price.
		double upgradePrice = model.GetUpgradePrice(0, elevator.Property.level, targetUpgradeStep, Position.Elevator);
		upgradePrice -= (upgradePrice / 100) * elevator.Boosts.upgradeCost;

		if (cash < upgradePrice)
			return;

		// The super cash bonus covers the levels from the current one up to the current level plus
		// the step.
		int bonus = model.GetSuperCashBonus(elevator.Property.level + targetUpgradeStep, elevator.Property.level, Position.Elevator);
		
		if (bonus > 0)
        {
			SetSuperCash(bonus);
			sound.Play("Bonus");
		}

		elevator.Upgrade		(model.GetElevatorProperty(setting.mineShaft.mineShaftOffset * mineShafts.Count

		,elevator.Property.level, targetUpgradeStep));

		// Paid after Upgrade, so the popup and the checks triggered by SetCash see the new level.
		SetCash					(-upgradePrice);
		ElevatorPropertyDisplay	();
		UpdateIdleCash			();
		Sound.instance.Play		("Upgrade");
	}

	public void UpgradeMineShaft()
	{
		double upgradePrice = model.GetUpgradePrice(targetMineShaft.Property.floor, targetMineShaft.Property.level, targetUpgradeStep, Position.MineShaft);
		upgradePrice -= (upgradePrice / 100) * targetMineShaft.Boosts.upgradeCost;

		if (cash < upgradePrice)
			return;

		// The same width as the popup preview, so the upgrade matches the property shown.
		float localPositionX	= targetMineShaft.ExploitedPoint.x - targetMineShaft.GatheringPoint.x;
		int bonus				= model.GetSuperCashBonus(targetMineShaft.Property.level + targetUpgradeStep, targetMineShaft.Property.level, Position.MineShaft);
		
		if (bonus > 0)
        {
			SetSuperCash(bonus);
			sound.Play("Bonus");
		}
	
		float mult				= model.GetMineMultiplier((Mineral)data.targetMine, data.mine[data.targetMine].resetCount);

		targetMineShaft.Upgrade	(model.GetMineShaftProperty(localPositionX, targetMineShaft.Property.floor, targetMineShaft.Property.level, targetUpgradeStep, mult));
        SetCash(-upgradePrice);
		MineShaftPropertyDisplay(targetMineShaft);
		UpdateIdleCash();
		Sound.instance.Play("Upgrade");
	}
	public void UpgradeWarehouse()
	{
		double upgradePrice = model.GetUpgradePrice(0, warehouse.Property.level, targetUpgradeStep, Position.Warehouse);
		upgradePrice -= (upgradePrice / 100) * warehouse.Boosts.upgradeCost;

		if (cash < upgradePrice)
			return;

		float localPositionX	= warehouse.GatheringPoint.x - warehouse.ExploitedPoint.x;
		int bonus				= model.GetSuperCashBonus(warehouse.Property.level + targetUpgradeStep, warehouse.Property.level, Position.Warehouse);
		
		if (bonus > 0)
        {
			SetSuperCash(bonus);
			sound.Play("Bonus");
		}

		warehouse.Upgrade		(model.GetWarehouseProperty	(localPositionX

		, warehouse.Property.level, targetUpgradeStep));

		SetCash					(-upgradePrice);
		WarehousePropertyDisplay();
		UpdateIdleCash			();
		Sound.instance.Play		("Upgrade");
	}
	
	public void WarehousePropertyDisplay()
	{
		warehousePropertyDisplay = true;
		
		// A step other than 1, 10 or 50 means the maximum affordable; the clamp guarantees at
		// least one level.
		if (upgradeWarehouseStep != 1 && upgradeWarehouseStep != 10 && upgradeWarehouseStep != 50)
			targetUpgradeStep = model.GetMaxUpgradeLevel(cash, 0, warehouse.Property.level, Position.Warehouse, warehouse.Boosts.upgradeCost);
		else
			targetUpgradeStep = upgradeWarehouseStep;

		targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, int.MaxValue);
		int superCashBonus		= model.GetSuperCashBonus(warehouse.Property.level + targetUpgradeStep, warehouse.Property.level, Position.Warehouse);
		double upgradePrice		= model.GetUpgradePrice(0, warehouse.Property.level, targetUpgradeStep, Position.Warehouse);
		upgradePrice			-= (upgradePrice / 100) * warehouse.Boosts.upgradeCost;
		// Rounded only for display and for the button; UpgradeWarehouse compares using the
		// unrounded price.
		upgradePrice			= Math.Round(upgradePrice);

		graphic.BonusSuperCashDisplay	(superCashBonus, Position.Warehouse);
		graphic.LevelDisplay			(warehouse.Property.level, Position.Warehouse);
		graphic.NextBoostAtLevelDisplay (model.GetNextBoostAtLevel(warehouse.Property.level, Position.Warehouse), Position.Warehouse);
		graphic.LevelSlideDisplay		(warehouse.Property.level

			, model.GetNextBoostAtLevel(warehouse.Property.level, Position.Warehouse)
			, model.GetLastBoostAtLevel(warehouse.Property.level, Position.Warehouse), targetUpgradeStep, Position.Warehouse);

		float localPositionX			= warehouse.GatheringPoint.x - warehouse.ExploitedPoint.x;
		// The property after the upgrade, shown next to the current one as a preview.
		Warehouse.Properties progress	= model.GetWarehouseProperty(localPositionX, warehouse.Property.level, targetUpgradeStep);
		
		graphic.WarehousePropertyDisplay(warehouse.Property, progress);
		graphic.UpgradePriceDisplay		(Utilities.ConvertCash(upgradePrice), Position.Warehouse);
		graphic.UpgradeLevelDisplay		(targetUpgradeStep, Position.Warehouse);
		graphic.UpgradeButtonDisplay	(upgradePrice <= cash, Position.Warehouse);
		graphic.ShowPopup				(true, Graphic.Dialog.Warehouse);
	}

    public void ElevatorPropertyDisplay()
    {
		elevatorPropertyDisplay = true;
		
		if (upgradeElevatorStep != 1 && upgradeElevatorStep != 10 && upgradeElevatorStep != 50)
			targetUpgradeStep = model.GetMaxUpgradeLevel(cash, 0, elevator.Property.level, Position.Elevator, elevator.Boosts.upgradeCost);
		else
			targetUpgradeStep = upgradeElevatorStep;

		targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, int.MaxValue);
		int superCashBonus		= model.GetSuperCashBonus(elevator.Property.level + targetUpgradeStep, elevator.Property.level, Position.Elevator);
		double upgradePrice		= model.GetUpgradePrice(0, elevator.Property.level, targetUpgradeStep, Position.Elevator);
		upgradePrice			-= (upgradePrice / 100) * elevator.Boosts.upgradeCost;
		upgradePrice			= Math.Round(upgradePrice);

		graphic.BonusSuperCashDisplay	(superCashBonus, Position.Elevator);
		graphic.LevelDisplay			(elevator.Property.level, Position.Elevator);
		graphic.NextBoostAtLevelDisplay (model.GetNextBoostAtLevel(elevator.Property.level, Position.Elevator), Position.Elevator);
		graphic.LevelSlideDisplay		(elevator.Property.level

			, model.GetNextBoostAtLevel(elevator.Property.level, Position.Elevator)
			, model.GetLastBoostAtLevel(elevator.Property.level, Position.Elevator), targetUpgradeStep, Position.Elevator);

		// The preview depth is the full shaft stack, one offset for each shaft.
		Elevator.Properties progress = model.GetElevatorProperty(setting.mineShaft.mineShaftOffset * mineShafts.Count, elevator.Property.level, targetUpgradeStep);

		graphic.ElevatorPropertyDisplay	(elevator.Property, progress);
		graphic.UpgradePriceDisplay		(Utilities.ConvertCash(upgradePrice), Position.Elevator);
		graphic.UpgradeLevelDisplay		(targetUpgradeStep, Position.Elevator);
		graphic.UpgradeButtonDisplay	(upgradePrice <= cash, Position.Elevator);
		graphic.ShowPopup				(true, Graphic.Dialog.Elevator);
    }

	public void MineShaftPropertyDisplay(MineShaft mineShaft)
	{
		mineShaftPropertyDisplay	= true;
		// Remembered so CheckUpdateMineShaft and SetUpgradeMineShaftStep can redraw this shaft's
		// popup.
		targetMineShaft			= mineShaft;
		
		if (upgradeMineShaftStep != 1 && upgradeMineShaftStep != 10 && upgradeMineShaftStep != 50)
			targetUpgradeStep = model.GetMaxUpgradeLevel(cash, mineShaft.Property.floor, mineShaft.Property.level, Position.MineShaft, targetMineShaft.Boosts.upgradeCost);
		else
			targetUpgradeStep = upgradeMineShaftStep;
		
		targetUpgradeStep = Mathf.Clamp(targetUpgradeStep, 1, int.MaxValue);
		int superCashBonus		= model.GetSuperCashBonus(mineShaft.Property.level + targetUpgradeStep, mineShaft.Property.level, Position.MineShaft);
		double upgradePrice		= model.GetUpgradePrice(mineShaft.Property.floor, mineShaft.Property.level, targetUpgradeStep, Position.MineShaft);
		upgradePrice			-= (upgradePrice / 100) * mineShaft.Boosts.upgradeCost;
		upgradePrice			= Math.Round(upgradePrice);

		graphic.BonusSuperCashDisplay	(superCashBonus, Position.MineShaft);
		graphic.LevelDisplay			(mineShaft.Property.level, Position.MineShaft);
		graphic.NextBoostAtLevelDisplay (model.GetNextBoostAtLevel(mineShaft.Property.level, Position.MineShaft), Position.MineShaft);
		graphic.LevelSlideDisplay		(mineShaft.Property.level

			, model.GetNextBoostAtLevel(mineShaft.Property.level, Position.MineShaft)
			, model.GetLastBoostAtLevel(mineShaft.Property.level, Position.MineShaft), targetUpgradeStep, Position.MineShaft);

		float localPositionX		= mineShaft.ExploitedPoint.x - mineShaft.GatheringPoint.x;
		// The same multiplier as UpgradeMineShaft, so the preview matches the result.
		float mult					= model.GetMineMultiplier((Mineral)data.targetMine, data.mine[data.targetMine].resetCount);
		MineShaft.Properties progress	= model.GetMineShaftProperty(localPositionX, mineShaft.Property.floor, mineShaft.Property.level, targetUpgradeStep, mult);

		graphic.MineShaftPropertyDisplay(mineShaft.Property, progress);
		graphic.UpgradePriceDisplay		(Utilities.ConvertCash(upgradePrice), Position.MineShaft);
		graphic.UpgradeLevelDisplay		(targetUpgradeStep, Position.MineShaft);
		graphic.UpgradeButtonDisplay	(upgradePrice <= cash, Position.MineShaft);
		graphic.ShowPopup				(true, Graphic.Dialog.MineShaft);
	}

	public void InventoryDisplay()
    {
		graphic.ShowPopup(true, Graphic.Dialog.Inventory);
    }

    public void SettingDisplay()
    {
		graphic.ShowPopup(true, Graphic.Dialog.Setting);
    }
    public void CloseElevatorPopup()
    {
		elevatorPropertyDisplay = false;
		graphic.ShowPopup(false, Graphic.Dialog.Elevator);
    }
    public void CloseMineShaftPopup()
    {
		// Clearing the target stops CheckUpdateMineShaft from reopening the popup.
		targetMineShaft = null;
		mineShaftPropertyDisplay = false;
		graphic.ShowPopup(false, Graphic.Dialog.MineShaft);
    }
    public void CloseWarehousePopup()
    {
		warehousePropertyDisplay = false;
		graphic.ShowPopup(false, Graphic.Dialog.Warehouse);
    }

    public void CloseSettingPopup()
    {
		graphic.ShowPopup(false, Graphic.Dialog.Setting);
    }

	public void CloseInventoryPopup()
	{
		graphic.ShowPopup(false, Graphic.Dialog.Inventory);
	}

    private void OnApplicationPause(bool paused)
    {
        // Pausing saves and writes the data, then adds this session's seconds to the tracked
        // active time.
        if (paused)
        {
			SaveData();
			database.SetData(data);
			Tracking.instance.ActiveTime = Tracking.instance.ActiveTime + Mathf.RoundToInt(Time.time - activeTime);
			Tracking.instance.FB_ActiveTime(Tracking.instance.ActiveTime);
			activeTime = Time.time;
        }

        // On resume, offline earnings and daily gifts are recalculated from the timestamp saved at
        // pause.
        if (!paused && firstStartGame)
        {
			UpdateOfflineCash	();
			dailyGifts.Initialize();
        }
    }

    private void OnApplicationQuit()
    {
		SaveData();
		database.SetData(data);
   
    }

	public void SaveData()
    {
		// Copies live values into data; Database.SetData is called separately by the callers that
		// persist it.
		data.cash				= cash;
		data.superCash			= superCash;
		data.dailyGifts			= dailyGifts.DailyGift;
		data.foreverBoost		= boost.ForeverBoost;
		data.idleCashBoost		= boost.IdleCashBoost;
		data.lastGift			= dailyGifts.LastGift.ToString();

		Database.Mine mine		= data.mine[data.targetMine];
		
		mine.idleCash			= idleCash;
		mine.elevator			= elevator.Property;
		mine.warehouse			= warehouse.Property;
		mine.profile			= manager.Profiles;
		mine.itemList			= inventory.Items;
		mine.itemBoost			= boost.ItemBoosts;
		// This timestamp is what GetOfflineTime measures from on the next load or resume.
		mine.offline			= DateTime.Now.ToString();
		mine.adsBoostRemaining	= boost.AdsBoostRemaining;

		// Fence state is saved only while a fence is pending at the current shaft count.
		if (mineShafts.Count == data.mine[data.targetMine].fenceIndex && mineShafts.Count < setting.mineShaft.maxFloor && mineShafts.Count > 0)
		{
			int fenceArrayIndex		= mineShafts.Count / setting.mineShaft.barrierUnlockStep - 1;
			mine.fence				= fenceGroup[fenceArrayIndex].Property;
		}

		// Loops over the saved list and copies each live shaft's current property into it by
		// index.
		for (int i = 0; i < mine.mineShaft.Count; i++)
		{
			mine.mineShaft[i]	= mineShafts[i].Property;
		}

		data.mine[data.targetMine] = mine;
    }

    /// <summary>
    /// Checks against the mine's price, subtracts the cash directly, adds a freshly initialised
    /// mine, then enters the given index.
    /// </summary>
    public void UnlockMine(int index)
    {
		double price = model.GetMineUnlockPrice((Mineral)index);

		if(price <= cash)
        {
			cash		-= price;
			Database.Mine	dataMine;

			dataMine = new Database.Mine();
			dataMine.Initialize();
			
			data.mine.Add(dataMine);
			EnterMine(index);
		}
        else
        {
			Notify.instance.ShowNotification("Not enough cash.");
			Sound.instance.Play("Notification");
        }
	}

	public void ResetMine(int index)
    {
		// The price is for the next reset number; for example, a mine already reset once is priced
		// for reset 2.
		double price	= model.GetPrestigePrice((Mineral)index, data.mine[index].resetCount + 1);

		if (price <= cash)
		{
			SetCash(-price);
			SetSuperCash(model.GetSuperCashBonusOnReset((Mineral)index));

			// Saves first so the new cash and super cash are stored before the mine entry is
			// reinitialised.
			SaveData();

			Database.Mine mine	= data.mine[index];

			// Initialize clears the mine, so the reset count is kept aside and stored again, plus
			// one.
			int resetcount		= mine.resetCount;
			mine.Initialize();
			mine.resetCount		= resetcount + 1;
			data.mine[index]	= mine;

			LoadMine(index);
		}
		else
		{
			Notify.instance.ShowNotification("Not enough cash.");
			Sound.instance.Play("Notification");
		}
	}

    public void EnterMine(int index)
    {
		// Saves the current mine before the target changes.
		SaveData();
		LoadMine(index);
	}

	private void LoadMine(int index)
	{
		// Start reads data.targetMine, so it is set and written out before the scene reloads.
		data.targetMine = index;

		database.SetData(data);
		SceneManager.LoadScene("Splash");
    }
}
