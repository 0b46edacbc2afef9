/*
 * Drives the game through scripted commands and checks what the screen and the game objects show
 * afterwards. It covers a full game saved on quit and restored on the next start, a save on pause,
 * and time spent away from the game. It also covers opening shafts with cash or super cash, the
 * fences that block the shafts after the fifth and the tenth, unlocking and entering another mine,
 * and resetting a mine. The tests count on a new game with 20 cash and no shafts. Three helpers
 * support them: one reads private fields by reflection, one opens several shafts at once, and one
 * filters the `show` dump so that dumps from two sessions can be compared.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// New game, save and restore; opening shafts; fences; the world map.
public class ShaftTests : GameTest
{
    /// <summary>
    /// Reads a private instance field by name. With a wrong name GetField returns null and the
    /// GetValue call throws, and a wrong T fails the cast, so a renamed field shows up as an error
    /// here rather than as a wrong value.
    /// </summary>
    static T Get<T>(object o, string field)
        => (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    /// <summary>Opens that many shafts, then closes the rating popup that the fifth opens over the mine.</summary>
    static string[] Open(int shafts) => Enumerable.Repeat("click Controller.unlockButton", shafts).Append("call Graphic ShowPopup false Rating").ToArray();

    /// <summary>
    /// Opens the workplace's manager popup, hires and closes it again. No random seed is set here,
    /// unlike WorkTests.Hire.
    /// </summary>
    static void Hire(string workplace) => Play($"click {workplace}.managerButton", "click Manager.hireButton", "call Manager CloseManagerPopup");

    /// <summary>What `show` prints, without the lines that count down by the second or only tell the last event.</summary>
    static string[] Settled(string show) => show.Split('\n').Select(l => l.TrimEnd('\r'))
        .Where(l => !Regex.IsMatch(l, @"^(> |Boost\.boostRemaining|Fence#1\.(processTime|superCashPrice|processFill)|Notify|camera)")).ToArray();

    /// <summary>
    /// Builds a game with something in each saved part and takes a `show` dump. After a restart it
    /// expects the same dump and every timer, item, gift and manager back within a few seconds.
    /// </summary>
    [Fact]
    public void QuitSavesTheGameAndTheNextStartShowsItAgain()
    {
        // A new game starts with 20 cash and a first shaft price of 10.
        Assert.Equal("20", Shown("Graphic.mainScreen.cash"));
        Assert.Equal("10", Shown("Controller.unlockPriceLabel"));
        Assert.Empty(Find<Controller>().MineShafts);

        // SetCash adds to the cash already held rather than replacing it, so the cash is now 20 +
        // 100,000.
        Play("call Controller SetCash 100000", "call Controller SetSuperCash 40");
        Play(Open(5));
        Play("call Rating Later");
        Hire("MineShaft#1");
        Hire("Warehouse");
        // Upgrades the second shaft once, the elevator twice (Level 3, checked before the restart)
        // and the warehouse once. It then appoints the second shaft, pays for the fence, starts an
        // ad boost and collects the daily gift, so each of these has state to save.
        Play("click MineShaft#2.levelButton", "click Graphic.mineShaftPopup.upgradeButton", "call Controller CloseMineShaftPopup",
            "click Elevator.levelButton", "click Graphic.elevatorPopup.upgradeButton", "click Graphic.elevatorPopup.upgradeButton",
            "call Controller CloseElevatorPopup", "click Warehouse.levelButton", "click Graphic.warehousePopup.upgradeButton",
            "call Controller CloseWarehousePopup", "click MineShaft#2.appointButton", "click Fence.unlockButton", "call Boost AddAdsBoost",
            "click DailyGifts.dailyButton", "click DailyGifts.collectButton", "call DailyGifts CloseDailyGiftPopup");
        // An income boost item with two uses. Using one leaves a count of 1 and a 600 s boost,
        // which after the 10 s wait must come back between 580 and 600.
        Find<Inventory>().Add(new Item { itemTYPE = ItemTYPE.BoostIncome, itemCount = 2, boostEffective = 2, boostDuration = 600 });
        Play("call Inventory Use 0", "wait 10");
        // Fence and ad boost seconds are taken just before the restart; the restored values may be
        // up to 4 s lower, never higher.
        int fence = Find<Fence>().Property.remaining, boost = Find<Boost>().AdsBoostRemaining;
        // The first shaft's cash, so that a change after the restart proves its hired manager is
        // mining again.
        var shaft = Shown("MineShaft#1.cashLabel");
        var before = Play("show");
        Assert.Contains("Elevator.levelLabel = Level 3", before);

        Restart();

        // Both dumps are filtered the same way, so everything left must match line for line.
        Assert.Equal(Settled(before), Settled(Play("show")));
        Assert.True(Find<Fence>().Property.process);
        Assert.InRange(Find<Fence>().Property.remaining, fence - 4, fence);
        Assert.InRange(Find<Boost>().AdsBoostRemaining, boost - 4, boost);
        Assert.InRange(Assert.Single(Find<Boost>().ItemBoosts).boostRemaining, 580, 600);
        Assert.Equal(1, Assert.Single(Find<Inventory>().Items).itemCount);
        // The gift already collected stays collected: its count is 1 and the collect button is off
        // again.
        Assert.Equal(1, Find<DailyGifts>().DailyGift);
        Play("click DailyGifts.dailyButton");
        Assert.Contains("off", Play("click DailyGifts.collectButton"));
        // Both hires, on the first shaft and on the warehouse, are still assigned.
        Assert.Equal(2, Find<Manager>().Profiles.Count(p => p.assign));
        Play("wait 8");
        Assert.NotEqual(shaft, Shown("MineShaft#1.cashLabel")); // its manager is back at work
    }

    [Fact]
    public void PauseSavesToo()
    {
        // Pause must write a save just as quit does: after a new boot the one opened shaft and the
        // 3 super cash are back.
        Play("click Controller.unlockButton", "call Controller SetSuperCash 3", "pause");
        Player.Boot();
        Play("wait 5");
        // 20 cash less the first shaft's price of 10.
        Assert.Equal("10", Shown("Graphic.mainScreen.cash"));
        Assert.Equal("3", Shown("Graphic.mainScreen.superCash"));
        Assert.Single(Find<Controller>().MineShafts);
    }

    [Fact]
    public void TimeAwayRunsDownAPaidFenceAndTheBoosts()
    {
        Play("call Controller SetCash 100000");
        Play(Open(5));
        // The PlayerPrefs key the save lives under, read from Model's private setting.
        var key = Get<Setting>(Find<Model>(), "setting").configuration.dataName;
        // Quit writes the save that is edited below; the fence and a 60 s ad boost start one
        // second before it.
        Play("click Fence.unlockButton", "call Boost AddAdsBoost", "wait 1", "quit");
        var data = JsonUtility.FromJson<Database.Data>(PlayerPrefs.GetString(key));
        var mine = data.mine[0];
        // Stamps the first mine as left 100 s ago, so the away time does not have to be waited
        // out.
        mine.offline = DateTime.Now.AddSeconds(-100).ToString();
        // The changed entry is written back into the array before the whole save is serialised
        // again.
        data.mine[0] = mine;
        PlayerPrefs.SetString(key, JsonUtility.ToJson(data));
        Player.Boot();
        Play("wait 5");
        Assert.InRange(Find<Fence>().Property.remaining, 15, 19); // 120 s less 1 s played, 100 s away and about 1 s since
        Assert.Equal(0, Find<Boost>().AdsBoostRemaining);           // 60 s, all gone while away
        // With no boost time left, the label shows BOOST instead of a countdown.
        Assert.Equal("BOOST", Shown("Boost.boostRemaining"));
    }

    [Fact]
    public void CashOpensAShaftBelowTheLastAndMovesTheBarrierDownWithTheNextPrice()
    {
        var controller = Find<Controller>();
        var barrier = Get<Transform>(controller, "barrier");
        var cable = Get<SpriteRenderer>(Find<Elevator>(), "cable");
        // Positions taken before any shaft opens, so each later step is checked as an offset of 3
        // units per shaft.
        float top = barrier.position.y, length = cable.size.y;

        Play("click Controller.unlockButton");
        Assert.Equal("10", Shown("Graphic.mainScreen.cash"));
        // The first shaft takes the barrier's old place; the barrier drops 3 and the elevator
        // cable grows 3 to reach it.
        Assert.Equal(top, Assert.Single(controller.MineShafts).transform.position.y);
        Assert.Equal(top - 3, barrier.position.y);
        Assert.Equal(length + 3, cable.size.y);
        Assert.Equal("50", Shown("Controller.unlockPriceLabel"));
        // The 10 cash left is below the next price of 50, so the button is off.
        Assert.Contains("off", Play("click Controller.unlockButton"));

        // 10 + 40 is exactly the 50 needed.
        Play("call Controller SetCash 40", "click Controller.unlockButton");
        Assert.Equal(top - 3, controller.MineShafts[1].transform.position.y);
        Assert.Equal(top - 6, barrier.position.y);
        // Each shaft gets a floor board numbered in order; sorting the texts makes the check
        // independent of the order FindObjectsOfType returns.
        var boards = UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshPro>().Where(t => t.transform.parent?.name.StartsWith("FloorBoard") == true);
        Assert.Equal(new[] { "1", "2" }, boards.Select(t => t.text).OrderBy(t => t));
    }

    [Fact]
    public void SuperCashOpensAShaftAtAPriceFromTheIdleCash()
    {
        var controller = Find<Controller>();
        Play("call Controller SetCash 10000", "click Controller.unlockButton");
        Assert.Null(Shown("Controller.unlockSuperCash")); // no idle cash yet
        // Managers on all three workplaces make the mine earn idle cash, from which the super cash
        // price is derived.
        Hire("MineShaft");
        Hire("Elevator");
        Hire("Warehouse");
        Assert.Equal("2/s", Shown("Graphic.mainScreen.idleCash"));
        Assert.Equal("1", Shown("Controller.unlockSuperCash")); // 50 / 2 / 60, at least 1

        Play("click Controller.unlockSuperCash");
        // The 4 left further down is 5 less 1, so no super cash was held here and even a price of
        // 1 is refused.
        Assert.Equal("Not enough super cash.", Shown("Notify.notificationLabel"));
        Assert.Single(controller.MineShafts);

        Play("call Controller SetSuperCash 5", "click Controller.unlockSuperCash");
        Assert.Equal(2, controller.MineShafts.Count);
        Assert.Equal("4", Shown("Graphic.mainScreen.superCash"));
        // The shaft is paid for in super cash alone; the cash label still shows what the three
        // hires left.
        Assert.Equal("9.8K", Shown("Graphic.mainScreen.cash"));
        Assert.Equal("2", Shown("Controller.unlockSuperCash")); // 250 / 2 / 60
    }

    [Fact]
    public void FenceTakesItsPriceAndTimeOrSuperCashThenBreaksForTheNextShaft()
    {
        var controller = Find<Controller>();
        Play("call Controller SetCash 100000");
        Play(Open(5));
        Assert.Contains("hidden", Play("click Controller.unlockButton")); // behind the fence
        // The five shafts so far cost 10, 50, 250, 1,250 and 6,250, 7,810 in all, so 100,020
        // becomes 92,210 before the fence asks for 31,250.
        Assert.Equal("31.2K", Shown("Fence#1.cashPriceLabel"));
        Assert.Equal("02:00", Shown("Fence#1.durationLabel"));

        Play("click Fence.unlockButton", "wait 10");
        // 92,210 less 31,250 is 60,960; labels cut to one decimal, so it shows as 60.9K.
        Assert.Equal("60.9K", Shown("Graphic.mainScreen.cash"));
        Assert.Equal("01:50", Shown("Fence#1.processTimeLabel"));
        // An ad takes 30 s off the remaining time.
        Play("click Fence.processLayout.adsButton");
        Assert.Equal("01:20", Shown("Fence#1.processTimeLabel"));
        Assert.Equal("7", Shown("Fence#1.superCashPriceLabel")); // 10 for 120 s, 80 s left

        Play("click Fence.processLayout.superCashButton");
        Assert.Equal("Not enough super cash.", Shown("Notify.notificationLabel"));
        // 8 less the 7 asked leaves 1, and finishing the timer hides its label.
        Play("call Controller SetSuperCash 8", "click Fence.processLayout.superCashButton");
        Assert.Equal("1", Shown("Graphic.mainScreen.superCash"));
        Assert.Null(Shown("Fence#1.processTimeLabel"));

        // Breaking the finished fence deactivates it and shows the next shaft's price.
        Play("click Fence.unlockButton");
        Assert.False(Get<Fence[]>(controller, "fenceGroup")[0].gameObject.activeSelf);
        Assert.Equal("62.5K", Shown("Controller.unlockPriceLabel"));
        Play("call Controller SetCash 1000000000");
        // Five more shafts bring the count to 10, and a second fence appears with a longer timer.
        Play(Open(5));
        Assert.Equal(10, controller.MineShafts.Count);
        Assert.Equal("03:00", Shown("Fence.durationLabel")); // the second fence
        Assert.Equal("195.3M", Shown("Fence.cashPriceLabel"));
    }

    [Theory]
    [InlineData(false)] // the timer runs out by itself
    [InlineData(true)]  // an ad over the seconds left ends it
    public void FenceTimerEndsByItselfOrByAnAdOverTheSecondsLeft(bool ad)
    {
        Play("call Controller SetCash 200000");
        Play(Open(5));
        Play("click Fence.unlockButton", "wait 100");
        // 120 s less the 100 s waited.
        Assert.Equal("00:20", Shown("Fence#1.processTimeLabel"));
        // The 30 s an ad takes off is more than the 20 s left, yet the remaining time must end at
        // exactly 0.
        Play(ad ? "click Fence.processLayout.adsButton" : "wait 21");
        Assert.Null(Shown("Fence#1.processTimeLabel"));
        Assert.Equal(0, Find<Fence>().Property.remaining);
        // Once the fence is broken the sixth shaft opens: 200,020 less 7,810 for the first five
        // shafts and 31,250 for the fence still covers its 62,500.
        Play("click Fence.unlockButton", "click Controller.unlockButton");
        Assert.Equal(6, Find<Controller>().MineShafts.Count);
    }

    [Fact]
    public void UnlockingAMineNeedsItsPriceAndEveryMineKeepsItsProgress()
    {
        // The second mine is refused while only 10 cash is left.
        Play("click Controller.unlockButton", "call Controller UnlockMine 1");
        Assert.Equal("Not enough cash.", Shown("Notify.notificationLabel"));
        Assert.Single(Find<Controller>().MineShafts);

        // Gives the first mine progress to check later: a level 2 shaft with a hired manager.
        Play("call Controller SetCash 60000", "click MineShaft.levelButton", "click Graphic.mineShaftPopup.upgradeButton",
            "call Controller CloseMineShaftPopup");
        Hire("MineShaft");
        // Unlocking mine 1 also moves the player into it, a gold mine with no shafts.
        Play("call Controller UnlockMine 1", "wait 5");
        Assert.Equal(Mineral.Gold, Find<Controller>().GetMineral);
        Assert.Empty(Find<Controller>().MineShafts);
        Play("click Controller.unlockButton");
        Assert.Equal("9.9K", Shown("Graphic.mainScreen.cash")); // 59,949 less 50K, less the shaft

        // Going back to mine 0 restores its coal shaft with its level and its manager.
        Play("call Controller EnterMine 0", "wait 5");
        Assert.Equal(Mineral.Coal, Find<Controller>().GetMineral);
        Assert.Equal("Level 2", Shown("MineShaft#1.levelLabel"));
        Assert.Contains("MineShaft#1.targetManager", Play("show"));
        Assert.Equal("off", Shown("MineShaft#1.appointButton")); // its manager works it

        // Mine 1 keeps the single shaft opened in it.
        Play("call Controller EnterMine 1", "wait 5");
        Assert.Single(Find<Controller>().MineShafts);
    }

    [Fact]
    public void ResetMinePaysGivesSuperCashAndStartsOverWithAHigherMultiplier()
    {
        // A level 1 shaft carries 20 per trip before any reset.
        Play("call Controller SetCash 5000", "click Controller.unlockButton", "click MineShaft.levelButton");
        Assert.Equal("20", Shown("Graphic.mineShaftPopup.workerCapacity"));
        // The first reset costs 2,000, pays 10 super cash and removes every shaft.
        Play("call Controller CloseMineShaftPopup", "call Controller ResetMine 0", "wait 5");
        Assert.Equal("3K", Shown("Graphic.mainScreen.cash")); // 5,010 less 10 less 2,000
        Assert.Equal("10", Shown("Graphic.mainScreen.superCash"));
        Assert.Empty(Find<Controller>().MineShafts);

        Play("click Controller.unlockButton", "click MineShaft.levelButton");
        // After one reset the same level 1 shaft carries 40, twice as much.
        Assert.Equal("40", Shown("Graphic.mineShaftPopup.workerCapacity"));
        Play("call Controller CloseMineShaftPopup", "call Controller ResetMine 0", "wait 5");
        Assert.Equal("Not enough cash.", Shown("Notify.notificationLabel")); // the next reset costs 4,000
        Assert.Equal("3K", Shown("Graphic.mainScreen.cash"));
        // A refused reset leaves the cash and the shaft as they were.
        Assert.Single(Find<Controller>().MineShafts);
    }
}
