using System.Collections.Generic;

/// <summary>
/// One face of a hub: its levels in order, and the levels each of its barriers needs completed.
/// </summary>
[System.Serializable]
public class Plane
{
    public List<LevelSO> levels = new List<LevelSO>();
    public List<int> boundaryMinCriteriaList = new List<int>();

    public List<LevelSO> GetLevels()
    {
        return levels;
    }
}
