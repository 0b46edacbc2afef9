/*
 * Exercises daily gifts, inventory items, sound settings, the rating prompt and the connectivity
 * check by playing the game. Between boots it edits either the save or the clock. The save is a
 * JSON string in PlayerPrefs under Key, which SavedGifts rewrites with regular expressions before
 * booting again. BootAhead moves the time server ahead through an environment variable for a
 * single boot. CollectGift returns the popups line read after the gift popup closes, which is
 * where the rating popup shows up.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Daily gifts, inventory, settings, rating, notifications and the internet check.</summary>
public class ServiceTests : GameTest
{
    const string Key = "IdleMinerData";

    /// <summary>Quits, makes the save hold that many gifts collected, the last one yesterday, and starts again.</summary>
    static void SavedGifts(int collected)
    {
        Play("quit");
        // Only the collected count is replaced; the rest of the save stays as the game wrote it.
        var json = Regex.Replace(PlayerPrefs.GetString(Key), "\"dailyGifts\":\\d+", "\"dailyGifts\":" + collected);
        // Yesterday's date is written with DateTime's default ToString, which uses the current
        // culture.
        json = Regex.Replace(json, "\"lastGift\":\"[^\"]*\"", "\"lastGift\":\"" + DateTime.Now.AddDays(-1) + "\"");
        PlayerPrefs.SetString(Key, json);
        Player.Boot();
        Play("wait 5");
    }

    /// <summary>Starts the game on the same save with the time server that many seconds ahead.</summary>
    static void BootAhead(long seconds)
    {
        System.Environment.SetEnvironmentVariable("TIME_OFFSET_SECONDS", seconds.ToString());
        // The finally clears the offset even if Boot throws, so later boots in the same test use
        // the real time.
        try { Player.Boot(); }
        finally { System.Environment.SetEnvironmentVariable("TIME_OFFSET_SECONDS", null); }
        Play("wait 5");
    }

    /// <summary>The open popups that `show` lists.</summary>
    static string Popups() => Play("show").Split('\n').First(l => l.StartsWith("popups:"));

    static string CollectGift()
    {
        Play("click DailyGifts.dailyButton", "click DailyGifts.collectButton", "call DailyGifts CloseDailyGiftPopup");
        return Popups();
    }

    [Fact]
    public void DailyGiftGivesTheDaysGiftOnceAndTheNextDayTheNext()
    {
        Assert.Contains("DailyGifts.dailyButton", Play("show")); // the time server answered
        Play("click DailyGifts.dailyButton");
        var show = Play("show");
        Assert.Contains("popups: overlay dailyGiftPopup", show);
        for (int day = 0; day < 7; day++)
            Assert.Contains($"DailyGifts.daysItem[{day}] = ", show);
        // The seventh day lists all three gift kinds: 30, 3K and 1.
        Assert.Equal("30 3K 1", Shown("DailyGifts.daysItem[6]")); // the seventh day gives all three

        Play("click DailyGifts.collectButton");
        // The first day's gift is 5 super cash.
        Assert.Equal("5", Shown("Graphic.mainScreen.superCash"));
        Assert.Equal("5 collected", Shown("DailyGifts.daysItem[0]"));
        Assert.Equal("Collect successfully.", Shown("Notify.notificationLabel"));
        Assert.Contains("is off", Play("click DailyGifts.collectButton"));
        Play("call DailyGifts CloseDailyGiftPopup");
        Assert.DoesNotContain("ratingPopup", Popups());

        // After a restart on the same day, the collect button stays off.
        Restart(); // the same day
        Assert.Contains("is off", Play("click DailyGifts.dailyButton", "click DailyGifts.collectButton"));
        Play("call DailyGifts CloseDailyGiftPopup", "quit");

        // One day ahead, super cash stays at 5 and the inventory gains one 1K instant cash item.
        BootAhead(86400);
        Play("click DailyGifts.dailyButton", "click DailyGifts.collectButton", "call Controller InventoryDisplay");
        Assert.Equal("5", Shown("Graphic.mainScreen.superCash"));
        Assert.Equal("1K cash (1)", Shown("Inventory.itemsLabel").Trim()); // the second day's instant cash
        Play("call DailyGifts CloseDailyGiftPopup");
        Assert.Contains("is off", Play("click DailyGifts.dailyButton", "click DailyGifts.collectButton")); // taken on the server's day
        Play("call DailyGifts CloseDailyGiftPopup", "quit");
        // Booting one day ahead again lands on the same server day as the last collection, because
        // the offset counts from the real time. So nothing new can be collected.
        BootAhead(86400);
        Assert.Contains("is off", Play("click DailyGifts.dailyButton", "click DailyGifts.collectButton"));
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(5, true)]
    [InlineData(2, false)]
    public void ClosingTheGiftsOpensTheRatingAfterDay2Or6(int collected, bool opens)
    {
        // A count of 1 means day 2 is collected next, and 5 means day 6. Collecting day 3 does not
        // open the rating.
        SavedGifts(collected);
        Assert.Equal(opens, CollectGift().Contains("ratingPopup"));
    }

    [Fact]
    public void GiftItemsStayInTheInventoryAcrossARestartAndUsingThemHasTheirEffect()
    {
        // Six already collected makes the next gift the seventh day's.
        SavedGifts(6);
        CollectGift(); // the seventh day: 30 super cash, an instant cash and a boost item
        Play("call Controller InventoryDisplay");
        Assert.Contains("inventoryPopup", Popups());
        Assert.Equal("30", Shown("Graphic.mainScreen.superCash"));
        Assert.Equal("3K cash (1) x3 income 01:00:00 (1)", Shown("Inventory.itemsLabel").Trim());

        Restart();
        // SetCash -20 cancels the starting 20 cash, so using the instant cash item shows exactly
        // 3K.
        Play("call Controller InventoryDisplay", "call Controller SetCash -20");
        Assert.Equal("3K cash (1) x3 income 01:00:00 (1)", Shown("Inventory.itemsLabel").Trim());
        // Holding a boost item does not raise the effect; only using it does.
        Assert.Equal(1, Boost.instance.BoostEffective);

        Play("call Inventory Use 0");
        Assert.Equal("3K", Shown("Graphic.mainScreen.cash"));
        Assert.Equal("x3 income 01:00:00 (1)", Shown("Inventory.itemsLabel").Trim());
        // Once the cash item is used, the boost item moves to index 0. 2.5 s after using it, the
        // hour reads 59:58 and the effect is x3.
        Play("call Inventory Use 0", "wait 2.5");
        Assert.Null(Shown("Inventory.itemsLabel"));
        Assert.Equal(3, Boost.instance.BoostEffective);
        Assert.Equal("x3", Shown("Boost.inventoryBoostEffective"));
        Assert.Equal("59:58", Shown("Boost.inventoryBoostRemaining"));

        Play("call Controller CloseInventoryPopup");
        Assert.DoesNotContain("inventoryPopup", Popups());
    }

    [Fact]
    public void SettingsSwitchMusicAndSoundAndNoEffectPlaysWhileSoundIsOff()
    {
        // The private music source is read so its mute flag can be checked.
        var music = (AudioSource)typeof(Sound).GetField("music", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sound.instance);
        Play("call Controller SettingDisplay");
        Assert.Contains("settingPopup", Popups());

        Play("click Graphic.popup.settingPopup.musicButton");
        Assert.Equal("MUSIC OFF", Shown("Graphic.settingPopup.musicLabel"));
        Assert.True(music.mute);
        Play("click Graphic.popup.settingPopup.musicButton");
        Assert.Equal("MUSIC ON", Shown("Graphic.settingPopup.musicLabel"));
        Assert.False(music.mute);

        Play("click Graphic.popup.settingPopup.soundButton");
        Assert.Equal("SOUND OFF", Shown("Graphic.settingPopup.soundLabel"));
        // The baseline for the count of one-shot sounds played.
        int played = AudioSource.HostOneShots;
        Play("call Controller CloseSettingPopup", "call Controller SettingDisplay"); // each would play "Popup"
        Assert.Equal(played, AudioSource.HostOneShots);

        Play("click Graphic.popup.settingPopup.soundButton");
        Assert.Equal("SOUND ON", Shown("Graphic.settingPopup.soundLabel"));
        Play("call Controller CloseSettingPopup");
        Assert.DoesNotContain("settingPopup", Popups());
        // Exactly one more one-shot, "Popup", plays once sound is back on.
        Assert.Equal(played + 1, AudioSource.HostOneShots);
        Assert.Equal("Popup", AudioSource.HostLastOneShot);
    }

    [Fact]
    public void RatingOpensAfterTheFifthShaftAndOnceRatedStaysAway()
    {
        Play("call Controller SetCash 10000");
        // 10000 cash pays for four shafts without the rating popup; the fifth shaft opens it.
        Play("click Controller.unlockButton", "click Controller.unlockButton", "click Controller.unlockButton", "click Controller.unlockButton");
        Assert.DoesNotContain("ratingPopup", Popups());
        Play("click Controller.unlockButton");
        Assert.Contains("ratingPopup", Popups());
        Play("click Graphic.popup.ratingPopup.laterButton");
        Assert.DoesNotContain("ratingPopup", Popups());
        // Choosing later opens no URL.
        Assert.Null(Application.LastOpenedURL);

        SavedGifts(1); // still unrated: the second day's gift brings it back
        Assert.Contains("ratingPopup", CollectGift());
        // Rating opens the store page and is remembered, so the next second-day gift no longer
        // brings the popup back.
        Play("click Graphic.popup.ratingPopup.rateButton");
        Assert.DoesNotContain("ratingPopup", Popups());
        Assert.Equal("https://store.example/idle-mining", Application.LastOpenedURL);

        SavedGifts(1);
        Assert.DoesNotContain("ratingPopup", CollectGift());
    }

    [Fact]
    public void InternetCheckCallsBackWhenItsServerAnswersElseShowsNoInternet()
    {
        // With the default server, the callback runs and no notification appears.
        Assert.Contains("called back: connected", Play("call Network CheckInternetConnection connected", "wait 0.1"));
        Assert.Null(Shown("Notify.notificationLabel"));

        // Binding port 0 gets a free local port. Stopping the listener leaves nothing listening
        // there, so a request to that port fails.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        // Points the Network component's private url field at that port.
        typeof(Network).GetField("url", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Find<Network>(), $"http://127.0.0.1:{port}/");
        Assert.DoesNotContain("called back", Play("call Network CheckInternetConnection connected", "wait 0.1"));
        Assert.Equal("No internet connection.", Shown("Notify.notificationLabel"));
    }
}
