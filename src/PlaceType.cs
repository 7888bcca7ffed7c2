/// <summary>
/// How a buildable is placed; the editor places one cell at a time.
/// </summary>
public enum PlaceType
{
    Single
}
