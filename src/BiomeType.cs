/// <summary>
/// The hub's biomes, in the order of LevelManager.Biomes.
/// </summary>
public enum BiomeType
{
    Temple,
    Neon_Silent
}
