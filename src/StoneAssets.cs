using UnityEngine;

/// <summary>
/// this class is a dumping ground for UpdateDoodle and UpdateStone to access without keeping a reference to TextLogPickup. 
/// </summary>
public class StoneAssets : MonoBehaviour
{
    public string[] ancientTextArray;
    //we only need one doodle per text log so will use same size arrays
     public Sprite[] doodlesArray;
     public Sprite[] stonesArray;
}
