// Stand-in for Unity's Tilemap package (UnityEngine.Tilemaps: Tilemap, TileBase, Tile, TileFlags,
// TilemapRenderer) and the Grid it lays out on (UnityEngine: GridLayout, Grid): cells are real. A tilemap
// keeps its tiles and their colours and flags; cellBounds is the tight box around the set tiles;
// cells and world points convert by the parent Grid's cell size and the tilemap's transform. Nothing is drawn.
using System.Collections.Immutable;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public class GridLayout : Behaviour
    {
        internal virtual Vector3 LayoutCellSize => Vector3.one;

        public Vector3 CellToLocal(Vector3Int cellPosition)
        {
            var s = LayoutCellSize;
            return new Vector3(cellPosition.x * s.x, cellPosition.y * s.y, cellPosition.z * s.z);
        }
        public Vector3Int LocalToCell(Vector3 localPosition)
        {
            var s = LayoutCellSize;
            int Axis(float v, float size) => size == 0f ? 0 : Mathf.FloorToInt(v / size + 1e-5f);
            return new Vector3Int(Axis(localPosition.x, s.x), Axis(localPosition.y, s.y), Axis(localPosition.z, s.z));
        }
        public Vector3Int WorldToCell(Vector3 worldPosition) => LocalToCell(transform.InverseTransformPoint(worldPosition));
        /// <summary>The middle of a cell (the tile anchor, half a cell in x and y), in world space.</summary>
        public Vector3 GetCellCenterWorld(Vector3Int position) => transform.TransformPoint(GetCellCenterLocal(position));
        internal Vector3 GetCellCenterLocal(Vector3Int position)
        {
            var s = LayoutCellSize;
            return CellToLocal(position) + new Vector3(s.x * 0.5f, s.y * 0.5f, 0f);
        }
    }

    public sealed class Grid : GridLayout
    {
        Vector3 size = new Vector3(1f, 1f, 0f);
        internal override Vector3 LayoutCellSize => size;
        public Vector3 cellSize { get => size; set => size = value; }
    }
}

namespace UnityEngine.Tilemaps
{
    [System.Flags]
    public enum TileFlags { None = 0, LockColor = 1 }

    public abstract class TileBase : ScriptableObject { }

    public class Tile : TileBase
    {
        public Color color { get; set; } = Color.white;
        public TileFlags flags { get; set; } = TileFlags.LockColor;
    }

    public sealed class TilemapRenderer : Renderer { }

    public sealed class Tilemap : GridLayout
    {
        struct Cell { public TileBase tile; public Color color; public TileFlags flags; }

        // Kept in a struct so that Instantiate copies it (Unity serializes the cells); the table is
        // immutable, so copies may share it.
        struct Table { public ImmutableDictionary<Vector3Int, Cell> map; }
        Table table = new Table { map = ImmutableDictionary<Vector3Int, Cell>.Empty };
        ImmutableDictionary<Vector3Int, Cell> cells { get => table.map; set => table.map = value; }
        BoundsInt? bounds;

        public Color color { get; set; } = Color.white;
        public Grid layoutGrid
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var g = t.gameObject.GetComponent<Grid>();
                    if (g != null) return g;
                }
                return null;
            }
        }
        internal override Vector3 LayoutCellSize => layoutGrid != null ? layoutGrid.cellSize : Vector3.one;

        public TileBase GetTile(Vector3Int position) => cells.TryGetValue(position, out var c) ? c.tile : null;
        public void SetTile(Vector3Int position, TileBase tile)
        {
            bounds = null;
            if (tile == null) { cells = cells.Remove(position); return; }
            var t = tile as Tile;
            cells = cells.SetItem(position, new Cell { tile = tile, color = t != null ? t.color : Color.white, flags = t != null ? t.flags : TileFlags.None });
        }
        public void ClearAllTiles() { cells = cells.Clear(); bounds = null; }

        /// <summary>The tight box around the set tiles (as after CompressBounds).</summary>
        public BoundsInt cellBounds
        {
            get
            {
                if (bounds.HasValue) return bounds.Value;
                if (cells.Count == 0) return (bounds = new BoundsInt()).Value;
                Vector3Int mn = new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue), mx = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);
                foreach (var p in cells.Keys)
                {
                    mn = new Vector3Int(Mathf.Min(mn.x, p.x), Mathf.Min(mn.y, p.y), Mathf.Min(mn.z, p.z));
                    mx = new Vector3Int(Mathf.Max(mx.x, p.x), Mathf.Max(mx.y, p.y), Mathf.Max(mx.z, p.z));
                }
                return (bounds = new BoundsInt(mn, mx - mn + Vector3Int.one)).Value;
            }
        }

        public Color GetColor(Vector3Int position) => cells.TryGetValue(position, out var c) ? c.color : Color.white;
        /// <summary>Changes the cell's colour unless its flags lock it.</summary>
        public void SetColor(Vector3Int position, Color color)
        {
            if (cells.TryGetValue(position, out var c) && (c.flags & TileFlags.LockColor) == 0) { c.color = color; cells = cells.SetItem(position, c); }
        }
        public void SetTileFlags(Vector3Int position, TileFlags flags)
        {
            if (cells.TryGetValue(position, out var c)) { c.flags = flags; cells = cells.SetItem(position, c); }
        }
    }
}
