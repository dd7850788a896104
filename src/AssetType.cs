/*
 * Enumerates asset kinds, with Unknown as the zero default value.
 */
namespace OpenWorldExplorer
{
    public enum AssetType
    {
        Unknown,
        Texture,
        Material,
        Shader,
        Mesh
    }
}
