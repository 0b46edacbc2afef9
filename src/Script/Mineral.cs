// One value per mine of the world map, in its order; the first is the starting mine.
public enum Mineral
{
    Coal,
    Gold,
    Diamond
}
