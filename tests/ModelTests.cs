/*
 * Calls Model's pricing and level rules directly on the instance found in the booted scene and
 * compares them with worked numbers. The private setting field is read so that manager profiles
 * can be checked against the recruitment table they are built from. Upgrade prices are compared
 * within small windows rather than exactly.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;

// Model's rules that upgrades, managers and fences rest on, from the Model of the booted scene.
public class ModelTests : GameTest
{
    readonly Model model;
    readonly Setting setting;

    public ModelTests()
    {
        model = Find<Model>();
        setting = (Setting)typeof(Model).GetField("setting", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(model);
    }

    [Theory]
    [InlineData(Position.Elevator, 0, 50)]
    [InlineData(Position.Warehouse, 0, 50)]
    [InlineData(Position.MineShaft, 0, 10)]
    [InlineData(Position.MineShaft, 2, 250)] // a shaft's base is its own unlock price
    public void UpgradePriceGrowsFifteenPercentALevelFromEachBase(Position position, int floor, double basePrice)
    {
        // For the Elevator at level 1 the expected price is 50 × 1.15 = 57.5. The ±0.51 window
        // lets the result be rounded to a whole number.
        foreach (var level in new[] { 1, 4 })
            Assert.InRange(model.GetUpgradePrice(floor, level, 1, position) - basePrice * Math.Pow(1.15, level), -0.51, 0.51);
        // Buying ten levels at once from level 1 must cost about the same as buying levels 1
        // through 10 one at a time.
        var tenByOne = Enumerable.Range(1, 10).Sum(level => model.GetUpgradePrice(floor, level, 1, position));
        Assert.InRange(model.GetUpgradePrice(floor, 1, 10, position), tenByOne - 5, tenByOne + 5);
    }

    [Theory]
    [InlineData(Position.Elevator, 0, 1, 1000, 0)]
    [InlineData(Position.Warehouse, 0, 12, 100000, 0)]
    [InlineData(Position.MineShaft, 3, 7, 1e7, 30)] // an UpgradeCost skill takes 30 % off
    [InlineData(Position.Elevator, 0, 1, 40, 0)]   // too little for one level
    public void MaxUpgradeLevelIsTheMostLevelsTheCashPays(Position position, int floor, int level, double cash, int reduce)
    {
        int steps = model.GetMaxUpgradeLevel(cash, floor, level, position, reduce);
        // Applies the same discount the model is given: reduce 30 scales a price by 70/100. Zero
        // steps cost nothing.
        double Price(int n) => n == 0 ? 0 : model.GetUpgradePrice(floor, level, n, position) * (100 - reduce) / 100;
        Assert.InRange(Price(steps), 0, cash);
        // Together the two checks pin steps to the largest count that fits the cash. With 40 cash
        // and the Elevator's level-1 price near 57.5, steps must be 0.
        Assert.True(Price(steps + 1) > cash);
    }

    [Theory]
    [InlineData(1, 10, 0)]
    [InlineData(10, 25, 10)]
    [InlineData(30, 50, 25)]
    [InlineData(199, 200, 100)]
    public void NextAndLastBoostLevelsAreTheOnesAroundTheLevel(int level, int next, int last)
    {
        // The rows show that a boost level counts as the last one reached. At 10 the last is 10
        // and the next is 25; at 199 the next is 200 and the last is 100. The same holds for every
        // Position.
        foreach (var position in Enum.GetValues<Position>())
        {
            Assert.Equal(next, model.GetNextBoostAtLevel(level, position));
            Assert.Equal(last, model.GetLastBoostAtLevel(level, position));
        }
    }

    [Theory]
    [InlineData(200)]
    [InlineData(250)]
    public void PastTheLastBoostLevelThereIsNoNextAndTheLastIsTheHighest(int level)
    {
        // Past 200 there are no more boost levels, which shows as int.MaxValue for the next one.
        Assert.Equal(int.MaxValue, model.GetNextBoostAtLevel(level, Position.MineShaft));
        Assert.Equal(200, model.GetLastBoostAtLevel(level, Position.MineShaft));
    }

    [Theory]
    [InlineData(1, 9, 0)]
    [InlineData(1, 10, 5)]
    [InlineData(9, 30, 15)]
    [InlineData(10, 24, 0)]
    [InlineData(1, 300, 105)]
    [InlineData(200, 300, 0)]
    public void SuperCashBonusSumsTheBoostLevelsReached(int current, int next, int bonus)
    {
        // Counts the boosts above current, up to and including next. From 1 to 10 earns 5, and 9
        // to 30 earns 15 for the boosts at 10 and 25. From 10 to 24 earns nothing because 10 is
        // already reached.
        foreach (var position in Enum.GetValues<Position>())
            Assert.Equal(bonus, model.GetSuperCashBonus(next, current, position));
    }

    [Theory]
    [InlineData(Position.MineShaft)]
    [InlineData(Position.Elevator)]
    [InlineData(Position.Warehouse)]
    public void ManagerPriceDoublesWithEachHire(Position position)
    {
        Assert.Equal(new[] { 50.0, 100, 200, 400 }, Enumerable.Range(0, 4).Select(n => model.GetManagerPrice(n, position)));
    }

    [Theory]
    [InlineData(Position.MineShaft, new[] { Skill.UpgradeCost, Skill.MiningSpeed, Skill.WalkingSpeed })]
    [InlineData(Position.Elevator, new[] { Skill.UpgradeCost, Skill.LoadingSpeed, Skill.MovementSpeed, Skill.LoadExpansion })]
    [InlineData(Position.Warehouse, new[] { Skill.UpgradeCost, Skill.LoadingSpeed, Skill.WalkingSpeed, Skill.LoadExpansion })]
    public void HiredManagerHasASkillThatFitsThePositionWithItsExperiencesValues(Position position, Skill[] fits)
    {
        // Seeding Unity's random makes the 300 draws the same on every run. That many draws brings
        // out every fitting skill and all three experience values.
        UnityEngine.Random.InitState(7);
        var profiles = Enumerable.Range(0, 300).Select(_ => model.GetManagerProfile(position, 123)).ToList();
        Assert.Equal(fits.OrderBy(s => s), profiles.Select(p => p.skill).Distinct().OrderBy(s => s));
        Assert.Equal(3, profiles.Select(p => p.experience).Distinct().Count());
        foreach (var p in profiles)
        {
            var values = setting.recruiment.skillEffective.Single(e => e.skill == p.skill && e.experience == p.experience);
            // The price passed in, 123, is carried into every profile unchanged.
            Assert.Equal((position, 123.0, values.effective, values.maintain, values.cooldown), (p.position, p.price, p.effective, p.maintain, p.cooldown));
        }
    }

    [Theory]
    [InlineData(5, 120, 10, 30)]
    [InlineData(10, 180, 20, 60)]
    public void FenceCostsHalfItsFloorsShaftPriceAndTakesThatFloorsTime(int floor, int duration, int superCash, int reduced)
    {
        var fence = model.GetFenceProperty(floor);
        // At floor 5, duration and remaining both start at 120, with super cash 10 and reduced 30.
        // The fence starts locked, not in process and not unlocked.
        Assert.Equal(model.GetMineShaftPriceWithCash(floor) / 2, fence.cashPrice);
        Assert.Equal((duration, duration, superCash, reduced), (fence.duration, fence.remaining, fence.superCashPrice, fence.reduced));
        Assert.True(fence.locked && !fence.process && !fence.unlock);
    }
}
