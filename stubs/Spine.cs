// Stand-in for the Spine runtime (Spine, Spine.Unity): a SkeletonAnimator's skeleton and its skin.
namespace Spine
{
    public class Skin
    {
        public string Name { get; }
        public Skin(string name) { Name = name; }
    }

    public class Skeleton
    {
        public Skin Skin { get; private set; }
        /// <summary>Any name is taken (there is no skeleton data here).</summary>
        public void SetSkin(string skinName) { Skin = new Skin(skinName); }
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
