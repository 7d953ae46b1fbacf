// Stand-in for the Unity engine's AnimationCurve and Keyframe: the keys of a curve; nothing is
// evaluated.
namespace UnityEngine
{
    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; set; }
        public float value { get; set; }
    }

    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys { get; set; }

        public int length { get { return keys.Length; } }
    }
}
