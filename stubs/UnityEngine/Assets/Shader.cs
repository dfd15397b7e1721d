// Stand-in for UnityEngine.Shader: a named placeholder; Find always gives a new shader of that name.
namespace UnityEngine
{
    public class Shader : Object
    {
        public Shader() { }

        public static Shader Find(string name) => new Shader { name = name };
    }
}
