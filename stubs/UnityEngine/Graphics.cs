// Stand-in for Unity's rendering types (textures, sprites, materials, meshes, renderers, cameras, lights):
// plain, they keep the values they are given and draw nothing.
namespace UnityEngine
{
    public class Texture : Object { public int width { get; set; } public int height { get; set; } }
    public class Texture2D : Texture { public Texture2D(int width, int height) { this.width = width; this.height = height; } }
}
