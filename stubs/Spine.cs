// Stand-in for the Spine runtime (Spine, Spine.Unity): a SkeletonAnimator's skeleton.
namespace Spine
{
    public class Skeleton
    {
        /// <summary>Any name is taken (there is no skeleton data or drawing here).</summary>
        public void SetSkin(string skinName) { }
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimator : UnityEngine.MonoBehaviour
    {
        Skeleton skel;
        public Skeleton skeleton => skel ??= new Skeleton();
    }
}
