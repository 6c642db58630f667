// Stand-in for the Unity engine (UnityEngine.U2D): SpriteAtlas, an asset holding sprites by name.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public Sprite GetSprite(string name) { return null; }
    }
}
