/*
 * Drives the manager popup with the scripted player and checks what it does to cash, price labels
 * and which workplace holds which profile. Private fields of ProfileItem and Manager are read by
 * reflection to learn which profile each list row shows and which rows are active. Each test calls
 * Open first, which unlocks a shaft and brings cash to 1000. From there the hire prices trace as
 * 50, then 100, then 200.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Hiring, assigning, swapping and selling managers through the manager popup.</summary>
public class ManagerTests : GameTest
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>
    /// Reads the private "profile" field that ties a list row to its Profile.
    /// </summary>
    static Profile ProfileOf(ProfileItem item) => (Profile)typeof(ProfileItem).GetField("profile", Private).GetValue(item);

    /// <summary>The profiles the popup lists in "assignContent" or "unassignContent".</summary>
    static List<Profile> Listed(string content)
        => ((Transform)typeof(Manager).GetField(content, Private).GetValue(Manager.instance)).Cast<Transform>()
            .Where(t => t.gameObject.activeSelf).Select(t => ProfileOf(t.GetComponent<ProfileItem>())).ToList();

    /// <summary>"ProfileItem#n", the list item that shows this profile.</summary>
    static string ItemOf(Profile profile)
    {
        // Tries ProfileItem#1, #2 and so on with no upper bound, so it returns only once some row
        // shows the profile.
        for (int n = 1; ; n++)
            if (ProfileOf((ProfileItem)Player.Find("ProfileItem#" + n)) == profile)
                return "ProfileItem#" + n;
    }

    /// <summary>
    /// Reads the "Profiles" property, found by reflection, on whatever component the workplace name
    /// resolves to. The tests expect it to be null once the workplace's manager is unassigned.
    /// </summary>
    static Profile AtWork(string workplace) => (Profile)Player.Find(workplace).GetType().GetProperty("Profiles").GetValue(Player.Find(workplace));

    /// <summary>A shaft, 1000 cash and the workplace's manager popup open.</summary>
    static void Open(string workplace)
        => Play("click Controller.unlockButton", "call Controller SetCash 990", $"click {workplace}.managerButton");

    [Fact]
    public void HiringPaysThePriceAssignsTheFirstAndListsTheNextUnassigned()
    {
        Open("MineShaft#1");
        Assert.Contains("managerPopup", Play("show"));
        Assert.Equal("50", Shown("Manager.hirePriceLabel"));

        // The first hire takes cash from 1000 to 950, and the next price doubles from 50 to 100.
        Play("click Manager.hireButton");
        var first = Manager.instance.Profiles.Single();
        Assert.Equal("950", Shown("Graphic.mainScreen.cash"));
        Assert.Equal("100", Shown("Manager.hirePriceLabel"));
        Assert.Same(first, AtWork("MineShaft#1"));
        Assert.Contains("MineShaft#1.targetManager", Play("show"));
        Assert.Equal(first.experience.ToString(), Shown(ItemOf(first) + ".experience"));
        Assert.Contains("is hidden", Play($"click {ItemOf(first)}.sellButton")); // one at work is not for sale

        // The second hire pays 100, taking cash from 950 to 850. The first manager stays at work,
        // so the new one appears only in the unassigned list.
        Play("click Manager.hireButton");
        var second = Manager.instance.Profiles[1];
        Assert.Equal("850", Shown("Graphic.mainScreen.cash"));
        Assert.Equal("200", Shown("Manager.hirePriceLabel"));
        Assert.Equal(new[] { first }, Listed("assignContent"));
        Assert.Equal(new[] { second }, Listed("unassignContent"));
        Assert.Same(first, AtWork("MineShaft#1"));
    }

    [Theory]
    [InlineData("MineShaft#1")]
    [InlineData("Elevator")]
    [InlineData("Warehouse")]
    public void AssignSwapsAndUnassignFreesTheWorkplace(string workplace)
    {
        Open(workplace);
        Play("click Manager.hireButton", "click Manager.hireButton");
        Profile a = Manager.instance.Profiles[0], b = Manager.instance.Profiles[1];

        // Assigning b while a holds the workplace swaps them: a loses its assign flag and moves to
        // the unassigned list.
        Play($"click {ItemOf(b)}.assignButton"); // swap
        Assert.Same(b, AtWork(workplace));
        Assert.True(b.assign && !a.assign);
        Assert.Equal(new[] { b }, Listed("assignContent"));
        Assert.Equal(new[] { a }, Listed("unassignContent"));

        Play($"click {ItemOf(b)}.unassignButton");
        Assert.Null(AtWork(workplace));
        Assert.Empty(Listed("assignContent"));
        // Sorted by price so that only membership is checked, not list order; a cost 50 and b cost
        // 100.
        Assert.Equal(new[] { a, b }, Listed("unassignContent").OrderBy(p => p.price));
        Assert.Contains(workplace + ".managerNull", Play("show"));

        Play($"click {ItemOf(a)}.assignButton");
        Assert.Same(a, AtWork(workplace));
        Assert.DoesNotContain(workplace + ".managerNull", Play("show"));

        // closing and opening the popup again lists them the same
        Play("click Graphic.popup.managerPopup.closeButton", $"click {workplace}.managerButton");
        Assert.Equal(new[] { a }, Listed("assignContent"));
        Assert.Equal(new[] { b }, Listed("unassignContent"));
    }

    [Theory]
    [InlineData("sellButton", true, false, "900", "Manager sold for 50 cash")]
    [InlineData("adsButton", true, false, "950", "Manager sold for 100 cash")]
    [InlineData("adsButton", false, false, "850", "No video rewarded.")]
    [InlineData("adsButton", true, true, "850", "No video rewarded.")]
    public void SellingAfterConfirmationPaysHalfOrAfterAnAdTheFullPrice(string button, bool ready, bool skip, string cash, string message)
    {
        // Worked numbers: two hires leave 850 cash. Selling the spare, hired for 100, after
        // confirming pays half, 50, for 900. The ad path pays the full 100, for 950. An ad that is
        // not ready or is skipped pays nothing and keeps both the manager and the confirm popup.
        Open("Elevator");
        Play("click Manager.hireButton", "click Manager.hireButton");
        var spare = Manager.instance.Profiles[1]; // hired for 100

        Play($"click {ItemOf(spare)}.sellButton");
        Assert.Contains("Manager.confirmPopup", Play("show"));
        Assert.Equal("100", Shown("Manager.confirm.price"));

        // Set only after the confirm popup is open. Dispose puts both back for the next test.
        MyAdvertisement.Ready = ready;
        MyAdvertisement.Skip = skip;
        Play("click Manager.confirmPopup." + button);
        bool sold = message.StartsWith("Manager sold");
        Assert.Equal(cash, Shown("Graphic.mainScreen.cash"));
        Assert.Equal(message, Shown("Notify.notificationLabel"));
        Assert.Equal(!sold, Manager.instance.Profiles.Contains(spare));
        Assert.Equal(!sold, Listed("unassignContent").Contains(spare));
        Assert.Equal(!sold, Play("show").Contains("Manager.confirmPopup"));
    }
}
