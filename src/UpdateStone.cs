using UnityEngine;
using UnityEngine.UI;

public class UpdateStone : MonoBehaviour
{
    [SerializeField] private Image image;
    [SerializeField] private StoneAssets stoneAssets;
    public int stoneID = 0;
    public void UpdateStoneSprite(int logIndex)
    {
        //we want to swap it based on how many text logs we have at the moment
        stoneID = logIndex % stoneAssets.stonesArray.Length; //how many stones do we have
        image.sprite = stoneAssets.stonesArray[stoneID];
    }
}
