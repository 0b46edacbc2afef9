/*
 * Follows cash from the mine shaft through the elevator and the warehouse into the player's cash,
 * checking amounts after fixed waits. A trip starts with an appoint, and the button stays off
 * until the worker is back; a hired manager keeps making trips without one. Shared helpers read
 * the private cash, hire with a fixed random seed and prepare a shaft holding five loads.
 */
using System.Reflection;
using Xunit;

/// <summary>Mining, the elevator, the warehouse: the cash's way from the shaft to the player.</summary>
public class WorkTests : GameTest
{
    /// <summary>The player's cash (Controller keeps it private; labels round it).</summary>
    internal static double Cash() => (double)typeof(Controller).GetField("cash", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Find<Controller>());

    /// <summary>Hires a manager for the workplace; the seed picks its experience and skill (Model draws them at random).</summary>
    internal static void Hire(string workplace, int seed = 0)
    {
        Play($"click {workplace}.managerButton");
        // The seed is set after the popup opens and right before the hire, so no other random draw
        // comes between it and the manager's.
        UnityEngine.Random.InitState(seed);
        Play("click Manager.hireButton", "call Manager CloseManagerPopup");
    }

    /// <summary>The first shaft upgraded by 50 levels (five miners) after one appoint: five loads of its workerCapacity.</summary>
    internal static void MinedShaft() => Play("call Controller SetCash 1000000", "click Controller.unlockButton",
        "click MineShaft.levelButton", "call Controller SetUpgradeMineShaftStep 50", "click Graphic.mineShaftPopup.upgradeButton",
        "call Controller CloseMineShaftPopup", "click MineShaft.appointButton", "wait 10");

    [Fact]
    public void AppointedMinersBringWorkerCapacityEachTripAndRestUnlessManaged()
    {
        // The first shaft's miners start a single trip.
        Play("click Controller.unlockButton", "click MineShaft.appointButton");
        var shaft = Find<MineShaft>();
        Assert.Equal("off", Shown("MineShaft#1.appointButton"));
        // One trip brings the shaft's workerCapacity of 20, after which the appoint button is
        // usable again.
        Play("wait 7");
        Assert.Equal(20, shaft.Property.workerCapacity);
        Assert.Equal("20", Shown("MineShaft#1.cashLabel"));
        Assert.Null(Shown("MineShaft#1.appointButton"));

        Play("call Controller SetCash 100");
        Hire("MineShaft");
        // In 32 s five more 6 s trips add 100 to the 20 already there.
        Play("wait 32");
        Assert.Equal("120", Shown("MineShaft#1.cashLabel")); // a trip every 6 s without a rest
        Assert.Equal("off", Shown("MineShaft#1.appointButton"));
    }

    [Fact]
    public void ElevatorLiftsShaftCashUpToItsLoadAndLoopsWithAManager()
    {
        MinedShaft();
        var shaft = Find<MineShaft>();
        var elevator = Find<Elevator>();
        // Everything mined and one elevator load, taken before the elevator moves.
        double mined = shaft.Property.cash, load = elevator.Property.load;
        Assert.Equal(5 * shaft.Property.workerCapacity, mined);
        Play("click Elevator.appointButton", "wait 8");
        // One appoint lifts exactly one load and leaves the rest in the shaft.
        Assert.Equal(load, elevator.Property.cash);
        Assert.Equal(mined - load, shaft.Property.cash);
        Assert.Null(Shown("Elevator.appointButton"));

        Hire("Elevator");
        Play("wait 20");
        // 20 s with a manager lift at least three loads, while the shaft and the elevator together
        // still hold all that was mined.
        Assert.True(elevator.Property.cash >= 3 * load, elevator.Property.cash.ToString());
        Assert.Equal(mined, shaft.Property.cash + elevator.Property.cash);
    }

    [Fact]
    public void WarehouseCarriesTheElevatorsCashIntoThePlayersCash()
    {
        // One trip of 20 is mined and lifted to the elevator.
        Play("click Controller.unlockButton", "click MineShaft.appointButton", "wait 7", "click Elevator.appointButton", "wait 5");
        Assert.Equal("20", Shown("Elevator.cashLabel"));
        Play("click Warehouse.appointButton");
        Assert.Equal("off", Shown("Warehouse.appointButton"));
        Play("wait 7");
        // The 10 left after the first shaft, plus the 20 carried.
        Assert.Equal("30", Shown("Graphic.mainScreen.cash"));
        Assert.Equal("0", Shown("Elevator.cashLabel"));
        Assert.Null(Shown("Warehouse.appointButton"));
    }

    [Fact]
    public void WarehouseCarriesAtMostItsLoadTimesTheIncomeBoostAndLoopsWithAManager()
    {
        MinedShaft();
        // Ten elevator levels give it a load large enough that more than four warehouse loads
        // wait.
        Play("click Elevator.levelButton", "call Controller SetUpgradeElevatorStep 10", "click Graphic.elevatorPopup.upgradeButton",
            "call Controller CloseElevatorPopup", "click Elevator.appointButton", "wait 8");
        var elevator = Find<Elevator>();
        double load = Find<Warehouse>().Property.loadPerTransporter, lifted = elevator.Property.cash, cash = Cash();
        Assert.True(lifted > 4 * load, lifted.ToString());

        Play("click Warehouse.appointButton", "wait 7");
        // Without a boost, one round takes one load from the elevator and adds the same to the
        // player's cash.
        Assert.Equal(cash + load, Cash());
        Assert.Equal(lifted - load, elevator.Property.cash);

        Play("call Boost AddAdsBoost", "click Warehouse.appointButton", "wait 7");
        // With the ad boost the player gets twice the load, while the elevator gives up only one
        // load.
        Assert.Equal(cash + 3 * load, Cash());
        Assert.Equal(lifted - 2 * load, elevator.Property.cash);

        Hire("Warehouse"); // 50, then a round every 6 s while the boost lasts
        Play("wait 13");
        // Hiring costs 50; then two boosted rounds in 13 s add 4 loads to the cash and take 2
        // loads from the elevator.
        Assert.Equal(cash + 7 * load - 50, Cash());
        Assert.Equal(lifted - 4 * load, elevator.Property.cash);
        Assert.Equal("off", Shown("Warehouse.appointButton"));
    }
}
