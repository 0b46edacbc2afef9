/*
 * These tests drive the game through Play commands and check the results in its "show" output and
 * in live components. They cover manager skills (boost, duration, cooldown, unassigning), the
 * overview popup, idle and offline cash, and ad and item income boosts. Time away is simulated by
 * quitting, editing the saved JSON under "IdleMinerData" in PlayerPrefs and booting again.
 * Expected values come from the tiers named in the comments; for example, a junior gives a x2 load
 * for 15 s, then a 30 s cooldown.
 */
using System;
using UnityEngine;
using Xunit;
using static WorkTests;

/// <summary>Manager skills, idle and offline cash, the income boost.</summary>
public class BoostTests : GameTest
{
    /// <summary>
    /// The second line of the "show" output lists the open popups; tests check whether a popup name
    /// appears in it.
    /// </summary>
    static string Popups() => Play("show").Split('\n')[1];

    /// <summary>
    /// The third line of the "show" output lists the shown parts, so the Contains checks here test
    /// for a part name such as "Elevator.boostButton".
    /// </summary>
    static string ShownParts() => Play("show").Split('\n')[2];

    /// <summary>Quits (saving), changes the saved game, and starts again.</summary>
    static void ComeBack(Action<Database.Data> change)
    {
        // Quitting must come first so that the game is saved to PlayerPrefs before it is read back
        // and changed.
        Play("quit");
        var data = JsonUtility.FromJson<Database.Data>(PlayerPrefs.GetString("IdleMinerData"));
        change(data);
        PlayerPrefs.SetString("IdleMinerData", JsonUtility.ToJson(data));
        // The changed JSON is written before Boot so that the restarted game loads the edited
        // save.
        Player.Boot();
        // The wait lets the rebooted game play 5 seconds before the caller asserts; later checks
        // allow for this with a 5 s range.
        Play("wait 5");
    }

    /// <summary>Quits (saving), moves the saved mine's offline time back by that much, and starts again.</summary>
    static void ComeBackAfter(int seconds) => ComeBack(data =>
    {
        // Writing the element back keeps the change whether mine[0] is a value or a reference.
        var mine = data.mine[0];
        // The offline stamp is the current time minus the given seconds; for example, 600 puts it
        // ten minutes in the past.
        mine.offline = DateTime.Now.AddSeconds(-seconds).ToString();
        data.mine[0] = mine;
    });

    [Fact]
    public void ManagerSkillRunsItsDurationThenCoolsDownThenIsReadyAgain()
    {
        MinedShaft();
        Hire("Elevator", 7); // a junior: x2 load for 15 s, 30 s cooldown
        var elevator = Find<Elevator>();
        Assert.Equal(Skill.LoadExpansion, elevator.Profiles.skill);
        Assert.Contains("Manager.iconNotify", ShownParts());
        Assert.Contains("Elevator.boostButton", ShownParts());

        // At 12.5 s into the 15 s boost, 2.5 s remain, which the label shows as "00:03".
        Play("click Elevator.boostButton", "wait 12.5");
        Assert.Equal(2 * elevator.Property.load, elevator.Property.cash); // the first trip took twice the load
        Assert.Equal("00:03", Shown("Elevator.timerLabel"));
        Assert.Contains("Elevator.boostAura", ShownParts());
        Assert.DoesNotContain("Manager.iconNotify", ShownParts());

        // At 16.5 s the boost ended 1.5 s ago, so the multiplier is back to 1 and 28.5 s of the 30
        // s cooldown remain, shown as "00:29".
        Play("wait 4");
        Assert.Equal(1, elevator.Boosts.loadExpansion);
        Assert.Equal("00:29", Shown("Elevator.timerLabel"));
        Assert.DoesNotContain("Elevator.boost", ShownParts());

        // After 46.5 s the 45 s of boost plus cooldown have passed, so the timer is gone and the
        // skill is ready again.
        Play("wait 30");
        Assert.Null(Shown("Elevator.timerLabel"));
        Assert.Contains("Elevator.boostButton", ShownParts());
        Assert.Contains("Manager.iconNotify", ShownParts());
    }

    [Theory]
    [InlineData("MineShaft", 1, 25)] // the boost ended while away
    [InlineData("Elevator", 1, 25)]
    [InlineData("Warehouse", 1, 25)]
    [InlineData("Elevator", 25, 35)] // the cooldown ran on while away
    public void ASkillUsedBeforeTimeAwayCoolsDownFromTheEndOfItsBoost(string workplace, int played, int away)
    {
        Play("call Controller SetCash 1000", "click Controller.unlockButton");
        Hire(workplace, 7); // a junior or a senior: at most 20 s boost, 40 s cooldown
        Play($"click {workplace}.boostButton", $"wait {played}");
        // skillTime is overwritten to "away" seconds ago, so the cooldown left depends only on
        // away. For a junior (15 + 30) with away 25, that is 20 s, and the 5 s range covers the
        // wait in ComeBack.
        ComeBack(data => data.mine[0].profile[0].skillTime = DateTime.Now.AddSeconds(-away).ToString());
        var profile = Manager.instance.Profiles[0];
        int left = profile.maintain + profile.cooldown - away;
        Assert.InRange(Manager.instance.Profiles[0].cooldownRemaining, left - 5, left);
        Assert.DoesNotContain("Manager.iconNotify", ShownParts());
    }

    [Theory]
    [InlineData("MineShaft#1")]
    [InlineData("Elevator")]
    [InlineData("Warehouse")]
    public void UnassigningDuringTheBoostEndsItAndTheReadyManagerLeavingTurnsTheNotifyOff(string workplace)
    {
        Play("call Controller SetCash 1000", "click Controller.unlockButton");
        Hire(workplace, 7);
        // The skill is ended by unassigning during the boost, then the manager is assigned again.
        // Waiting 62 s is longer than the 60 s maximum of boost plus cooldown, so the skill is
        // ready once more.
        Play($"click {workplace}.boostButton", "wait 1", $"click {workplace}.managerButton", "click ProfileItem.unassignButton",
            "click ProfileItem.assignButton", "call Manager CloseManagerPopup", "wait 62");
        Assert.Contains(workplace + ".boostButton", ShownParts());
        Assert.Contains("Manager.iconNotify", ShownParts());
        Play($"click {workplace}.managerButton", "click ProfileItem.unassignButton");
        Assert.DoesNotContain("Manager.iconNotify", ShownParts());
    }

    [Theory]
    [InlineData("MineShaft", "mineShaftPopup", "11", "10")]
    [InlineData("Elevator", "elevatorPopup", "57", "51")]
    [InlineData("Warehouse", "warehousePopup", "57", "51")]
    public void UpgradeCostSkillCutsTheUpgradePriceForItsDuration(string workplace, string popup, string price, string cut)
    {
        Play("call Controller SetCash 1000", "click Controller.unlockButton");
        Hire(workplace, 1); // a junior: -10% for 15 s
        Play($"click {workplace}.levelButton");
        var label = $"Graphic.{popup}.upgradePrice";
        Assert.Equal(price, Shown(label));
        // Closing the popup before the boost and opening it again makes the label show the boosted
        // price. The inline data expect 11 to become 10 and 57 to become 51, which matches a 10%
        // cut rounded to whole numbers.
        Play($"call Graphic ShowPopup false {workplace}", $"click {workplace}.boostButton", $"click {workplace}.levelButton");
        Assert.Equal(cut, Shown(label));
        Play("wait 16"); // the boost is over: the full price again
        Assert.Equal(price, Shown(label));
    }

    [Fact]
    public void OverviewListsEveryWorkplaceAndActivatesAllReadyManagers()
    {
        Play("call Controller SetCash 1000", "click Controller.unlockButton");
        Hire("Elevator");
        Hire("Warehouse");
        Play("call Manager OverviewDisplay");
        var shown = Play("show");
        Assert.Contains("overviewPopup", Popups());
        // Only the elevator and warehouse have managers, so the third item, the mine shaft,
        // reports that none is assigned.
        Assert.Contains("OverviewItem#1.title = Elevator Level 1", shown);
        Assert.Contains("OverviewItem#2.title = Warehouse Level 1", shown);
        Assert.Contains("OverviewItem#3.title = Mine Shaft Level 1", shown);
        Assert.Contains("OverviewItem#3.experience = No manager assign.", shown);
        Assert.Contains("Manager.iconNotify", ShownParts());

        // A single click activates every ready manager at once; afterwards the button shows "off"
        // and the notify icon is cleared.
        Play("click Manager.activeButton");
        Assert.Equal("off", Shown("Manager.activeButton"));
        Assert.Contains("Elevator.boostAura", ShownParts());
        Assert.Contains("Warehouse.boostAura", ShownParts());
        Assert.DoesNotContain("Manager.iconNotify", ShownParts());
    }

    [Fact]
    public void IdleCashShowsWithManagersAndTimeAwayOffersItDoubledByAnAd()
    {
        Play("call Controller SetCash 1000", "click Controller.unlockButton");
        Hire("MineShaft");
        Hire("Elevator");
        // Idle cash stays 0/s until all three workplaces have managers, and then it is 2/s.
        Assert.Equal("0/s", Shown("Graphic.mainScreen.idleCash"));
        Hire("Warehouse");
        Assert.Equal("2/s", Shown("Graphic.mainScreen.idleCash"));

        // Three hours away is capped at the two-hour maximum, so the offer is 2/s × 7200 s =
        // 14400, shown as "14.4K".
        ComeBackAfter(3 * 3600); // counted up to maxStorageTime, 2 hours
        Assert.Contains("collectPopup", Popups());
        Assert.Equal("02:00:00", Shown("Graphic.collectPopup.offlineTime"));
        Assert.Equal("14.4K", Shown("Graphic.collectPopup.offlineCash"));
        Assert.DoesNotContain("collectPopup.description", ShownParts()); // shown once the ad doubled the cash

        // With no ad ready, the offer is unchanged. With an ad ready, it doubles to 28.8K and the
        // double button is hidden.
        MyAdvertisement.Ready = false;
        Play("click Graphic.collectPopup.doubleButton");
        Assert.Equal("No video rewarded.", Shown("Notify.notificationLabel"));
        Assert.Equal("14.4K", Shown("Graphic.collectPopup.offlineCash"));
        MyAdvertisement.Ready = true;
        Play("click Graphic.collectPopup.doubleButton");
        Assert.Equal("28.8K", Shown("Graphic.collectPopup.offlineCash"));
        Assert.Equal("02:00:00", Shown("Graphic.collectPopup.offlineTime"));
        Assert.DoesNotContain("doubleButton", ShownParts());
        Assert.Contains("collectPopup.description", ShownParts());

        double cash = Cash();
        // Seeding Unity's random generator fixes the sequence before collecting, so the cash check
        // is repeatable.
        UnityEngine.Random.InitState(1);
        Play("call Controller CollectIdleCash", "wait 2");
        Assert.DoesNotContain("collectPopup", Popups());
        Assert.Equal(cash + 28800, Cash());
    }

    [Theory]
    [InlineData(30, null)] // under minStorageTime: nothing to collect
    [InlineData(600, "1.2K")]
    public void OfflineCashIsIdleCashTimesSecondsAwayFromMinStorageTime(int seconds, string offered)
    {
        Play("call Controller SetCash 1000", "click Controller.unlockButton");
        Hire("MineShaft");
        Hire("Elevator");
        Hire("Warehouse");
        ComeBackAfter(seconds);
        // At 30 s, below minStorageTime, there is no popup and Shown gives null. At 600 s the
        // offer is 2/s × 600 = 1200, shown as "1.2K".
        Assert.Equal(offered != null, Popups().Contains("collectPopup"));
        Assert.Equal(offered, Shown("Graphic.collectPopup.offlineCash"));
    }

    [Fact]
    public void AdBoostAddsTimeUpToItsMaximumAndCountsDownWithItsMultiplier()
    {
        Play("call Boost OpenBoostPopup");
        Assert.Equal("for an additional 01:00", Shown("Boost.boostTimeBonus"));
        MyAdvertisement.Skip = true;
        // With Skip set, the ad gives no reward, so no boost time is added and the label still
        // reads "BOOST".
        Play("call Boost AddAdsBoost");
        Assert.Equal("No video rewarded.", Shown("Notify.notificationLabel"));
        Assert.Equal("BOOST", Shown("Boost.boostRemaining"));
        MyAdvertisement.Skip = false;

        Play("call Boost AddAdsBoost");
        Assert.DoesNotContain("boostPopup", Popups());
        // One ad adds 60 s. After 10.5 s, 49.5 s remain, shown as "00:50".
        Play("wait 10.5", "call Controller InventoryDisplay");
        Assert.Equal("00:50", Shown("Boost.boostRemaining"));
        Assert.Equal("x2", Shown("Boost.inventoryBoostEffective"));

        // Five more ads would reach 349.5 s, but the total is capped at 05:00, and the popup then
        // offers no further time.
        for (int i = 0; i < 5; i++)
            Play("call Boost AddAdsBoost");
        Play("call Boost OpenBoostPopup");
        Assert.Equal("05:00", Shown("Boost.boostRemaining")); // boost.maxDuration
        Assert.Equal("for an additional 00:00", Shown("Boost.boostTimeBonus"));

        // The item's x2 multiplies with the ad's x2 to give x4.
        Find<Boost>().AddItemBoost(new ItemBoost { boostEffective = 2, boostMaintant = 600, boostRemaining = 600 });
        Assert.Equal("x4", Shown("Boost.inventoryBoostEffective"));
        Assert.Equal(4, Boost.instance.BoostEffective);

        // After 301 s the 300 s ad boost is over, but the 600 s item boost still gives x2.
        Play("wait 301");
        Assert.Equal("BOOST", Shown("Boost.boostRemaining"));
        Assert.Equal("x2", Shown("Boost.inventoryBoostEffective"));
    }

    [Fact]
    public void AnItemBoostEndingAsAnAdBoostStartsStopsMultiplyingOnceTheAdBoostEnds()
    {
        Find<Boost>().AddItemBoost(new ItemBoost { boostEffective = 2, boostMaintant = 2, boostRemaining = 2 });
        // The ad boost starts while 0.5 s of the 2 s item boost remains. Both multiply to 4 until
        // the ad ends; after that, the item no longer applies and is removed.
        Play("wait 1.5", "call Boost AddAdsBoost"); // in the item's last second
        Assert.Equal(4, Boost.instance.BoostEffective);
        Play("wait 62");
        Assert.Equal(1, Boost.instance.BoostEffective);
        Assert.Empty(Boost.instance.ItemBoosts);
    }
}
