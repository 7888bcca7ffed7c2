/*
 * Tags a tilemap object with the names of its plane and layer type.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class TilemapMetaData : MonoBehaviour
{
    public string plane;
    public string layerType;
}
