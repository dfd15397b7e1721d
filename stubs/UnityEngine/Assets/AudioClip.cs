// Stand-in for UnityEngine.AudioClip: a blank placeholder clip; no sound exists here. The public
// constructor lets the stand-in make placeholders for missing sounds.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip() { }
    }
}
