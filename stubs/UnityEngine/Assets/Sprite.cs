// Stand-in for UnityEngine.Sprite: a placeholder image asset (its texture and rectangle); nothing is
// drawn. The public constructor lets the stand-in make blank placeholders for missing art.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite() { }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect };
    }
}
