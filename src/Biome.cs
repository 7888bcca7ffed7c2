/*
 * Serializable data for one biome: its type, skybox and music clip indices, and the names of its
 * ordinary and completion planes.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;


[System.Serializable]
public class Biome
{


    public BiomeType biomeType;
    public int skyboxID;
    public int BG_MusicClipID;
    public List<string> biomePlaneNames = new List<string>();

    public List<string> biomeCompletionPlaneNames = new List<string>();
    
    /// <summary>
    /// Returns the stored list itself, so changes made by a caller alter this biome.
    /// </summary>
    public List<string> GetPlaneNames()
    {
        return biomePlaneNames;
    }

    
    public List<string> GetCompletionPlaneNames()
    {
        return biomeCompletionPlaneNames;
    }
}
