// Stand-in for the Spine runtime's SkeletonDataAsset (Spine.Unity): a skeleton asset by name;
// nothing is loaded.
namespace Spine.Unity
{
    public class SkeletonDataAsset : UnityEngine.Object { }
}
