/// <summary>
/// A plane's saved map data, kept on its GridData; nothing reads or writes it yet.
/// </summary>
[System.Serializable]
public class MapData
{
}
