/// <summary>
/// Manager skills; UpgradeCost shows as a percent cut, the rest as multipliers.
/// </summary>
public enum Skill
{
    UpgradeCost,
    MiningSpeed,
    LoadingSpeed,
    WalkingSpeed,
    MovementSpeed,
    LoadExpansion
}
