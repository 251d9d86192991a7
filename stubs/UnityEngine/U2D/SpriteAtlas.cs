// Stand-in for Unity's UnityEngine.U2D (sprite atlas): plain behaviour.
namespace UnityEngine.U2D
{
    /// <summary>An atlas of sprites found by name. No atlas ships with the project, so a loaded one is blank
    /// and hands out a blank placeholder sprite of the name asked for, as for any asset not shipped.</summary>
    public class SpriteAtlas : Object
    {
        public Sprite GetSprite(string name)
        {
            return Sprite.Placeholder(name);
        }

        /// <summary>A blank atlas lists no sprites of its own.</summary>
        public int spriteCount
        {
            get { return 0; }
        }

        public int GetSprites(Sprite[] sprites)
        {
            return 0;
        }
    }
}
