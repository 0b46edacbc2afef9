/// <summary>
/// Item kinds; using InstantCash adds cash, any other kind starts a boost.
/// </summary>
public enum ItemTYPE
{
    SuperCash,
    InstantCash,
    BoostIncome
}
