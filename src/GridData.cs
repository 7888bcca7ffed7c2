/*
 * Component grouping a grid's gameplay tilemaps and editor tilemaps, along with its map and layer
 * data and a flag marking the start plane.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;


public class GridData : MonoBehaviour
{
    public Tilemap previewMap, defaultMap,
    backgroundMap,
    decorMap, entranceIndicatorMap, gravityBlocksMagentaMap, gravityBlocksTurquoiseMap, gravityTilesMap,
    grillsMap, portalsMap, switchMap,
    switchBlocksGreenMap, switchBlocksRedMap;

    public Tilemap editorMap, editorBackgroundMap, editorDecorMap;
    public MapData data;
    public LayerData layerData;

    public bool isStartPlane;


    public List<Tilemap> nonEditorTilemaps, editorTilemaps;

}
