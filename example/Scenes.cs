// The two scenes of the game ("Splash" and "Game") and their prefabs, built in code the way the
// Unity scene and prefab files hold them; art is blank placeholders named after their fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Player
{
    /// <summary>
    /// DeclaredOnly returns one class level at a time. Field and Walk climb BaseType themselves so
    /// that private fields of base classes are found too.
    /// </summary>
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    /// <summary>
    /// The game's script assembly, recognised by Controller. It tells game scripts apart from Unity
    /// and library components throughout.
    /// </summary>
    static readonly Assembly game = typeof(Controller).Assembly;
    /// <summary>
    /// Top-level objects of the scene being built. Go adds every parentless object and Prefab
    /// removes its root; Finish, Blank and Wire search only these.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();
    /// <summary>
    /// Prefab assets made during BuildGame. Show skips them, and the set is cleared at the start of
    /// each BuildGame.
    /// </summary>
    static readonly HashSet<GameObject> prefabs = new HashSet<GameObject>();
    /// <summary>
    /// Game script types found inside any prefab, so Show numbers them even when one instance
    /// exists. Build does not clear this set.
    /// </summary>
    static readonly HashSet<Type> prefabTypes = new HashSet<Type>();
    /// <summary>
    /// Parent choices registered by Place and read by PlaceOf; the list is cleared by each Build.
    /// </summary>
    static readonly List<(Component owner, string prefix, Transform parent)> places = new List<(Component, string, Transform)>();
    /// <summary>
    /// A fresh Setting asset per BuildGame. Blank hands this same instance to every unset Setting
    /// field.
    /// </summary>
    static Setting setting;
    /// <summary>
    /// Setting.json text, read once and reused on later boots.
    /// </summary>
    static string settingJson;

    /// <summary>What a button field calls ("Type.method" for the scene's one object of that type, else the owner's method).</summary>
    static readonly Dictionary<string, string> handlers = new Dictionary<string, string>
    {
        ["MineShaft.appointButton"] = "StartMining", ["MineShaft.boostButton"] = "ManagerSkill",
        ["Elevator.appointButton"] = "StartTransport", ["Elevator.boostButton"] = "ManagerSkill",
        ["Warehouse.appointButton"] = "StartTransport", ["Warehouse.boostButton"] = "ManagerSkill",
        ["Controller.unlockButton"] = "UnlockMineShaftWithCash", ["Fence.unlockButton"] = "UnlockFence",
        ["Manager.hireButton"] = "HireManager", ["Manager.activeButton"] = "ActiveAllManager",
        ["DailyGifts.collectButton"] = "CollectGift", ["DailyGifts.dailyButton"] = "DailyGiftDisplay",
        ["Graphic.elevatorPopup.upgradeButton"] = "Controller.UpgradeElevator",
        ["Graphic.mineShaftPopup.upgradeButton"] = "Controller.UpgradeMineShaft",
        ["Graphic.warehousePopup.upgradeButton"] = "Controller.UpgradeWarehouse",
        ["Graphic.collectPopup.doubleButton"] = "Controller.DoubleIdleCashReward",
    };

    /// <summary>
    /// The builder sets fields first, so that Finish afterwards fills and wires only what is still
    /// null or unwired.
    /// </summary>
    static void Build(Action build)
    {
        roots.Clear();
        places.Clear();
        build();
        Finish(roots);
    }

    static void BuildSplash()
    {
        var loading = Make<Loading>("Loading", Go("Canvas").transform);
        var fill = Make<Image>("fillBar", loading.transform);
        // The bar starts empty, so Show prints "Loading.fillBar = 0" before any frame runs.
        fill.fillAmount = 0;
        Set(loading, "fillBar", fill);
        Set(loading, "loadingTime", 3f);
    }

    static void BuildGame()
    {
        // The file is expected next to the running program's base directory; it is read only the
        // first time.
        settingJson ??= File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Setting.json"));
        setting = ScriptableObject.CreateInstance<Setting>();
        setting.name = "Setting";
        // FromJsonOverwrite fills the new instance's fields from the JSON text.
        JsonUtility.FromJsonOverwrite(settingJson, setting);
        // off is the vertical distance between floors. It sets the camera limits, the elevator's
        // top stop and each fence's depth.
        float off = setting.mineShaft.mineShaftOffset;
        // step is the number of floors between fences, and maxFloor bounds both the fences and the
        // camera.
        int step = setting.mineShaft.barrierUnlockStep, maxFloor = setting.mineShaft.maxFloor;
        var minerals = (Mineral[])Enum.GetValues(typeof(Mineral));
        prefabs.Clear();

        // Services: the scene's one object of each type fills every field of that type.
        var services = Go("Game").transform;
        // Model and Database share the Controller's object. Blank later hands fields of those
        // types these same instances, because they are game scripts found in the roots.
        var controller = Make<Controller>("Controller", services);
        controller.gameObject.AddComponent<Model>();
        controller.gameObject.AddComponent<Database>();
        var sound = Make<Sound>("Sound", services);
        var music = Make<AudioSource>("music", sound.transform);
        music.clip = Named<AudioClip>("Music");
        music.loop = true;
        music.Play();
        Set(sound, "music", music);
        // One named placeholder clip per sound, in this array order.
        Set(sound, "clips", new[] { "Cash", "Paper", "Boost", "Popup", "Upgrade", "Bonus", "Explosion", "Collect", "Rewarded", "Notification" }
            .Select(Named<AudioClip>).ToArray());
        Make<EventSystem>("EventSystem", services);
        // The Network script gets the URL of the time server started by Boot.
        Set(Make<Network>("Network", services), "url", timeUrl);

        // Camera: FlyCam drags it between the top of the mine and its last floor.
        var cam = Make<Camera>("Main Camera", null, 0, 0);
        // z = -10 keeps the camera in front of the z = 0 plane where every object here is built.
        cam.transform.position = new Vector3(0, 0, -10);
        var fly = cam.gameObject.AddComponent<FlyCam>();
        Set(fly, "dragSpeed", 1f); Set(fly, "smoothTime", 10f); Set(fly, "cameraFixed", 6f); Set(fly, "pressedTime", 0.15f);
        // The drag range runs from -off*maxFloor up to off. For example, off 3 and maxFloor 30
        // give a range of -90 to 3.
        Set(fly, "minPosition", -off * maxFloor); Set(fly, "maxPosition", off);

        // UI: the Graphic's popups (closed), the main screen and the dialogs' contents.
        var graphic = Make<Graphic>("Canvas", null);
        var ui = graphic.transform;
        var main = Go("MainScreen", ui).transform;
        var popup = new Dictionary<string, Transform>();
        // Each field of Graphic.Popup gets a closed object of the same name under the canvas. The
        // dotted Set writes it into Graphic's popup struct and stores the struct back.
        foreach (var f in typeof(Graphic.Popup).GetFields())
        {
            popup[f.Name] = Go(f.Name, ui, active: false).transform;
            Set(graphic, "popup." + f.Name, popup[f.Name].gameObject);
        }
        // Unset fields of graphic whose path starts "mainScreen" are created under the main
        // screen.
        Place(graphic, "mainScreen", main);
        // Clearing first makes a rebuild replace the earlier list of covering popups instead of
        // adding to it.
        EventSystem.HostCovers.Clear(); // the popups that fill the screen: a tap on them reaches no world button
        EventSystem.HostCovers.AddRange(new[] { "overlay", "shopPopup", "worldMap" }.Select(name => popup[name].gameObject));
        // A Graphic field named like a popup, such as settingPopup, has its unset members created
        // inside that popup's object.
        foreach (var f in typeof(Graphic).GetFields(Fields).Where(f => popup.ContainsKey(f.Name)))
            Place(graphic, f.Name, popup[f.Name]);
        Set(graphic, "shopPopup.boothOffset", 400f);
        Set(graphic, "settingPopup.musicLabel", Label("musicLabel", popup["settingPopup"], "MUSIC ON"));
        Set(graphic, "settingPopup.soundLabel", Label("soundLabel", popup["settingPopup"], "SOUND ON"));
        Set(graphic, "collectPopup.description", Go("description", popup["collectPopup"], active: false));
        foreach (var name in new[] { "elevatorPopup", "mineShaftPopup", "warehousePopup" })
        {
            // Each upgrade popup gets four step rects (x1, x10, x50, max), and the handle sits
            // under the first of them, x1.
            var steps = Rect("upgradeSteps", popup[name]);
            foreach (var label in new[] { "x1", "x10", "x50", "max" })
                Rect(label, steps);
            Set(graphic, name + ".upgradeSteps", steps);
            Set(graphic, name + ".upgradeHandle", Rect("upgradeHandle", steps.GetChild(0)));
        }
        var click = Make<Click>("Click", services);
        Make<Notify>("Notify", ui);
        var rating = Make<Rating>("Rating", services);
        Set(rating, "url", "https://store.example/idle-mining");
        // An empty prefix matches every path, so all unset Rating fields are created inside the
        // rating popup.
        Place(rating, "", popup["ratingPopup"]);
        Place(Make<Inventory>("Inventory", services), "", popup["inventoryPopup"]);

        var manager = Make<Manager>("Manager", services);
        Place(manager, "", popup["managerPopup"]);
        // The confirm dialog is a closed child of the manager popup. Placing the "confirm" prefix
        // there outranks the empty prefix for matching fields.
        var confirm = Go("confirmPopup", popup["managerPopup"], active: false);
        Set(manager, "confirmPopup", confirm);
        Set(manager, "overlay", Go("overlay", popup["managerPopup"], active: false));
        Place(manager, "confirm", confirm.transform);
        // These names act as prefixes, so the overview content, its label and activeButton are
        // created in the overview popup.
        foreach (var name in new[] { "overviewContent", "totalExtractionLabel", "activeButton" })
            Place(manager, name, popup["overviewPopup"]);
        // Buttons that no script field holds, named so that "click" finds them as children.
        foreach (var (parent, name, target, method, arg) in new (Transform, string, Component, string, object)[]
        {
            (confirm.transform, "sellButton", manager, "Sell", 2), (confirm.transform, "adsButton", manager, "WatchAdsToSellFullPrice", null),
            (confirm.transform, "closeButton", manager, "CloseConfirm", null), (popup["managerPopup"], "closeButton", manager, "CloseManagerPopup", null),
            (popup["settingPopup"], "musicButton", sound, "ToggleMusic", null), (popup["settingPopup"], "soundButton", sound, "ToggleSound", null),
            (popup["ratingPopup"], "rateButton", rating, "Rate", null), (popup["ratingPopup"], "laterButton", rating, "Later", null),
        })
            Make<Button>(name, parent).onClick.AddPersistentListener(target, method, arg);
        Set(manager, "iconNotify", Go("iconNotify", main, active: false));
        Place(manager, "profileItemPool", ui);
        // One sprite pair per Skill value, named "<skill> on" and "<skill> off".
        Set(manager, "skillSprite", Values<Skill>().Select(s => new Manager.SkillSprite { skill = s, enabled = Named<Sprite>(s + " on"), disable = Named<Sprite>(s + " off") }).ToArray());
        Set(manager, "managerAvatar", Values<Experience>().Select(e => new Manager.ManagerAvatar { experience = e, avatar = Named<Sprite>(e + " avatar") }).ToArray());

        // Daily gifts: seven days, each item with children 0..3 (gift images with a count label, then the collected mark).
        var gifts = Make<DailyGifts>("DailyGifts", services);
        Place(gifts, "", popup["dailyGiftPopup"]);
        Set(gifts, "timeUrl", timeUrl);
        // The daily button starts hidden on the main screen.
        Set(gifts, "dailyButton", Make<Button>("dailyButton", main, active: false).gameObject);
        // Seven days, one gift each except the last, which gives three.
        var days = new[]
        {
            Day(Gift(ItemTYPE.SuperCash, 5)), Day(Gift(ItemTYPE.InstantCash, 1)), Day(Gift(ItemTYPE.BoostIncome, 2, 600)),
            Day(Gift(ItemTYPE.SuperCash, 10)), Day(Gift(ItemTYPE.InstantCash, 2)), Day(Gift(ItemTYPE.BoostIncome, 2, 1800)),
            Day(Gift(ItemTYPE.SuperCash, 30), Gift(ItemTYPE.InstantCash, 3), Gift(ItemTYPE.BoostIncome, 3, 3600)),
        };
        Set(gifts, "days", days);
        // Each day i gets an item "day<i+1>" with three gift images. Every day gets all three,
        // whether it has one gift or three.
        Set(gifts, "daysItem", days.Select((d, i) =>
        {
            var item = Go("day" + (i + 1), popup["dailyGiftPopup"]);
            for (int c = 0; c < 3; c++)
                Make<Text>("count", Make<Image>("gift" + c, item.transform).transform);
            Label("collected", item.transform, "collected").gameObject.SetActive(false);
            return item;
        }).ToArray());

        // Income boost: its label on the main screen, its popup, its panel and item icons in the inventory.
        var boost = Make<Boost>("Boost", services);
        Place(boost, "", main);
        // The same Text goes to both Boost and Graphic, so both scripts write one label.
        var boostTime = Label("boostTime", main, "BOOST");
        Set(boost, "boostRemaining", boostTime);
        Set(graphic, "mainScreen.boostTime", boostTime);
        var boostTimeBonus = Make<Text>("boostTimeLabel", popup["boostPopup"]);
        Set(boost, "boostTimeBonus", boostTimeBonus);
        Set(graphic, "boostPopup.boostTimeLabel", boostTimeBonus);
        // Boost names these fields fillBarInner and fillBarOuter, while Graphic's boostPopup names
        // them fillInner and fillOuter; each pair points to one rect.
        foreach (var (name, field) in new[] { ("fillInner", "fillBarInner"), ("fillOuter", "fillBarOuter") })
        {
            var bar = Rect(name, popup["boostPopup"]);
            Set(boost, field, bar);
            Set(graphic, "boostPopup." + name, bar);
        }
        // Boost fields whose path starts "boostDisablePanel" go in the inventory popup; those
        // starting "inventory" go in the closed enabled panel.
        Place(boost, "boostDisablePanel", popup["inventoryPopup"]);
        var enabledPanel = Go("boostEnabledPanel", popup["inventoryPopup"], active: false);
        Set(boost, "boostEnabledPanel", enabledPanel);
        Place(boost, "inventory", enabledPanel.transform);
        // Three icons, each under its own boostItem0..2 holder.
        Set(boost, "boostItemIcon", Enumerable.Range(0, 3).Select(i => Make<Image>("icon", Go("boostItem" + i, enabledPanel.transform).transform)).ToArray());
        // Built from the BoostIncome gifts in day order: days 3, 6 and 7 give (2, 600), (2, 1800)
        // and (3, 3600).
        Set(boost, "boostSprite", days.SelectMany(d => d.gifts).Where(g => g.itemTYPE == ItemTYPE.BoostIncome)
            .Select(g => new Boost.BoostSprite { effective = g.boostEffective, maintant = g.boostDuration, icon = g.sprite }).ToArray());

        // The mine: the barrier at y 0 where the first shaft opens, the elevator left of the shafts with its top stop
        // one floor higher, the warehouse on the surface right of it (its gathering point right of its exploited point).
        var world = Go("Mine").transform;
        var barrier = Go("barrier", world).transform;
        Set(controller, "barrier", barrier);
        var unlock = WorldButton("unlockButton", barrier);
        Set(controller, "unlockButton", unlock);
        Set(controller, "unlockPriceLabel", Make<TextMeshPro>("unlockPriceLabel", unlock.transform));
        // The super-cash unlock sits one unit below the barrier. Its listener is added here
        // because no field holds this button, so Wire never sees it.
        var unlockSuper = WorldButton("unlockSuperCashButton", barrier, 0, -1);
        unlockSuper.onClicked.AddPersistentListener(controller, "UnlockMineShaftWithSuperCash");
        Set(controller, "unlockSuperCash", Make<TextMeshPro>("unlockSuperCash", unlockSuper.transform));

        var elevator = Make<Elevator>("Elevator", world, -3, 0);
        Workplace(elevator);
        // The top stop is one floor (off) above the elevator's origin; the cabin and its ore ride
        // on it.
        var stop = Go("targetCabin", elevator.transform, 0, off).transform;
        var cabin = Make<Cabin>("cabin", stop);
        var ore = Make<SpriteRenderer>("mineral", cabin.transform);
        // A 1x1 size makes Show print the ore as "<sprite> 1x1".
        ore.size = new Vector2(1, 1);
        Set(cabin, "mineral", ore);
        Set(elevator, "targetCabin", stop);
        var cable = Make<SpriteRenderer>("cable", elevator.transform, 0, off);
        cable.size = new Vector2(0.1f, 0.5f);
        Set(elevator, "cable", cable);
        var collectUp = Make<ParticleSystem>("collectUp", elevator.transform, -1, off);
        var collectDown = Make<ParticleSystem>("collectDown", stop);
        Set(elevator, "collectUp", collectUp);
        Set(elevator, "collectDown", collectDown);

        // global:: is needed because System.Environment is also in scope through using System.
        var environment = Make<global::Environment>("Environment", world);
        Set(environment, "properties", minerals.Select(m => new global::Environment.Properties { mineral = m, collectVFX = Named<Material>(m + " vfx"), mineralOnCabin = Named<Sprite>(m + " ore") }).ToArray());
        Set(environment, "mineralOnCabin", ore);
        // Need reuses a renderer the particle object already has, or adds one.
        Set(environment, "collectUp", Need<ParticleSystemRenderer>(collectUp.gameObject));
        Set(environment, "collectDown", Need<ParticleSystemRenderer>(collectDown.gameObject));

        // The warehouse stands at x 3, on the same level as the elevator's top stop.
        var warehouse = Make<Warehouse>("Warehouse", world, 3, off);
        Workplace(warehouse);
        Set(warehouse, "transporterOffset", 0.4f);
        Set(warehouse, "gatheringPoint", Go("gatheringPoint", warehouse.transform, -1).transform);
        Set(warehouse, "exploitedPoint", Go("exploitedPoint", warehouse.transform, -5).transform);

        var fences = new List<Fence>();
        // One fence every step floors, below maxFloor only. For example, step 5 and maxFloor 30
        // give floors 5, 10, 15, 20 and 25, at y = -off*floor.
        for (int floor = step; floor < maxFloor; floor += step)
        {
            var fence = Make<Fence>("Fence " + floor, world, 0, -off * floor);
            var content = Go("content", fence.transform, active: false);
            Set(fence, "content", content);
            // Every unset fence field is created under the closed content object. The more
            // specific prefixes below move the labels into their layouts.
            Place(fence, "", content.transform);
            var layout = new[] { "description", "unlockLayout", "processLayout" }.Select(name =>
            {
                var part = Go(name, content.transform, active: false);
                Set(fence, name, part);
                return part.transform;
            }).ToArray();
            // layout[1] is unlockLayout and layout[2] is processLayout, in the order of the names
            // above.
            var process = layout[2];
            foreach (var name in new[] { "durationLabel", "cashPriceLabel" })
                Place(fence, name, layout[1]);
            foreach (var name in new[] { "processTimeLabel", "reducedTimeLabel", "superCashPriceLabel" })
                Place(fence, name, process);
            var bar = Make<SpriteRenderer>("processFillBar", process);
            bar.size = new Vector2(4, 0.4f);
            Set(fence, "processFillBar", bar);
            // Neither button is held in a fence field, so their listeners are added here rather
            // than by Wire.
            WorldButton("adsButton", process, -1, -1).onClicked.AddPersistentListener(fence, "WatchAdsToReduceProcessTime");
            WorldButton("superCashButton", process, 1, -1).onClicked.AddPersistentListener(fence, "UnlockFenceWithSuperCash");
            fences.Add(fence);
        }
        Set(controller, "fenceGroup", fences.ToArray());

        // Cash items fly from the middle of the screen to the bank (top left); both ride with the camera.
        var collect = Make<CollectItem>("CollectItem", cam.transform);
        Set(collect, "itemCount", 10); Set(collect, "minRange", 0.5f); Set(collect, "maxRange", 1.5f); Set(collect, "delayTime", 0.05f);
        Set(collect, "sourcePoint", Go("sourcePoint", cam.transform).transform);
        Set(collect, "targetPoint", Go("bank", cam.transform, -4, 8).transform);
        Set(collect, "poolsParent", Go("cashItems", world).transform);

        // Prefabs.
        var cash = Make<CashItem>("CashItem");
        Set(cash, "firstSpeed", 5f); Set(cash, "lastSpeed", 10f);
        Set(collect, "item", Prefab(cash.gameObject));

        var tap = Make<ParticleSystem>("TapEffect").gameObject;
        tap.AddComponent<DisableSelf>();
        var tapClip = Named<AnimationClip>("Tap"); // its end turns the effect off
        // The event calls a method named Disable on the object's scripts 0.5 seconds into the
        // clip.
        tapClip.AddEvent(new AnimationEvent { functionName = "Disable", time = 0.5f });
        tap.AddComponent<Animation>().clip = tapClip;
        Set(click, "touchTime", 0.2f);
        Set(click, "effect", Prefab(tap));

        Set(controller, "debrisParticle", Prefab(Make<ParticleSystem>("Debris").gameObject));

        var board = Go("FloorBoard");
        Make<TextMeshPro>("floor", board.transform);
        Set(elevator, "floorBoard", Prefab(board));

        var transporter = Go("Transporter");
        Make<Animator>("animator", transporter.transform);
        Set(warehouse, "transporterPrefab", Prefab(transporter));

        // The miner prefab is made before the shaft is, so the shaft's minerPrefab field holds the
        // asset rather than a scene object.
        var miner = Make<Miner>("Miner");
        Make<Animator>("animator", miner.transform);
        // The shaft is completed, with its sparks and crate looks, before becoming a prefab.
        // Prefab's own Finish then fills its remaining blanks.
        var shaft = Make<MineShaft>("MineShaft");
        Workplace(shaft);
        Set(shaft, "minerOffset", 0.4f);
        Set(shaft, "minerPrefab", Prefab(miner.gameObject));
        Set(shaft, "mineShaftGroup", shaft.transform);
        Set(shaft, "gatheringPoint", Go("gatheringPoint", shaft.transform, -1.5f).transform);
        Set(shaft, "exploitedPoint", Go("exploitedPoint", shaft.transform, 2.5f).transform);
        var crate = Make<Animation>("crate", shaft.transform, -2);
        Set(shaft, "crateAnimation", crate);
        var look = shaft.gameObject.AddComponent<MineralMine>();
        Set(look, "crate", Need<SpriteRenderer>(crate.gameObject));
        Set(look, "roomSprite", minerals.Select(m => new MineralSprite { mineral = m, sprite = Named<Sprite>(m + " room") }).ToArray());
        Set(look, "crateSprite", minerals.Select(m => new MineralSprite { mineral = m, sprite = Named<Sprite>(m + " crate") }).ToArray());
        foreach (var m in minerals)
        {
            // One spark object per mineral, each holding two closed groups of two closed glints.
            var spark = Make<MineralSpark>(m + " spark", shaft.transform, 2);
            Set(spark, "mineral", m);
            Set(spark, "goldSpark", Enumerable.Range(0, 2).Select(i =>
            {
                var group = Go("spark" + i, spark.transform, active: false);
                for (int j = 0; j < 2; j++)
                    Make<Animation>("glint" + j, group.transform, active: false);
                return group;
            }).ToArray());
        }
        Set(controller, "mineShaftPrefab", Prefab(shaft.gameObject));

        var profileItem = Go("ProfileItem");
        // The RectTransform is added before the script, so the script's object already has it.
        Rect(profileItem);
        profileItem.AddComponent<ProfileItem>();
        Set(manager, "profileItem", Prefab(profileItem));
        var overviewItem = Go("OverviewItem");
        Rect(overviewItem);
        overviewItem.AddComponent<OverviewItem>();
        Set(manager, "overviewItem", Prefab(overviewItem));
    }

    /// <summary>The buttons, manager figure and boost parts that a mine shaft, the elevator and the warehouse share.</summary>
    static void Workplace(Component owner)
    {
        // The three visible buttons are Set as world buttons, so Wire later finds them by field
        // name.
        var t = owner.transform;
        foreach (var name in new[] { "levelButton", "managerButton", "appointButton" })
            Set(owner, name, WorldButton(name, t));
        // The boost button starts hidden, one unit above the owner, and holds the skill sprite.
        var boostButton = WorldButton("boostButton", t, 0, 1).gameObject;
        boostButton.SetActive(false);
        Set(owner, "boostButton", boostButton);
        Set(owner, "skillSprite", Make<SpriteRenderer>("skillSprite", boostButton.transform));
        Set(owner, "boostAura", Go("boostAura", t, active: false));
        Set(owner, "managerNull", Go("managerNull", t));
        // The manager figure starts hidden, with a skeleton animator on a child.
        var figure = Go("targetManager", t, active: false);
        Make<SkeletonAnimator>("skeleton", figure.transform);
        Set(owner, "targetManager", figure);
    }

    static DailyGifts.Days Day(params DailyGifts.Gifts[] gifts) => new DailyGifts.Days { gifts = gifts };

    static DailyGifts.Gifts Gift(ItemTYPE type, int value, int duration = 0)
    {
        // The count is always 1, and the sprite is named from type and value, such as "BoostIncome
        // 2".
        var gift = new DailyGifts.Gifts { itemTYPE = type, count = 1, sprite = Named<Sprite>(type + " " + value) };
        // The value goes to the field the type uses; only boost gifts take a duration.
        if (type == ItemTYPE.SuperCash) gift.superCash = value;
        else if (type == ItemTYPE.InstantCash) gift.instantCashFactor = value;
        else { gift.boostEffective = value; gift.boostDuration = duration; }
        return gift;
    }

    // ---- building blocks ----

    static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0, bool active = true)
    {
        var go = new GameObject(name);
        // Parentless objects become scene roots; the others join their parent.
        if (parent == null) roots.Add(go);
        else go.transform.SetParent(parent);
        // The position is set after parenting, so x and y are relative to the parent.
        go.transform.localPosition = new Vector3(x, y, 0);
        go.SetActive(active);
        return go;
    }

    static T Make<T>(string name, Transform parent = null, float x = 0, float y = 0, bool active = true) where T : Component
        => Go(name, parent, x, y, active).AddComponent<T>();

    static Text Label(string name, Transform parent, string text)
    {
        var label = Make<Text>(name, parent);
        label.text = text;
        return label;
    }

    static T Need<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();

    static RectTransform Rect(GameObject go) => Need<RectTransform>(go);

    static RectTransform Rect(string name, Transform parent) => Rect(Go(name, parent));

    /// <summary>
    /// Named placeholders made with a parameterless constructor, with nothing set but the name.
    /// </summary>
    static T Named<T>(string name) where T : Object, new() => new T { name = name };

    static IEnumerable<T> Values<T>() => Enum.GetValues(typeof(T)).Cast<T>();

    static GUIButton WorldButton(string name, Transform parent, float x = 0, float y = 0)
    {
        var go = Go(name, parent, x, y);
        // The collider comes first; Finish later ties its enabled flag to the GUIButton's events.
        Need<BoxCollider2D>(go);
        return Need<GUIButton>(go);
    }

    /// <summary>A prefab (an asset: out of the scene) made of the root built so far, completed as the scene is.</summary>
    static GameObject Prefab(GameObject root)
    {
        // Removing the root keeps the scene's Finish from walking the prefab again, and keeps
        // Blank and Wire from picking its scripts as scene services.
        roots.Remove(root);
        var list = new List<GameObject> { root };
        Finish(list);
        // Inactive children are included, so hidden parts still register their types.
        foreach (var b in root.GetComponentsInChildren<MonoBehaviour>(true).Where(b => b.GetType().Assembly == game))
            prefabTypes.Add(b.GetType());
        // Fields and the prefabs set hold the object returned by MakePrefab, not the built root.
        root = Host.MakePrefab(root);
        prefabs.Add(root);
        return root;
    }

    /// <summary>Where the blank object made for an unset field goes: the longest placed prefix of its path, else its owner.</summary>
    static void Place(Component owner, string prefix, Transform parent) => places.Add((owner, prefix, parent));

    /// <summary>
    /// Picks the placed parent with the longest matching prefix for this owner. For a fence path
    /// "durationLabel", both "" and "durationLabel" match, so the unlock layout wins; with no match
    /// the owner's own object is used.
    /// </summary>
    static Transform PlaceOf(Component owner, string path)
        => places.Where(p => p.owner == owner && path.StartsWith(p.prefix)).OrderByDescending(p => p.prefix.Length)
            .Select(p => p.parent).FirstOrDefault() ?? owner.transform;

    // ---- after the build: placeholders, handlers, button colliders ----

    static void Finish(List<GameObject> list)
    {
        // Only game scripts are walked, inactive ones included.
        var scripts = list.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)).Where(b => b.GetType().Assembly == game).ToList();
        // The first pass gives every null serialized field a blank value.
        foreach (var owner in scripts)
            Walk(owner, "", (path, type, value, set) => { if (value == null) set(Blank(owner, path, type)); });
        // The second pass runs after every field holds a value, so each button field Wire visits
        // has an object to attach a listener to.
        foreach (var owner in scripts)
            Walk(owner, "", (path, type, value, set) => Wire(owner, path, value));
        // Every GUIButton is covered, including those held by no field. Its collider follows the
        // button's disable and enable events through the property setter set_enabled.
        foreach (var button in list.SelectMany(r => r.GetComponentsInChildren<GUIButton>(true)))
        {
            var collider = Need<BoxCollider2D>(button.gameObject);
            button.onDisable.AddPersistentListener(collider, "set_enabled", false);
            button.onEnabled.AddPersistentListener(collider, "set_enabled", true);
        }
    }

    static object Blank(Component owner, string path, Type type)
    {
        // The blank is named after the last path segment, such as "musicLabel".
        var name = path.Substring(path.LastIndexOf('.') + 1);
        if (type == typeof(string)) return "";
        // An array becomes empty, so Walk later visits no items in it.
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type == typeof(Setting)) return setting;
        if (type == typeof(GameObject)) return Go(name, PlaceOf(owner, path));
        if (typeof(Component).IsAssignableFrom(type))
        {
            // A game script type reuses the first existing instance among the roots, so a field of
            // the Controller type gets the scene's Controller. GUIButton is excluded, so each
            // button field gets its own object.
            var one = type.Assembly == game && type != typeof(GUIButton)
                ? roots.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)).FirstOrDefault(type.IsInstanceOfType) : null;
            if (one != null) return one;
            var go = Go(name, PlaceOf(owner, path));
            // A plain Transform uses the new object's own; RectTransform goes through Rect; any
            // other component is added.
            return type == typeof(Transform) ? go.transform : type == typeof(RectTransform) ? Rect(go) : go.AddComponent(type);
        }
        if (typeof(Object).IsAssignableFrom(type))
        {
            // Other Unity objects, such as sprites and materials, are created by their
            // parameterless constructor and named after the field.
            var asset = (Object)Activator.CreateInstance(type);
            asset.name = name;
            return asset;
        }
        // Other types stay null.
        return null;
    }

    static void Wire(Component owner, string path, object value)
    {
        var go = value as GameObject ?? (value as Component)?.gameObject;
        var field = path.Substring(path.LastIndexOf('.') + 1);
        // Only non-null fields whose name ends in "Button" are wired.
        if (go == null || !field.EndsWith("Button")) return;
        Object target = owner;
        // The lookup key is the owner's type name plus the full path, as in
        // "Graphic.elevatorPopup.upgradeButton".
        if (!handlers.TryGetValue(owner.GetType().Name + "." + path, out var method))
        {
            // A button named after its owner's method, as ProfileItem's assignButton calls Assign.
            var verb = field.Substring(0, field.Length - "Button".Length);
            // The verb must match a public parameterless method, ignoring case. When none does,
            // the button stays unwired.
            method = owner.GetType().GetMethods().FirstOrDefault(m => m.GetParameters().Length == 0 && string.Equals(m.Name, verb, StringComparison.OrdinalIgnoreCase))?.Name;
            if (method == null) return;
        }
        else if (method.Contains('.'))
        {
            // "Controller.UpgradeElevator" looks up Controller by name in the game assembly. The
            // target becomes its first instance among the roots, and the method becomes
            // UpgradeElevator.
            var type = game.GetType(method.Substring(0, method.IndexOf('.')));
            target = roots.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)).First(type.IsInstanceOfType);
            method = method.Substring(method.IndexOf('.') + 1);
        }
        // World buttons use the GUIButton's onClicked; anything else gets a UI Button added if it
        // has none, and uses its onClick.
        if (go.GetComponent<GUIButton>() is GUIButton world)
            world.onClicked.AddPersistentListener(target, method);
        else
            Need<Button>(go).onClick.AddPersistentListener(target, method);
    }

    // ---- serialized fields by reflection ----

    static FieldInfo Field(Type type, string name)
    {
        // Climbing base types finds private fields declared in parent classes, which DeclaredOnly
        // alone would miss.
        for (; type != null; type = type.BaseType)
            if (type.GetField(name, Fields) is FieldInfo f)
                return f;
        return null;
    }

    /// <summary>Sets a (private) serialized field; a dotted path goes into [Serializable] structs and writes them back.</summary>
    static void Set(object o, string path, object value)
    {
        int dot = path.IndexOf('.');
        // An unknown field throws MissingFieldException, so a misspelt Set fails during the build.
        var f = Field(o.GetType(), dot < 0 ? path : path.Substring(0, dot)) ?? throw new MissingFieldException(o.GetType().Name, path);
        if (dot >= 0)
        {
            // For a struct, GetValue returns a boxed copy. The inner set changes the box, and
            // writing the box back makes the change stick, as "shopPopup.boothOffset" does.
            var inner = f.GetValue(o);
            Set(inner, path.Substring(dot + 1), value);
            value = inner;
        }
        else if (value is IConvertible && f.FieldType.IsPrimitive)
            value = Convert.ChangeType(value, f.FieldType);
        f.SetValue(o, value);
    }

    /// <summary>
    /// Public fields and [SerializeField] fields count, but never delegate-typed ones.
    /// </summary>
    static bool Serialized(FieldInfo f)
        => !typeof(Delegate).IsAssignableFrom(f.FieldType) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

    /// <summary>
    /// Game-owned [Serializable] types that are neither enums nor Unity objects are walked into
    /// rather than visited whole.
    /// </summary>
    static bool Nested(Type t)
        => t.Assembly == game && !t.IsEnum && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);

    /// <summary>Visits every serialized field of a game script (into its [Serializable] structs and arrays) with a setter.</summary>
    static void Walk(object o, string path, Action<string, Type, object, Action<object>> visit, Action<object> writeBack = null)
    {
        // The walk stops at the first base type outside the game, so fields of Unity's own classes
        // are never visited.
        for (var type = o.GetType(); type != null && type.Assembly == game; type = type.BaseType)
            foreach (var f in type.GetFields(Fields).Where(Serialized))
            {
                var value = f.GetValue(o);
                var name = path + f.Name;
                // The setter writes the field and then calls writeBack, which stores a changed
                // struct back into its parent.
                Action<object> set = v => { f.SetValue(o, v); writeBack?.Invoke(o); };
                var element = f.FieldType.GetElementType();
                if (value is Array array)
                    for (int i = 0; i < array.Length; i++)
                    {
                        // Copying i gives each setter its own index instead of the loop's final
                        // value.
                        int j = i;
                        Action<object> setItem = v => { array.SetValue(v, j); writeBack?.Invoke(o); };
                        // Nested items are walked with paths like "days[0].", and null nested
                        // items are skipped. Other items are visited one by one; a null array is
                        // not an Array, so it reaches the final visit as a whole.
                        if (Nested(element)) { if (array.GetValue(i) != null) Walk(array.GetValue(i), $"{name}[{i}].", visit, setItem); }
                        else visit($"{name}[{i}]", element, array.GetValue(i), setItem);
                    }
                else if (Nested(f.FieldType) && value != null) Walk(value, name + ".", visit, set);
                else visit(name, f.FieldType, value, set);
            }
    }
}
