/*
 * Plays the booted game with scripted pointer input, waits and calls. It checks the camera
 * position, visuals and popups through what `show` prints and through the scene's objects, and it
 * also checks the JSON parser. Drag presses, pauses, moves and releases so that each gesture
 * counts as a drag and the camera has time to settle. Several tests undo their own drags so the
 * next step starts from a known camera height.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// Splash, input, the mine's look, JSON, popups.
public class SceneTests : GameTest
{
    static float CameraY => Camera.main.transform.position.y;

    /// <summary>Holds the pointer at y, waits past the press time, drags it to y2 and lets go once the camera has settled.</summary>
    static void Drag(int y, int y2) => Play($"mouse down 540 {y}", "wait 0.3", $"mouse move 540 {y2}", "wait 5", $"mouse up 540 {y2}", "wait 1");

    [Fact]
    public void SplashFillsItsBarOverTheLoadingTimeThenOpensTheGame()
    {
        // Boots again without waiting, so the Splash can be sampled from its first frame.
        Player.Boot();
        var fills = new List<float>();
        float time = 0;
        // Samples every 0.02 s until a Controller exists, with 10 s as a ceiling.
        while (Object.FindObjectsOfType<Controller>().Length == 0 && time < 10)
        {
            fills.Add(float.Parse(Shown("Loading.fillBar"), CultureInfo.InvariantCulture));
            Play("wait 0.02");
            time += 0.02f;
        }
        Assert.Equal(0, fills[0]);
        Assert.Equal(1, fills[^1]);
        // Comparing the list with its sorted copy checks that the bar never moves backwards.
        Assert.Equal(fills.OrderBy(f => f), fills);
        Assert.InRange(time, 3, 4.5); // loadingTime 3 s, in steps of whole frames
        Assert.Empty(Object.FindObjectsOfType<Loading>());
        Play("wait 0.02");
        Assert.Equal("20", Shown("Graphic.mainScreen.cash"));
    }

    [Fact]
    public void DragMovesTheCameraWithinItsLimitsAndATapSpawnsTheEffectWhereItLandedUntilItsClipEnds()
    {
        Drag(900, 1500); // the finger goes up a third of the screen: the camera goes down as far
        Assert.InRange(CameraY, -6.7, -6.6);
        Drag(1900, 100);  // far down: the camera stops at its top
        Assert.InRange(CameraY, 2.99, 3);
        // Four long downward drags reach the bottom limit near -45 from the top.
        for (int i = 0; i < 4; i++)
            Drag(100, 1900);
        Assert.InRange(CameraY, -45, -44.99); // and at the last floor

        // A 0.05 s press counts as a tap. The effect is expected at x 0 and 5.333 above the
        // camera's y, printed with at most three decimals in invariant culture.
        Play("mouse down 540 1440", "wait 0.05", "mouse up 540 1440", "wait 0.02");
        Assert.Contains($"tap effect at 0 {(CameraY + 5.333).ToString("0.###", CultureInfo.InvariantCulture)}", Play("show"));
        var effect = Object.FindObjectsOfType<DisableSelf>().Single();
        Assert.DoesNotContain("tap effect", Play("wait 0.5", "show")); // its clip's end turns it off
        Play("mouse down 100 100", "wait 0.5", "mouse up 100 100", "wait 0.02"); // a hold is no tap
        Assert.Empty(Object.FindObjectsOfType<DisableSelf>());
        Play("mouse down 100 100", "wait 0.05", "mouse up 100 100", "wait 0.02");
        // The second tap reuses the same DisableSelf instance that was turned off instead of
        // creating another.
        Assert.Same(effect, Object.FindObjectsOfType<DisableSelf>().Single()); // the pool's
    }

    [Fact]
    public void WorldButtonFiresWhenOnAndNotWhenOffOrUnderAPopup()
    {
        // The unlock spends 10 of the starting 20 cash.
        Play("click Controller.unlockButton", "call Graphic ShowPopup true Setting", "click MineShaft.appointButton");
        Assert.Null(Shown("MineShaft#1.appointButton")); // the settings cover it: no miners start
        Play("call Graphic ShowPopup false Setting", "click MineShaft.appointButton");
        Assert.Equal("off", Shown("MineShaft#1.appointButton"));
        Assert.Contains("off", Play("click Controller.unlockButton")); // 10 left, the next costs 50
        Assert.Single(Find<Controller>().MineShafts);
    }

    [Theory]
    [InlineData(Mineral.Coal)]
    [InlineData(Mineral.Gold)]
    public void MineralPicksTheMinesLook(Mineral mineral)
    {
        // Coal is the starting mine. Any other mineral needs cash and an unlock, then time for the
        // new mine to load.
        if (mineral != Mineral.Coal)
            Play("call Controller SetCash 50000", $"call Controller UnlockMine {(int)mineral}", "wait 5");
        Play("click Controller.unlockButton", "wait 3");
        var show = Play("show");
        // Each expected line is matched with its trailing newline, so a longer value cannot also
        // pass.
        foreach (var look in new[] { $"Environment.collectUp = {mineral} vfx", $"Environment.collectDown = {mineral} vfx",
            $"Cabin.mineral = {mineral} ore 1x0", $"MineralMine#1.room = {mineral} room 1x1", $"MineralMine#1.crate = {mineral} crate 1x1" })
            Assert.Contains(look + "\n", show);
        var sparks = Find<MineShaft>().GetComponentsInChildren<MineralSpark>();
        // Only the spark named after the mineral may have Animation children.
        Assert.Equal(new[] { mineral.ToString() }, sparks.Where(s => s.GetComponentsInChildren<Animation>().Length > 0)
            .Select(s => s.name.Split(' ')[0]));
    }

    [Fact]
    public void CabinOreGrowsWithItsLoad()
    {
        // Starting from 20 cash, adding 40 pays for both unlocks, 10 and then 50. Both shafts and
        // the elevator get miners, with 10 s for ore to pile up before the elevator starts.
        Play("call Controller SetCash 40", "click Controller.unlockButton", "click Controller.unlockButton",
            "click MineShaft#1.appointButton", "click MineShaft#2.appointButton", "wait 10", "click Elevator.appointButton");
        var seen = new List<(string, string)>();
        // 600 steps of 0.02 s cover 12 s. A pair is recorded only when it differs from the one
        // before.
        for (int i = 0; i < 600; i++)
        {
            Play("wait 0.02");
            var state = (Shown("Elevator.cabinLabel"), Shown("Cabin.mineral"));
            if (seen.Count == 0 || seen[^1] != state)
                seen.Add(state);
        }
        Assert.Equal(new[] { ("0", "Coal ore 1x0"), ("20", "Coal ore 1x0.2"), ("70", "Coal ore 1x0.7"), ("0", "Coal ore 1x0") }, seen); // a load of 100
    }

    [Fact]
    public void JsonTextParsesIntoNodesWhoseMembersAndItemsCanBeRead()
    {
        // Mixes a string, an array holding a whole number, a decimal and an object, and a null, so
        // each kind of node gets read.
        var node = SimpleJSON.JSON.Parse("{\"name\":\"Coal\",\"levels\":[10,25.5,{\"bonus\":true}],\"none\":null}");
        Assert.Equal(3, node.Count);
        Assert.Equal("Coal", node["name"].Value);
        Assert.Equal(3, node["levels"].Count);
        Assert.Equal("25.5", node["levels"][1].Value);
        Assert.Equal("true", node["levels"][2]["bonus"].Value);
        Assert.Equal("null", node["none"].Value);
        // A missing key and an out-of-range index both yield null.
        Assert.Null(node["missing"]);
        Assert.Null(node["levels"][3]);
    }

    [Fact]
    public void EachDialogOpensAndClosesWithTheOverlayAndTheCameraStaysWhileOneIsOpen()
    {
        foreach (var dialog in System.Enum.GetValues<Graphic.Dialog>())
        {
            // Builds the name `show` prints: the first letter in lower case, then "Popup", except
            // for WorldMap. Shop and WorldMap are listed without the overlay.
            var name = char.ToLower(dialog.ToString()[0]) + dialog.ToString().Substring(1) + (dialog == Graphic.Dialog.WorldMap ? "" : "Popup");
            var overlay = dialog == Graphic.Dialog.Shop || dialog == Graphic.Dialog.WorldMap ? "" : "overlay ";
            float y = CameraY;
            Play($"call Graphic ShowPopup true {dialog}");
            Assert.Contains("popups: " + overlay + name + "\n", Play("show"));
            Drag(900, 1500);
            // While the dialog is open, the drag must leave the camera where it was.
            Assert.Equal(y, CameraY);
            Play($"call Graphic ShowPopup false {dialog}");
            Assert.Contains("popups: \n", Play("show"));
            Drag(900, 1500);
            Assert.InRange(CameraY, y - 6.7, y - 6.6);
            // Drags back up so the next dialog starts from the same height.
            Drag(1500, 900);
        }
    }

    [Fact]
    public void ClosingTheShopOverTheInventoryKeepsTheCameraStillAndTheShopScrollsToABooth()
    {
        Play("call Controller InventoryDisplay", "call Graphic ShowPopup true Shop", "call Graphic SetShopBoothPosition 2");
        // Booth 2 scrolls to 800 and booth 3 to 1200, 400 per booth.
        Assert.Equal("0 800", Shown("Graphic.shopPopup.content")); // booths 400 apart
        Play("call Graphic SetShopBoothPosition 3");
        Assert.Equal("0 1200", Shown("Graphic.shopPopup.content"));
        Play("call Graphic ShowPopup false Shop");
        Drag(900, 1500);
        // After the shop closes, the camera stays at 0 while the inventory opened first is still
        // up.
        Assert.Equal(0, CameraY);
    }
}
