/*
 * Lets Lua scripts drive a Spine skeleton on the same GameObject, whether it is drawn as a world
 * SkeletonAnimation or a UI SkeletonGraphic. Many members first call SetReferences to cache both
 * components, then act on the SkeletonAnimation when present and otherwise on the SkeletonGraphic.
 * The UI_ members and several renderer helpers skip that cache and look up their component
 * directly. Lua callbacks are wrapped in Spine delegates and recorded in one of two lists so they
 * can later be unsubscribed and disposed, and OnDestroy runs both remove-all methods. The
 * attachment helpers replace a slot's region or mesh attachment with a copy that draws a given
 * Texture2D through a newly created material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Spine;
using Spine.Unity;
using Spine.Unity.Modules;
using LuaInterface;

public class SpineUtil : MonoBehaviour
{
    /// <summary>
    /// Kinds of Spine callback a Lua listener can ask for. Inside this class the name Event shadows
    /// Spine.Event, which is why the delegates below spell out Spine.Event.
    /// </summary>
    public enum Event
    {
        Complete,
        Event,
        StartEnd,
    }

    /// <summary>
    /// One registered Lua listener. The delegate instance is stored so that the very same object
    /// can later be passed to -= on the AnimationState; a new lambda would not unsubscribe
    /// anything. Only the delegate field matching e is set.
    /// </summary>
    private class ListenerItem
    {
        public LuaFunction luaFunc;
        public LuaTable luaTable;
        public Event e;
        public Spine.AnimationState.TrackEntryDelegate onComplete;
        public Spine.AnimationState.TrackEntryEventDelegate onEvent;
        public Spine.AnimationState.TrackEntryDelegate onStartEnd;
    }

    /// <summary>
    /// Cached by SetReferences; each stays null when its component is absent.
    /// </summary>
    private SkeletonAnimation m_SkeletonAnimation = null;
    private SkeletonGraphic m_SkeletonGraphic = null;

    /// <summary>
    /// listeners are attached through the AnimationState property, which prefers SkeletonAnimation.
    /// UI_listeners are always attached to the SkeletonGraphic's state by the UI_ methods.
    /// </summary>
    private List<ListenerItem> listeners = new List<ListenerItem>();
    private List<ListenerItem> UI_listeners = new List<ListenerItem>();

    /// <summary>
    /// Resolves the active animation state, preferring SkeletonAnimation, and returns null when
    /// neither component has been cached. It does not call SetReferences itself, so callers do that
    /// first.
    /// </summary>
    Spine.AnimationState AnimationState
    {
        get
        {
            Spine.AnimationState ret = null;
            if (m_SkeletonAnimation != null)
            {
                ret = m_SkeletonAnimation.AnimationState;
            }
            else if (m_SkeletonGraphic != null)
            {
                ret = m_SkeletonGraphic.AnimationState;
            }
            return ret;
        }
    }

    /// <summary>
    /// Same precedence as AnimationState, and it likewise relies on an earlier SetReferences call.
    /// </summary>
    Skeleton Skeleton
    {
        get
        {
            Skeleton ret = null;
            if (m_SkeletonAnimation != null)
            {
                ret = m_SkeletonAnimation.skeleton;
            }
            else if (m_SkeletonGraphic != null)
            {
                ret = m_SkeletonGraphic.Skeleton;
            }
            return ret;
        }
    }

    public SkeletonDataAsset SkeletonDataAsset
    {
        get
        {
            SetReferences();
            if (m_SkeletonAnimation != null)
            {
                return m_SkeletonAnimation.SkeletonDataAsset;
            }
            else if (m_SkeletonGraphic != null)
            {
                return m_SkeletonGraphic.SkeletonDataAsset;
            }
            return null;
        }
        // Initialize(true) is called right after the assignment so the renderer rebuilds from the
        // new data asset.
        set
        {
            SetReferences();
            if (m_SkeletonAnimation != null)
            {
                m_SkeletonAnimation.skeletonDataAsset = value;
                m_SkeletonAnimation.Initialize(true);
            }
            else if (m_SkeletonGraphic != null)
            {
                m_SkeletonGraphic.skeletonDataAsset = value;
                m_SkeletonGraphic.Initialize(true);
            }
        }
    }

    public bool AddListener(Event e, LuaFunction luaFunc)
    {
        return AddListener(e, luaFunc, null);
    }

    /// <summary>
    /// Wraps a Lua function, plus an optional table passed as its first argument, as a Spine
    /// callback. Returns false when no animation state exists.
    /// </summary>
    public bool AddListener(Event e, LuaFunction luaFunc, LuaTable luaTable)
    {
        SetReferences();

        Spine.AnimationState animationState = this.AnimationState;
        if (animationState == null) return false;

        // The duplicate check ignores the event kind: the same function and table pair is refused
        // even if it was first registered for a different Event.
        var item = listeners.Find(item_ => item_.luaFunc == luaFunc && item_.luaTable == luaTable);
        if (item != null) return false;

        item = new ListenerItem();
        item.e = e;
        item.luaFunc = luaFunc;
        item.luaTable = luaTable;

        switch (e)
        {
            case Event.Complete:
                // Lua receives (table?, animationName, trackIndex, 0), matching the argument count
                // of Event callbacks. Example: with table t, finishing "run" on track 1 calls f(t,
                // "run", 1, 0); without a table it calls f("run", 1, 0).
                item.onComplete = delegate (Spine.TrackEntry trackEntry) {
                    luaFunc.BeginPCall();
                    // item.luaTable is read each time the event fires, through the captured item.
                    if (item.luaTable != null)
                    {
                        luaFunc.Push(item.luaTable);
                    }
                    luaFunc.Push(trackEntry.Animation.Name);
                    luaFunc.Push(trackEntry.TrackIndex);
                    luaFunc.Push(0);
                    luaFunc.PCall();
                    luaFunc.EndPCall();
                };
                animationState.Complete += item.onComplete;
                break;
            case Event.Event:
                // Same layout as Complete, but the last argument is the Spine event's data name,
                // e.g. f(t, "attack", 0, "hit").
                item.onEvent += delegate (Spine.TrackEntry trackEntry, Spine.Event evt) {
                    luaFunc.BeginPCall();
                    if (item.luaTable != null)
                    {
                        luaFunc.Push(item.luaTable);
                    }
                    luaFunc.Push(trackEntry.Animation.Name);
                    luaFunc.Push(trackEntry.TrackIndex);
                    luaFunc.Push(evt.Data.Name);
                    luaFunc.PCall();
                    luaFunc.EndPCall();
                };
                animationState.Event += item.onEvent;
                break;
        }

        // Stored even for StartEnd, which has no case above and so gets no Spine delegate; true is
        // still returned.
        listeners.Add(item);
        return true;
    }

    public bool RemoveListener(Event e, LuaFunction luaFunc)
    {
        return RemoveListener(e, luaFunc, null);
    }

    /// <summary>
    /// Unlike the add path, the lookup here also matches the event kind. Once unhooked, the Lua
    /// function is disposed, so the caller must not use that LuaFunction again. The table is not
    /// disposed.
    /// </summary>
    public bool RemoveListener(Event e, LuaFunction luaFunc, LuaTable luaTable)
    {
        SetReferences();

        Spine.AnimationState animationState = this.AnimationState;
        if (animationState == null) return false;

        var item = listeners.Find(item_ => item_.e == e && item_.luaFunc == luaFunc && item_.luaTable == luaTable);
        if (item == null) return false;

        switch (e)
        {
            case Event.Complete:
                animationState.Complete -= item.onComplete;
                item.onComplete = null;
                break;
            case Event.Event:
                animationState.Event -= item.onEvent;
                item.onEvent = null;
                break;
        }

        SafeRelease(ref item.luaFunc);
        listeners.Remove(item);

        return true;
    }

    /// <summary>
    /// Unhooks and disposes every entry, then empties the list. If no animation state can be found,
    /// it returns before touching anything, leaving the entries and their Lua functions in place.
    /// </summary>
    public void RemoveAllListeners()
    {
        SetReferences();

        Spine.AnimationState animationState = this.AnimationState;
        if (animationState == null) return;

        // Each item's own e field tells which delegate was subscribed and so which event to detach
        // it from.
        listeners.ForEach(delegate (ListenerItem item) {
            switch (item.e)
            {
                case Event.Complete:
                    animationState.Complete -= item.onComplete;
                    item.onComplete = null;
                    break;
                case Event.Event:
                    animationState.Event -= item.onEvent;
                    item.onEvent = null;
                    break;
            }
            SafeRelease(ref item.luaFunc);
        });
        listeners.Clear();
    }

    /// <summary>
    /// True only when the skeleton data holds an animation with exactly that name. Also false when
    /// no skeleton is available.
    /// </summary>
    public bool HasAnimation(string animationName)
    {
        SetReferences();
        Spine.Skeleton skeleton = this.Skeleton;
        if (skeleton != null)
        {
            var anim = skeleton.Data.FindAnimation(animationName);
            return !(anim == null);
        }
        return false;
    }

    /// <summary>
    /// Does nothing when no animation state exists.
    /// </summary>
    public void SetAnimation(int trackIndex, string animationName, bool loop)
    {
        SetReferences();
        Spine.AnimationState animationState = this.AnimationState;
        if (animationState != null)
        {
            animationState.SetAnimation(trackIndex, animationName, loop);
        }
    }

    /// <summary>
    /// Shows one frame of an animation, frozen at a fraction of its length. Every track is cleared,
    /// not only trackIndex. The animation is then set non-looping, its track time moved to duration
    /// × ratio, and its time scale set to 0 so later updates do not advance it.
    /// </summary>
    public void PauseAnimation(int trackIndex, string animationName, float ratio)
    {
        SetReferences();

        Spine.AnimationState animationState = this.AnimationState;
        Spine.Skeleton skeleton = this.Skeleton;
        if (animationState == null || skeleton == null) return;

        // Example: a duration of 2 s with ratio 0.25 gives 0.5 s. A ratio of 1.5 is clamped to 1
        // and gives 2 s, and a negative ratio gives 0.
        ratio = Mathf.Clamp01(ratio);

        animationState.ClearTracks();
        var trackEntry = animationState.SetAnimation(trackIndex, animationName, false);

        // The track time is set only when the name resolves in the skeleton data.
        var anim = skeleton.Data.FindAnimation(animationName);
        if (anim != null)
        {
            trackEntry.TrackTime = anim.Duration * ratio;
            trackEntry.TimeScale = 0;
        }
    }

    /// <summary>
    /// Returns the animation's duration, or 0 when there is no skeleton or no such animation. A
    /// result of 0 therefore cannot be told apart from a zero-length animation.
    /// </summary>
    public float GetAnimationDuration(string animationName)
    {
        SetReferences();
        Spine.Skeleton skeleton = this.Skeleton;
        if (skeleton == null) return 0.0f;
        var animation = skeleton.Data.FindAnimation(animationName);
        if (animation != null) return animation.Duration;
        return 0;
    }

    /// <summary>
    /// Write-only. Changes the mix time stored on the data asset rather than on the live animation
    /// state, and does nothing when no asset is found.
    /// </summary>
    public float DefaultMix
    {
        set {
            SetReferences();
            var skeletonDataAsset = this.SkeletonDataAsset;
            if (skeletonDataAsset == null)
            {
                return;
            }
            skeletonDataAsset.defaultMix = value;
        }
    }

    /// <summary>
    /// For a SkeletonAnimation this returns that component's own AnimationName. For a
    /// SkeletonGraphic it reads whatever plays on track 0 only, and returns null when that track is
    /// empty. Also null when neither component exists.
    /// </summary>
    public string AnimationName
    {
        get
        {
            SetReferences();
            if (m_SkeletonAnimation != null)
            {
                return m_SkeletonAnimation.AnimationName;
            }
            else if (m_SkeletonGraphic != null)
            {
                var current = m_SkeletonGraphic.AnimationState.GetCurrent(0);
                if (current != null)
                {
                    return current.Animation.Name;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Speed multiplier of the animation state. The getter reports 0 when neither component is
    /// available, and the setter then does nothing.
    /// </summary>
    public float TimeScale
    {
        get
        {
            SetReferences();
            if (m_SkeletonAnimation != null && m_SkeletonAnimation.AnimationState != null)
            {
                return m_SkeletonAnimation.AnimationState.TimeScale;
            }
            else if (m_SkeletonGraphic != null)
            {
                return m_SkeletonGraphic.AnimationState.TimeScale;
            }
            return 0;
        }
        set
        {
            SetReferences();
            if (m_SkeletonAnimation != null && m_SkeletonAnimation.AnimationState != null)
            {
                m_SkeletonAnimation.AnimationState.TimeScale = value;
            }
            else if (m_SkeletonGraphic != null)
            {
                m_SkeletonGraphic.AnimationState.TimeScale = value;
            }
        }
    }

    /// <summary>
    /// 排序
    /// </summary>
    public int SortingOrder
    {
        // Only a SkeletonAnimation on this object is considered, and the sorting order of the
        // MeshRenderer on its GameObject is used. Reads 0 and ignores writes when there is no
        // SkeletonAnimation.
        get
        {
            var SkeletonAnimation = GetComponent<SkeletonAnimation>();
            if (SkeletonAnimation == null) return 0;
            return SkeletonAnimation.gameObject.GetComponent<MeshRenderer>().sortingOrder;
        }
        set
        {
            var SkeletonAnimation = GetComponent<SkeletonAnimation>();
            if (SkeletonAnimation == null) return;
            SkeletonAnimation.gameObject.GetComponent<MeshRenderer>().sortingOrder = value;
        }
    }

    /// <summary>
    /// 排序层
    /// </summary>
    public string SortingLayerName
    {
        // Same lookup as SortingOrder, applied to the MeshRenderer's sorting layer. An empty
        // string means no SkeletonAnimation was found.
        get
        {
            var SkeletonAnimation = GetComponent<SkeletonAnimation>();
            if (SkeletonAnimation == null) return string.Empty;
            return SkeletonAnimation.gameObject.GetComponent<MeshRenderer>().sortingLayerName;
        }
        set
        {
            var SkeletonAnimation = GetComponent<SkeletonAnimation>();
            if (SkeletonAnimation == null) return;
            SkeletonAnimation.gameObject.GetComponent<MeshRenderer>().sortingLayerName = value;
        }
    }

    /// <summary>
    /// Opacity of the whole skeleton. For a SkeletonAnimation it is stored in the skeleton's color,
    /// for a SkeletonGraphic in the Graphic color. Returns 0 when neither is available.
    /// </summary>
    public float Alpha
    {
        get
        {
            SetReferences();
            if (m_SkeletonAnimation != null && m_SkeletonAnimation.skeleton != null)
            {
                var skeleton = m_SkeletonAnimation.skeleton;
                var skeletonColor = skeleton.GetColor();
                return skeletonColor.a;
            }
            else if (m_SkeletonGraphic != null)
            {
                return m_SkeletonGraphic.color.a;
            }
            return 0;
        }
        set
        {
            SetReferences();
            if (m_SkeletonAnimation != null && m_SkeletonAnimation.skeleton != null)
            {
                var skeleton = m_SkeletonAnimation.skeleton;
                // Color is a struct, so it is copied out, changed and written back; changing only
                // the copy's alpha would have no effect.
                var skeletonColor = skeleton.GetColor();
                skeletonColor.a = value;
                skeleton.SetColor(skeletonColor);
            }
            else if (m_SkeletonGraphic != null)
            {
                var color = m_SkeletonGraphic.color;
                color.a = value;
                m_SkeletonGraphic.color = color;
            }
        }
    }

    /// <summary>
    /// Works only with a SkeletonAnimation. Any exception from Spine's SetSkin is logged instead of
    /// being passed back to the Lua caller.
    /// </summary>
    public void SetSkin(string skinName)
    {
        var SkeletonAnimation = GetComponent<SkeletonAnimation>();
        if (SkeletonAnimation == null) return;
        if (SkeletonAnimation.skeleton == null) return;
        try
        {
            SkeletonAnimation.skeleton.SetSkin(skinName);
        }
        catch (Exception ex)
        {
            Debug.Log("[SpineUtil] SetSkin: " + skinName + ", exception - " + ex.Message);
        }
    }

    /// <summary>
    /// Uses the base SkeletonRenderer type, so a SkeletonAnimation also qualifies. The sprite,
    /// shader name and rotation are passed on to the spine-unity helper for the named slot.
    /// </summary>
    public void AttachSprite(string slot, Sprite sprite, string shaderName = "Spine/Skeleton", float rotation = 0)
    {
        var SkeletonRenderer = GetComponent<SkeletonRenderer>();
        if (SkeletonRenderer == null || SkeletonRenderer.skeleton == null) return;
        SkeletonRenderer.skeleton.AttachUnitySprite(slot, sprite, shaderName, true, rotation);
    }

    /// <summary>
    /// Resets only the first slot whose data name matches and leaves the skeleton's draw order as
    /// it is. An unknown name does nothing.
    /// </summary>
    public void SetSlotsToSetupPoseButNotDrawOrder(string slotName)
    {
        var SkeletonRenderer = GetComponent<SkeletonRenderer>();
        if (SkeletonRenderer == null || SkeletonRenderer.skeleton == null) return;
        var slot = SkeletonRenderer.skeleton.Slots.Find((v) => v.Data.Name == slotName);
        if (slot != null)
        {
            slot.SetToSetupPose();
        }
    }

    /// <summary>
    /// Adds or replaces an entry in the renderer's material override map, so later draws use
    /// replacementMaterial wherever originalMaterial would have been used.
    /// </summary>
    public void OverrideMaterial(Material originalMaterial, Material replacementMaterial)
    {
        var SkeletonRenderer = GetComponent<SkeletonRenderer>();
        if (SkeletonRenderer == null || SkeletonRenderer.skeleton == null) return;
        SkeletonRenderer.CustomMaterialOverride[originalMaterial] = replacementMaterial;
    }

    /// <summary>
    /// Needs a SkeletonUtility on this object. Searches its bone components by GameObject name and
    /// returns the first match, or null.
    /// </summary>
    public GameObject FindBone(string boneName)
    {
        var SkeletonUtility = GetComponent<SkeletonUtility>();
        if (SkeletonUtility == null) return null;

        var bone = SkeletonUtility.boneComponents.Find((v) => v.name == boneName);
        return bone != null ? bone.transform.gameObject : null;
    }

    /// <summary>
    /// Only for a SkeletonAnimation; UI_ClearTracks does the same for the SkeletonGraphic.
    /// </summary>
    public void ClearTracks()
    {
        var SkeletonAnimation = GetComponent<SkeletonAnimation>();
        if (SkeletonAnimation == null || SkeletonAnimation.AnimationState == null) return;
        SkeletonAnimation.AnimationState.ClearTracks();
    }

    /// <summary>
    /// facingRight is written straight to the skeleton's FlipX, so true mirrors the skeleton
    /// horizontally.
    /// </summary>
    public void FlipX(bool facingRight)
    {
        var SkeletonAnimation = GetComponent<SkeletonAnimation>();
        if (SkeletonAnimation == null || SkeletonAnimation.AnimationState == null) return;
        SkeletonAnimation.skeleton.FlipX = facingRight;
    }

    public bool UI_AddListener(Event e, LuaFunction luaFunc)
    {
        return UI_AddListener(e, luaFunc, null);
    }

    /// <summary>
    /// Same contract and Lua argument layout as AddListener, but always bound to the
    /// SkeletonGraphic's state and kept in UI_listeners. A listener added here must be removed with
    /// the UI_ methods.
    /// </summary>
    public bool UI_AddListener(Event e, LuaFunction luaFunc, LuaTable luaTable)
    {
        var SkeletonGraphic = GetComponent<SkeletonGraphic>();
        if (SkeletonGraphic == null || SkeletonGraphic.AnimationState == null) return false;

        // Duplicates are checked only within UI_listeners, again without regard to the event kind.
        var item = UI_listeners.Find(item_ => item_.luaFunc == luaFunc && item_.luaTable == luaTable);
        if (item != null) return false;

        item = new ListenerItem();
        item.e = e;
        item.luaFunc = luaFunc;
        item.luaTable = luaTable;

        switch (e)
        {
            case Event.Complete:
                item.onComplete = delegate (Spine.TrackEntry trackEntry) {
                    luaFunc.BeginPCall();
                    if (item.luaTable != null)
                    {
                        luaFunc.Push(item.luaTable);
                    }
                    luaFunc.Push(trackEntry.Animation.Name);
                    luaFunc.Push(trackEntry.TrackIndex);
                    luaFunc.Push(0);
                    luaFunc.PCall();
                    luaFunc.EndPCall();
                };
                SkeletonGraphic.AnimationState.Complete += item.onComplete;
                break;
            case Event.Event:
                item.onEvent += delegate (Spine.TrackEntry trackEntry, Spine.Event evt) {
                    luaFunc.BeginPCall();
                    if (item.luaTable != null)
                    {
                        luaFunc.Push(item.luaTable);
                    }
                    luaFunc.Push(trackEntry.Animation.Name);
                    luaFunc.Push(trackEntry.TrackIndex);
                    luaFunc.Push(evt.Data.Name);
                    luaFunc.PCall();
                    luaFunc.EndPCall();
                };
                SkeletonGraphic.AnimationState.Event += item.onEvent;
                break;
        }

        UI_listeners.Add(item);
        return true;
    }

    public bool UI_RemoveListener(Event e, LuaFunction luaFunc)
    {
        return UI_RemoveListener(e, luaFunc, null);
    }

    /// <summary>
    /// Mirrors RemoveListener against UI_listeners and disposes the Lua function once it is
    /// unhooked.
    /// </summary>
    public bool UI_RemoveListener(Event e, LuaFunction luaFunc, LuaTable luaTable)
    {
        var SkeletonGraphic = GetComponent<SkeletonGraphic>();
        if (SkeletonGraphic == null || SkeletonGraphic.AnimationState == null) return false;

        var item = UI_listeners.Find(item_ => item_.e == e && item_.luaFunc == luaFunc && item_.luaTable == luaTable);
        if (item == null) return false;

        switch (e)
        {
            case Event.Complete:
                SkeletonGraphic.AnimationState.Complete -= item.onComplete;
                item.onComplete = null;
                break;
            case Event.Event:
                SkeletonGraphic.AnimationState.Event -= item.onEvent;
                item.onEvent = null;
                break;
        }

        SafeRelease(ref item.luaFunc);
        UI_listeners.Remove(item);

        return true;
    }

    /// <summary>
    /// Mirrors RemoveAllListeners. Returns early, leaving UI_listeners intact, when there is no
    /// SkeletonGraphic state.
    /// </summary>
    public void UI_RemoveAllListeners()
    {
        var SkeletonGraphic = GetComponent<SkeletonGraphic>();
        if (SkeletonGraphic == null || SkeletonGraphic.AnimationState == null) return;

        UI_listeners.ForEach(delegate (ListenerItem item) {
            switch (item.e)
            {
                case Event.Complete:
                    SkeletonGraphic.AnimationState.Complete -= item.onComplete;
                    item.onComplete = null;
                    break;
                case Event.Event:
                    SkeletonGraphic.AnimationState.Event -= item.onEvent;
                    item.onEvent = null;
                    break;
            }
            SafeRelease(ref item.luaFunc);
        });
        UI_listeners.Clear();
    }

    /// <summary>
    /// Looks up the SkeletonGraphic directly, so it targets the UI renderer even when a
    /// SkeletonAnimation is also present.
    /// </summary>
    public void UI_SetAnimation(int trackIndex, string animationName, bool loop)
    {
        var SkeletonGraphic = GetComponent<SkeletonGraphic>();
        if (SkeletonGraphic == null || SkeletonGraphic.AnimationState == null) return;
        SkeletonGraphic.AnimationState.SetAnimation(trackIndex, animationName, loop);
    }

    public void UI_ClearTracks()
    {
        var SkeletonGraphic = GetComponent<SkeletonGraphic>();
        if (SkeletonGraphic == null || SkeletonGraphic.AnimationState == null) return;
        SkeletonGraphic.AnimationState.ClearTracks();
    }

    /// <summary>
    /// Same as the SkeletonGraphic branch of Alpha, but without the SkeletonAnimation path.
    /// </summary>
    public float UI_Alpha
    {
        get
        {
            var SkeletonGraphic = GetComponent<SkeletonGraphic>();
            if (SkeletonGraphic == null) return 0;
            return SkeletonGraphic.color.a;
        }
        set
        {
            var SkeletonGraphic = GetComponent<SkeletonGraphic>();
            if (SkeletonGraphic == null) return;
            var color = SkeletonGraphic.color;
            color.a = value;
            SkeletonGraphic.color = color;
        }
    }

    /// <summary>
    /// Resolves the slot on the SkeletonAnimation. A missing slot reaches the overload as null and
    /// yields null.
    /// </summary>
    public Material CreateRegionAttachmentByTexture(string slotName, Texture2D texture, string shaderName = "Sprites/Default")
    {
        var SkeletonAnimation = GetComponent<SkeletonAnimation>();
        if (SkeletonAnimation == null || SkeletonAnimation.skeleton == null) return null;
        var slot = SkeletonAnimation.skeleton.FindSlot(slotName);
        return CreateRegionAttachmentByTexture(slot, texture, shaderName);
    }

    /// <summary>
    /// Clears whatever attachment the slot holds, of any type, so a texture attachment made by the
    /// methods below is dropped. Only a SkeletonAnimation is handled, and unknown slot names are
    /// ignored.
    /// </summary>
    public void RemoveRegionAttachment(string slotName)
    {
        SetReferences();
        if (m_SkeletonAnimation != null)
        {
            var slot = m_SkeletonAnimation.skeleton.FindSlot(slotName);
            if (slot != null) slot.Attachment = null;
        }
    }

    /// <summary>
    /// Swaps the slot's current region attachment for one that draws texture instead. Returns null
    /// unless the slot holds a RegionAttachment and a texture is given. The returned material is
    /// created here; apart from the attachment's page, this class keeps no reference to it.
    /// </summary>
    public Material CreateRegionAttachmentByTexture(Slot slot, Texture2D texture, string shaderName = "Sprites/Default")
    {
        if (slot == null) return null;
        var attachment = slot.Attachment as RegionAttachment;
        if (attachment == null || texture == null) return null;

        RegionAttachment newAttachment = new RegionAttachment(attachment.Name);
        newAttachment.RendererObject = CreateRegion(texture);
        // Size, offsets and transform are copied so the new image fills the same rectangle and
        // pose as the old one.
        newAttachment.Width = attachment.Width;
        newAttachment.Height = attachment.Height;
        newAttachment.RegionOffsetX = attachment.RegionOffsetX;
        newAttachment.RegionOffsetY = attachment.RegionOffsetY;
        newAttachment.RegionWidth = attachment.RegionWidth;
        newAttachment.RegionHeight = attachment.RegionHeight;
        newAttachment.RegionOriginalWidth = attachment.RegionOriginalWidth;
        newAttachment.RegionOriginalHeight = attachment.RegionOriginalHeight;
        newAttachment.Path = attachment.Path;
        newAttachment.X = attachment.X;
        newAttachment.Y = attachment.Y;
        newAttachment.Rotation = attachment.Rotation;
        newAttachment.ScaleX = attachment.ScaleX;
        newAttachment.ScaleY = attachment.ScaleY;
        // UpdateOffset recomputes the corner offsets from the values copied above, so it must run
        // after them.
        newAttachment.UpdateOffset();
        // The UVs span the whole texture, unrotated, with u running from 0 to 1 and v from 1 to 0.
        newAttachment.SetUVs(0, 1, 1, 0, false);
        // The material is placed on the region's page, which is where the spine-unity renderer
        // looks for an attachment's material.
        Material mt = new Material(Shader.Find(shaderName));
        mt.mainTexture = texture;
        (newAttachment.RendererObject as AtlasRegion).page.rendererObject = mt;
        slot.Attachment = newAttachment;
        return mt;
    }

    public Material CreateMeshAttachmentByTexture(string slotName, Texture2D texture)
    {
        var SkeletonAnimation = GetComponent<SkeletonAnimation>();
        if (SkeletonAnimation == null || SkeletonAnimation.skeleton == null) return null;
        var slot = SkeletonAnimation.skeleton.FindSlot(slotName);
        return CreateMeshAttachmentByTexture(slot, texture);
    }

    /// <summary>
    /// Mesh counterpart. The new attachment shares the original's bone, edge, triangle and vertex
    /// arrays by reference, so geometry and weights stay identical and only the texture mapping
    /// changes.
    /// </summary>
    public Material CreateMeshAttachmentByTexture(Slot slot, Texture2D texture)
    {
        if (slot == null) return null;
        var attachment = slot.Attachment as MeshAttachment;
        if (attachment == null || texture == null) return null;

        MeshAttachment newAttachment = new MeshAttachment(attachment.Name);

        newAttachment.RendererObject = CreateRegion(texture);
        newAttachment.Path = attachment.Path;
        newAttachment.Bones = attachment.Bones;
        newAttachment.Edges = attachment.Edges;
        newAttachment.Triangles = attachment.Triangles;
        newAttachment.Vertices = attachment.Vertices;
        newAttachment.WorldVerticesLength = attachment.WorldVerticesLength;
        newAttachment.HullLength = attachment.HullLength;
        // The region is set to cover the full texture. UpdateUVs then maps the copied RegionUVs
        // into that range, which is why it runs after the region bounds are set.
        newAttachment.RegionRotate = false;
        newAttachment.RegionU = 0f;
        newAttachment.RegionV = 1f;
        newAttachment.RegionU2 = 1f;
        newAttachment.RegionV2 = 0f;
        newAttachment.RegionUVs = attachment.RegionUVs;
        newAttachment.UpdateUVs();
        // The shader is fixed here, unlike the region version, which takes a shader name.
        Material mt = new Material(Shader.Find("Sprites/Default"));
        mt.mainTexture = texture;
        (newAttachment.RendererObject as AtlasRegion).page.rendererObject = mt;
        slot.Attachment = newAttachment;
        return mt;
    }

    /// <summary>
    /// Builds a single region whose page is sized exactly to the texture, so the region fills its
    /// page. Both wrap modes are clamp.
    /// </summary>
    private AtlasRegion CreateRegion(Texture2D texture)
    {
        AtlasRegion Region = new AtlasRegion();
        Region.width = texture.width;
        Region.height = texture.height;
        Region.originalWidth = texture.width;
        Region.originalHeight = texture.height;
        Region.rotate = false;
        Region.page = new AtlasPage();
        Region.page.name = texture.name;
        Region.page.width = texture.width;
        Region.page.height = texture.height;
        Region.page.uWrap = TextureWrap.ClampToEdge;
        Region.page.vWrap = TextureWrap.ClampToEdge;
        return Region;
    }

    /// <summary>
    /// Fills each cached reference only while it is null. Unity's null comparison is also true for
    /// a destroyed component, so a destroyed one is looked up again on the next call.
    /// </summary>
    private void SetReferences()
    {
        if (m_SkeletonAnimation == null)
        {
            m_SkeletonAnimation = this.GetComponent<SkeletonAnimation>();
        }
        
        if (m_SkeletonGraphic == null)
        {
            m_SkeletonGraphic = GetComponent<SkeletonGraphic>();
        }
    }

    /// <summary>
    /// Disposes the Lua function and clears the caller's field through ref, so the ListenerItem no
    /// longer holds it.
    /// </summary>
    private void SafeRelease(ref LuaFunction func)
    {
        if (func != null)
        {
            func.Dispose();
            func = null;
        }
    }

    /// <summary>
    /// Runs both remove-all methods so the Lua functions held by listeners are disposed together
    /// with this component. Each returns early, without disposing anything, if its animation state
    /// cannot be found.
    /// </summary>
    void OnDestroy()
    {
        RemoveAllListeners();
        UI_RemoveAllListeners();
    }
}
