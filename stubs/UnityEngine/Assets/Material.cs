// Stand-in for UnityEngine.Material: a placeholder render material; nothing is drawn.
namespace UnityEngine
{
    public class Material : Object
    {
        public Material() { }
    }
}
