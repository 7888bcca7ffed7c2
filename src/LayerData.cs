/// <summary>
/// A plane's saved layer data, kept on its GridData; nothing reads or writes it yet.
/// </summary>
[System.Serializable]
public class LayerData
{
}
