// Stand-in for UnityEngine.Sprite: a placeholder image asset; nothing is drawn. The public
// constructor lets the stand-in make blank placeholders for missing art.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite() { }
    }
}
