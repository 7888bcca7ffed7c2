/*
 * Serializable hub with a name and a list of planes; GetPlanes returns that live list.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;


[System.Serializable]
public class Hub
{
  
    public string hubName;
  
    public List<Plane> planes = new List<Plane>();

    
    public List<Plane> GetPlanes()
    {
        return planes;
    }

    
}
