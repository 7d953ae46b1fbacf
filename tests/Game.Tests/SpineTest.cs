using System.Collections;
using System.Reflection;
using LuaInterface;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenlarel;
using Zenlarel.Utilities;

namespace Game.Tests
{
    public class SpineTest : AppTest
    {
        /// <summary>
        /// Bones root and head; a slot "hat" on the head showing a 2x1 region; skins default and
        /// red; animations walk (2 s, event "step" at 0.5 s), show (1 s) and idle (1.5 s).
        /// </summary>
        static SkeletonDataAsset Asset()
        {
            var data = new SkeletonData();
            var root = new BoneData(0, "root", null);
            var head = new BoneData(1, "head", root);
            data.Bones.Add(root);
            data.Bones.Add(head);
            data.Slots.Add(new SlotData(0, "hat", head) { AttachmentName = "hat" });
            data.DefaultSkin = new Skin("default");
            data.DefaultSkin.AddAttachment(0, "hat", new RegionAttachment("hat") { X = 1, Width = 2, Height = 1, RegionWidth = 200, RegionHeight = 100, RegionOriginalWidth = 200, RegionOriginalHeight = 100 });
            var red = new Skin("red");
            red.AddAttachment(0, "hat", new RegionAttachment("red hat"));
            data.Skins.Add(data.DefaultSkin);
            data.Skins.Add(red);
            var walk = new Spine.Animation("walk", 2);
            walk.Events.Add(new Spine.Event(0.5f, new EventData("step")));
            data.Animations.Add(walk);
            data.Animations.Add(new Spine.Animation("show", 1));
            data.Animations.Add(new Spine.Animation("idle", 1.5f));
            return new SkeletonDataAsset(data);
        }

        /// <summary>A world character as a prefab holds it: renderer, skeleton, bones, SpineUtil.</summary>
        static SpineUtil Character(out SkeletonAnimation skeleton)
        {
            var go = new GameObject("hero");
            go.SetActive(false);
            go.AddComponent<MeshRenderer>();
            skeleton = go.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = Asset();
            go.AddComponent<SkeletonUtility>();
            var util = go.AddComponent<SpineUtil>();
            go.SetActive(true);
            return util;
        }

        static RectTransform Rect(string name, Transform parent, float width)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.sizeDelta = new Vector2(width, 20);
            return rect;
        }

        [Fact]
        public void SpineUtilPlaysAnswersAndFreezesAPose()
        {
            var util = Character(out SkeletonAnimation skeleton);

            Assert.Equal(2f, util.GetAnimationDuration("walk"));
            Assert.Equal(0f, util.GetAnimationDuration("fly"));
            Assert.True(util.HasAnimation("walk"));
            Assert.False(util.HasAnimation("fly"));
            util.SetAnimation(0, "walk", true);
            util.SetAnimation(1, "idle", true);
            Frames(3);
            Assert.Equal("walk", util.AnimationName);
            Assert.Equal(0.1f, skeleton.AnimationState.GetCurrent(0).TrackTime, 3);

            util.PauseAnimation(0, "walk", 0.25f);
            Frames(10);

            TrackEntry entry = skeleton.AnimationState.GetCurrent(0);
            Assert.Equal(0.5f, entry.TrackTime);
            Assert.Equal(0f, entry.TimeScale);
            Assert.Null(skeleton.AnimationState.GetCurrent(1));
        }

        [Fact]
        public void SpineUtilCallsLuaListenersUntilRemoved()
        {
            StartLua();
            State.DoString(@"
                calls = {}
                t = { name = 't' }
                u = { name = 'u' }
                function onSpine(self, anim, track, arg) calls[#calls + 1] = self.name .. ':' .. anim .. ',' .. track .. ',' .. arg end");
            var util = Character(out SkeletonAnimation skeleton);

            Assert.True(util.AddListener(SpineUtil.Event.Complete, State.GetFunction("onSpine"), (LuaTable)Global("t")));
            Assert.False(util.AddListener(SpineUtil.Event.Complete, State.GetFunction("onSpine"), (LuaTable)Global("t")));
            Assert.True(util.AddListener(SpineUtil.Event.Event, State.GetFunction("onSpine"), (LuaTable)Global("u")));
            util.SetAnimation(0, "walk", true);
            Frames(70);
            Assert.True(util.RemoveListener(SpineUtil.Event.Complete, State.GetFunction("onSpine"), (LuaTable)Global("t")));
            Frames(60);

            State.DoString("joined = table.concat(calls, ' ')");
            Assert.Equal("u:walk,0,step t:walk,0,0 u:walk,0,step", Global("joined"));
        }
    }
}
