/// <summary>
/// Manager ranks; each picks its own border sprite, text colour and avatar.
/// </summary>
public enum Experience
{
    Junior,
    Senior,
    Executive
}
