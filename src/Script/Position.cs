/// <summary>
/// Workplace handed to the manager when a profile is assigned or unassigned.
/// </summary>
public enum Position
{
    MineShaft,
    Elevator,
    Warehouse
}
