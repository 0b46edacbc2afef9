/*
 * Checks the upgrade popups opened by the level buttons of a mine shaft, the elevator and the
 * warehouse. It tests the price shown for each step, the bonuses previewed, and what pressing
 * upgrade takes and gives. The step is switched through Controller calls and read back from the
 * name of the handle's parent, while the popup labels are read through Shown.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The level buttons' upgrade popups of a mine shaft, the elevator and the warehouse.</summary>
public class UpgradeTests : GameTest
{
    /// <summary>The step (x1, x10, x50, max) under the popup's upgrade handle.</summary>
    static string Handle(string popup)
    {
        // The popup field is private on Graphic and is looked up by the name passed in; its
        // upgradeHandle field is public.
        var graphic = Find<Graphic>();
        var value = typeof(Graphic).GetField(popup, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(graphic);
        var handle = (RectTransform)value.GetType().GetField("upgradeHandle").GetValue(value);
        // The parent's name is the step the handle sits on, such as x10 or max.
        return handle.parent.name;
    }

    [Fact]
    public void ShaftPopupShowsEachStepsPriceAndUpgradingPaysAndRaisesTheLevel()
    {
        // 20 less 10 for the shaft, plus 890.
        Play("click Controller.unlockButton", "call Controller SetCash 890", "click MineShaft.levelButton"); // cash 900
        Assert.Contains("mineShaftPopup", Play("show"));
        Assert.Equal("Level 1", Shown("Graphic.mineShaftPopup.level"));
        Assert.Equal("Next boost at level 10", Shown("Graphic.mineShaftPopup.nextBoostAtLevel"));
        Assert.Equal("20", Shown("Graphic.mineShaftPopup.workerCapacity"));
        Assert.Equal("+2", Shown("Graphic.mineShaftPopup.bonusWorkerCapacity"));
        Assert.Equal("11", Shown("Graphic.mineShaftPopup.upgradePrice"));
        Assert.Equal("x1 Level", Shown("Graphic.mineShaftPopup.upgradeLevel"));
        Assert.Null(Shown("Graphic.mineShaftPopup.superCashBonusLabel"));

        Play("call Controller SetUpgradeMineShaftStep 10");
        Assert.Equal("x10", Handle("mineShaftPopup"));
        Assert.Equal("233", Shown("Graphic.mineShaftPopup.upgradePrice"));
        Assert.Equal("+2", Shown("Graphic.mineShaftPopup.bonusMiners")); // miners join at levels 5 and 10
        // Ten levels pass level 10, so the popup previews that boost's 5 super cash.
        Assert.Equal("+5", Shown("Graphic.mineShaftPopup.superCashBonusLabel"));
        // The 900 cash covers 233, so the button is on; these asserts read null for an enabled
        // button and off for a disabled one.
        Assert.Null(Shown("Graphic.mineShaftPopup.upgradeButton"));

        Play("call Controller SetUpgradeMineShaftStep 50");
        // 83K is far above the 900 held, so this step is off.
        Assert.Equal("83K", Shown("Graphic.mineShaftPopup.upgradePrice"));
        Assert.Equal("off", Shown("Graphic.mineShaftPopup.upgradeButton"));

        // max: as many levels as the cash pays for
        Play("call Controller SetUpgradeMineShaftStep 0");
        Assert.Equal("max", Handle("mineShaftPopup"));
        // Max picks as many levels as the 900 cash pays for: 18 levels at a total of 872.
        Assert.Equal("x18 Level", Shown("Graphic.mineShaftPopup.upgradeLevel"));
        Assert.Equal("872", Shown("Graphic.mineShaftPopup.upgradePrice"));
        Assert.Null(Shown("Graphic.mineShaftPopup.upgradeButton"));

        Play("click Graphic.mineShaftPopup.upgradeButton");
        // 900 less 872 leaves 28, and passing level 10 pays its 5 super cash.
        Assert.Equal("28", Shown("Graphic.mainScreen.cash"));
        Assert.Equal("5", Shown("Graphic.mainScreen.superCash"));
        Assert.Equal("Level 19", Shown("Graphic.mineShaftPopup.level"));
        Assert.Equal("Level 19", Shown("MineShaft#1.levelLabel"));
        // Level 19 is past the boost at 10, so the next is at 25; the miners joining at levels 5
        // and 10 make 3.
        Assert.Equal("Next boost at level 25", Shown("Graphic.mineShaftPopup.nextBoostAtLevel"));
        Assert.Equal("111", Shown("Graphic.mineShaftPopup.workerCapacity"));
        Assert.Equal("3", Shown("Graphic.mineShaftPopup.miners"));
    }

    [Fact]
    public void ElevatorMaxStepPastTheLastBoostLevelGivesEveryBonusAndShowsBoostMaximum()
    {
        // 10^15 cash pays for every level the max step can offer.
        Play("call Controller SetCash 1000000000000000", "click Elevator.levelButton");
        Assert.Equal("100", Shown("Graphic.elevatorPopup.load"));

        Play("call Controller SetUpgradeElevatorStep 0");
        Assert.Equal("+105", Shown("Graphic.elevatorPopup.superCashBonusLabel")); // 5 + 10 + 15 + 25 + 50
        Play("click Graphic.elevatorPopup.upgradeButton");

        Assert.Equal("105", Shown("Graphic.mainScreen.superCash"));
        // 1 + 204 levels reach 205, past every boost level, so no further boost is offered and the
        // bonus label is gone.
        Assert.Equal("Level 205", Shown("Elevator.levelLabel"));
        Assert.Equal("Boost Maximium", Shown("Graphic.elevatorPopup.nextBoostAtLevel"));
        Assert.Null(Shown("Graphic.elevatorPopup.superCashBonusLabel"));
        // The upgrade raised the load from its level 1 value of 100.
        Assert.NotEqual("100", Shown("Graphic.elevatorPopup.load"));
        Assert.Equal("off", Shown("Graphic.elevatorPopup.upgradeButton")); // what is left pays for no level
        Assert.Equal("off", Shown("Elevator.levelButton"));
    }

    [Fact]
    public void WarehouseUpgradeIsOffWhileTheCashFallsShortOfTheStepsPrice()
    {
        Assert.Contains("is off", Play("click Warehouse.levelButton")); // 20 cash, a level costs 57
        // 80 more makes 100, while ten levels cost 1.1K.
        Play("call Controller SetCash 80", "click Warehouse.levelButton", "call Controller SetUpgradeWarehouseStep 10");
        Assert.Equal("1.1K", Shown("Graphic.warehousePopup.upgradePrice"));
        // A disabled button does nothing: cash and level stay as they were.
        Assert.Contains("is off", Play("click Graphic.warehousePopup.upgradeButton"));
        Assert.Equal("100", Shown("Graphic.mainScreen.cash"));
        Assert.Equal("Level 1", Shown("Graphic.warehousePopup.level"));

        Play("call Controller SetUpgradeWarehouseStep 1", "click Graphic.warehousePopup.upgradeButton");
        // 100 less one level's 57 leaves 43, and level 2 raises the load per transporter to 120.
        Assert.Equal("43", Shown("Graphic.mainScreen.cash"));
        Assert.Equal("Level 2", Shown("Warehouse.levelLabel"));
        Assert.Equal("120", Shown("Graphic.warehousePopup.loadPerTransporter"));
        // 43 no longer covers the next level, so both the popup button and the level button are
        // off.
        Assert.Equal("off", Shown("Graphic.warehousePopup.upgradeButton"));
        Assert.Equal("off", Shown("Warehouse.levelButton"));
    }
}
