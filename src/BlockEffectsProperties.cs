using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;
/// <summary>
/// Unlocks the colour of every occupied tile of this tilemap, then either holds it orange or shifts
/// its hue each frame.
/// </summary>
public class BlockEffectsProperties : MonoBehaviour
{
    public float hueShiftSpeed = 10f;
    List<Vector3Int> ExistingTilesPos = new List<Vector3Int>();
    public bool orange;
    public bool limitToGreenPurple;
    public float hueMin = 150f;
    public float hueMax = 280f;
    public Tilemap tilemap;
    private float hue = 0f;

    private void Start()
    {
        tilemap = GetComponent<Tilemap>();
        
        for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++)
        {
            for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++)
            {
                Vector3Int tilePosition = new Vector3Int(x, y, 0);
                
                if (tilemap.GetTile(tilePosition) != null)
                {
                    ExistingTilesPos.Add(tilePosition);
                }
            }
        }

        foreach(var tilePosition in ExistingTilesPos)
        {
            // The flags are cleared before any SetColor: a tile asset locks its cell's colour by
            // default, and a locked colour ignores the per-cell colours set below and in Update.
            tilemap.SetTileFlags(tilePosition, TileFlags.None);
        }

        tilemap = GetComponent<Tilemap>();
        
        if(orange)
        {
            foreach(var tilePosition in ExistingTilesPos)
            {
                tilemap.SetColor(tilePosition, new Color(1f,0.7f,0f));
            }
        }
    }

    void Update()
    {
        if(!orange)
        {
            if(!limitToGreenPurple)
            {
                // Hue stays in [0, 360); each tile is offset by 5 degrees per step of x+y, so
                // tiles along a diagonal share a colour and neighbours form a moving rainbow.
                hue = (hue + hueShiftSpeed * Time.deltaTime) % 360f;
                foreach(var pos in ExistingTilesPos)
                {
                    // Adding 360 after the first modulo keeps the argument positive for negative
                    // x+y, since C# % keeps the sign of the left operand.
                    tilemap.SetColor(pos, Color.HSVToRGB(((hue + (pos.x+pos.y)*5f) % 360 + 360) % 360 / 360, 1f, 1f));
                }
                return;
            }

            // Half the hue range; with the defaults 150 and 280 this is 65, so the sine swings 65
            // degrees either side of 215.
            float amplitude = (hueMax - hueMin) / 2f;
            // Dividing by the amplitude gives a comparable speed in degrees per second whatever
            // the range; a zero-width range divides by zero.
            float newSpeed = hueShiftSpeed / amplitude;

            foreach(var pos in ExistingTilesPos)
            {
                // Sine mapped from [-1, 1] to [0, 1], phase-shifted by 0.1 radians per step of
                // x+y.
                float sineValue = (Mathf.Sin(Time.time * newSpeed + (pos.x + pos.y) * 0.1f) + 1) / 2f;
                float h = Mathf.Lerp(hueMin, hueMax, sineValue);
                tilemap.SetColor(pos, Color.HSVToRGB((h % 360) / 360, 1f, 1f));
            }
        }
    }
}
