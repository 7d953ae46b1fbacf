// Stand-in for the Spine runtime's skeleton model (namespace Spine): skeleton data built in memory
// (bones, slots, skins with attachments, animations with a duration and timed events) and the
// skeleton made from it. No pose is computed; nothing is drawn.
using System;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>
    /// SkeletonData is filled by hand, and its Bones and Slots must be listed so that each Index
    /// equals its position and every parent comes before its children, because the Skeleton
    /// constructor looks up parents and slot bones by index. Each new Slot resolves its setup
    /// attachment by name through Skeleton.GetAttachment, which checks the current skin and then
    /// DefaultSkin; no skin is set during construction, so only DefaultSkin counts then. SetSkin
    /// changes only the attachments the new skin has for a slot's setup name, and a null skin
    /// changes none. FlipX is kept as the sign of ScaleX.
    /// </summary>
    public class BoneData
    {
        public BoneData(int index, string name, BoneData parent)
        {
            Index = index;
            Name = name;
            Parent = parent;
        }

        public int Index { get; private set; }
        public string Name { get; private set; }
        public BoneData Parent { get; private set; }
    }

    public class Bone
    {
        public Bone(BoneData data, Skeleton skeleton, Bone parent)
        {
            Data = data;
            Skeleton = skeleton;
            Parent = parent;
        }

        public BoneData Data { get; private set; }
        public Skeleton Skeleton { get; private set; }
        public Bone Parent { get; private set; }
    }

    public class SlotData
    {
        public SlotData(int index, string name, BoneData boneData)
        {
            Index = index;
            Name = name;
            BoneData = boneData;
        }

        public int Index { get; private set; }
        public string Name { get; private set; }
        public BoneData BoneData { get; private set; }
        /// <summary>The attachment shown in the setup pose, or null.</summary>
        public string AttachmentName { get; set; }
    }

    public class Slot
    {
        public Slot(SlotData data, Bone bone)
        {
            Data = data;
            Bone = bone;
            SetToSetupPose();
        }

        public SlotData Data { get; private set; }
        public Bone Bone { get; private set; }
        public Attachment Attachment { get; set; }

        public void SetToSetupPose()
        {
            Attachment = Data.AttachmentName == null ? null : Bone.Skeleton.GetAttachment(Data.Index, Data.AttachmentName);
        }
    }

    public class Skin
    {
        readonly Dictionary<KeyValuePair<int, string>, Attachment> m_Attachments = new Dictionary<KeyValuePair<int, string>, Attachment>();

        public Skin(string name) { Name = name; }

        public string Name { get; private set; }

        public void AddAttachment(int slotIndex, string name, Attachment attachment)
        {
            m_Attachments[new KeyValuePair<int, string>(slotIndex, name)] = attachment;
        }

        public Attachment GetAttachment(int slotIndex, string name)
        {
            Attachment attachment;
            m_Attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name), out attachment);
            return attachment;
        }
    }

    public class EventData
    {
        public EventData(string name) { Name = name; }

        public string Name { get; private set; }
    }

    public class Event
    {
        public Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }

        public float Time { get; private set; }
        public EventData Data { get; private set; }
    }

    public class Animation
    {
        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        public float Duration { get; private set; }
        /// <summary>The keyed events, by time.</summary>
        public List<Event> Events { get; } = new List<Event>();
    }

    public class SkeletonData
    {
        public List<BoneData> Bones { get; } = new List<BoneData>();
        public List<SlotData> Slots { get; } = new List<SlotData>();
        public List<Skin> Skins { get; } = new List<Skin>();
        public Skin DefaultSkin { get; set; }
        public List<Animation> Animations { get; } = new List<Animation>();

        public Animation FindAnimation(string animationName) { return Animations.Find(a => a.Name == animationName); }

        public Skin FindSkin(string skinName) { return Skins.Find(s => s.Name == skinName); }
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data;
            foreach (BoneData boneData in data.Bones)
                Bones.Add(new Bone(boneData, this, boneData.Parent == null ? null : Bones[boneData.Parent.Index]));
            foreach (SlotData slotData in data.Slots)
                Slots.Add(new Slot(slotData, Bones[slotData.BoneData.Index]));
        }

        public SkeletonData Data { get; private set; }
        public List<Bone> Bones { get; } = new List<Bone>();
        public List<Slot> Slots { get; } = new List<Slot>();
        public Skin Skin { get; private set; }
        public float R = 1, G = 1, B = 1, A = 1;
        public float ScaleX = 1;

        /// <summary>Mirrored horizontally: a negative ScaleX.</summary>
        public bool FlipX
        {
            get { return ScaleX < 0; }
            set { if (value != FlipX) ScaleX = -ScaleX; }
        }

        public Bone FindBone(string boneName) { return Bones.Find(b => b.Data.Name == boneName); }

        public Slot FindSlot(string slotName) { return Slots.Find(s => s.Data.Name == slotName); }

        public void SetSkin(string skinName)
        {
            Skin skin = Data.FindSkin(skinName);
            if (skin == null) throw new ArgumentException("Skin not found: " + skinName, "skinName");
            SetSkin(skin);
        }

        /// <summary>Each slot with a setup attachment shows the new skin's attachment of that name, if it has one.</summary>
        public void SetSkin(Skin newSkin)
        {
            if (newSkin != null)
            {
                foreach (Slot slot in Slots)
                {
                    string name = slot.Data.AttachmentName;
                    Attachment attachment = name == null ? null : newSkin.GetAttachment(slot.Data.Index, name);
                    if (attachment != null) slot.Attachment = attachment;
                }
            }
            Skin = newSkin;
        }

        /// <summary>From the skin, else from the data's default skin.</summary>
        public Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            Attachment attachment = Skin == null ? null : Skin.GetAttachment(slotIndex, attachmentName);
            if (attachment == null && Data.DefaultSkin != null) attachment = Data.DefaultSkin.GetAttachment(slotIndex, attachmentName);
            return attachment;
        }
    }
}
