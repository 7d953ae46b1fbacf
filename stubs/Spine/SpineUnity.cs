// Stand-in for spine-unity (namespaces Spine.Unity and Spine.Unity.Modules): the skeleton data
// asset (holding SkeletonData built in memory; no JSON or atlas files are read), the world
// (SkeletonAnimation) and UI (SkeletonGraphic) components that advance their AnimationState on
// the frame loop, bone objects (SkeletonUtility), skeleton colour and sprite attachment.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : UnityEngine.Object
    {
        public float defaultMix;
        readonly SkeletonData m_SkeletonData;

        public SkeletonDataAsset(SkeletonData skeletonData) { m_SkeletonData = skeletonData; }

        public SkeletonData GetSkeletonData(bool quiet) { return m_SkeletonData; }

        public AnimationStateData GetAnimationStateData()
        {
            return new AnimationStateData(m_SkeletonData);
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public Skeleton skeleton;
        public bool valid;

        public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }

        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }

        public Dictionary<Material, Material> CustomMaterialOverride { get; } = new Dictionary<Material, Material>();

        /// <summary>Builds the skeleton anew: a copied component must not share its original's.</summary>
        public virtual void Awake() { Initialize(true); }

        /// <summary>Makes the skeleton from the data asset, unless one is made and overwrite is false.</summary>
        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            valid = false;
            skeleton = null;
            SkeletonData data = skeletonDataAsset == null ? null : skeletonDataAsset.GetSkeletonData(false);
            if (data == null) return;
            skeleton = new Skeleton(data);
            valid = true;
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public AnimationState state;

        public AnimationState AnimationState { get { return state; } }

        /// <summary>The animation on track 0.</summary>
        public string AnimationName
        {
            get
            {
                TrackEntry entry = valid ? state.GetCurrent(0) : null;
                return entry == null ? null : entry.Animation.Name;
            }
        }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            base.Initialize(overwrite);
            state = valid ? new AnimationState(skeletonDataAsset.GetAnimationStateData()) : null;
        }

        void Update()
        {
            if (valid) state.Update(Time.deltaTime);
        }
    }

    public class SkeletonGraphic : UnityEngine.UI.Graphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        Skeleton skeleton;
        AnimationState state;

        public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }
        public Skeleton Skeleton { get { return skeleton; } }
        public AnimationState AnimationState { get { return state; } }

        void Awake() { Initialize(true); }

        public void Initialize(bool overwrite)
        {
            if (skeleton != null && !overwrite) return;
            skeleton = null;
            state = null;
            SkeletonData data = skeletonDataAsset == null ? null : skeletonDataAsset.GetSkeletonData(false);
            if (data == null) return;
            skeleton = new Skeleton(data);
            state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
        }

        void Update()
        {
            if (skeleton != null) state.Update(Time.deltaTime);
        }
    }

    public class SkeletonUtilityBone : MonoBehaviour
    {
    }

    /// <summary>
    /// Bone objects: on Awake, one child object per bone of the skeleton on this object, named after
    /// the bone and nested as the bones are (the editor would have spawned them).
    /// </summary>
    public class SkeletonUtility : MonoBehaviour
    {
        public List<SkeletonUtilityBone> boneComponents = new List<SkeletonUtilityBone>();

        void Awake()
        {
            SkeletonRenderer skeletonRenderer = GetComponent<SkeletonRenderer>();
            Skeleton skeleton = skeletonRenderer == null ? null : skeletonRenderer.Skeleton;
            if (skeleton == null || boneComponents.Count > 0) return;
            foreach (Bone bone in skeleton.Bones)
            {
                var go = new GameObject(bone.Data.Name);
                go.transform.SetParent(bone.Parent == null ? transform : boneComponents[bone.Parent.Data.Index].transform, false);
                boneComponents.Add(go.AddComponent<SkeletonUtilityBone>());
            }
        }
    }

    public static class SkeletonExtensions
    {
        public static Color GetColor(this Skeleton skeleton) { return new Color(skeleton.R, skeleton.G, skeleton.B, skeleton.A); }

        public static void SetColor(this Skeleton skeleton, Color color)
        {
            skeleton.R = color.r;
            skeleton.G = color.g;
            skeleton.B = color.b;
            skeleton.A = color.a;
        }
    }
}

namespace Spine.Unity.Modules
{
    public static class SpriteAttacherExtensions
    {
        /// <summary>
        /// Shows the sprite in the named slot: a region attachment of the sprite's size (100 pixels
        /// a unit) with a material of the named shader on the sprite's texture.
        /// </summary>
        public static RegionAttachment AttachUnitySprite(this Skeleton skeleton, string slotName, Sprite sprite, string shaderName, bool applyPMA, float rotation)
        {
            Slot slot = skeleton.FindSlot(slotName);
            if (slot == null || sprite == null) return null;
            Texture2D texture = sprite.texture;
            Rect rect = sprite.rect;
            var material = new Material(Shader.Find(shaderName)) { mainTexture = texture };
            var page = new AtlasPage { name = texture.name, width = texture.width, height = texture.height, rendererObject = material };
            var region = new AtlasRegion { page = page, width = (int)rect.width, height = (int)rect.height, originalWidth = (int)rect.width, originalHeight = (int)rect.height };
            var attachment = new RegionAttachment(sprite.name)
            {
                RendererObject = region,
                Width = rect.width / 100,
                Height = rect.height / 100,
                Rotation = rotation,
                RegionWidth = rect.width,
                RegionHeight = rect.height,
                RegionOriginalWidth = rect.width,
                RegionOriginalHeight = rect.height,
            };
            attachment.UpdateOffset();
            attachment.SetUVs(rect.x / texture.width, (rect.y + rect.height) / texture.height, (rect.x + rect.width) / texture.width, rect.y / texture.height, false);
            slot.Attachment = attachment;
            return attachment;
        }
    }
}
