// Stand-in for UnityEngine.Material: a placeholder render material holding its colour (white by
// default), main texture and shader; the copy constructor copies those and the name.
namespace UnityEngine
{
    public class Material : Object
    {
        public Material() { }

        public Material(Material source)
        {
            if ((object)source == null) return;
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            shader = source.shader;
        }

        public Color color { get; set; } = Color.white;

        public Texture mainTexture { get; set; }

        public Shader shader { get; set; }
    }
}
