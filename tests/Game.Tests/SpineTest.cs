/*
 * Tests the Spine helpers against a skeleton built in code by Asset, so that durations, events and
 * attachments are known exactly. Character assembles a world character from SkeletonAnimation,
 * SkeletonUtility and SpineUtil, and activates it only after the data asset is set. The UI tests
 * use SkeletonGraphic instead. Frame counts turn into time at 1/30 s per frame, so three frames
 * move a track by 0.1 s. Later tests cover the logo and progress bar views, the k-means demo, and
 * LeanTweenUtil's Lua updates and path points.
 */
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
            // head is a child of root, so SkeletonUtility builds a root/head transform path.
            var head = new BoneData(1, "head", root);
            data.Bones.Add(root);
            data.Bones.Add(head);
            // The slot starts out showing the attachment named "hat", looked up in the active
            // skin.
            data.Slots.Add(new SlotData(0, "hat", head) { AttachmentName = "hat" });
            data.DefaultSkin = new Skin("default");
            // Centred at X = 1 with width 2 and height 1, the region spans x 0 to 2 and y -0.5 to
            // 0.5, the corners the texture test expects.
            data.DefaultSkin.AddAttachment(0, "hat", new RegionAttachment("hat") { X = 1, Width = 2, Height = 1, RegionWidth = 200, RegionHeight = 100, RegionOriginalWidth = 200, RegionOriginalHeight = 100 });
            var red = new Skin("red");
            // The red skin's attachment has a different name, so a skin switch shows up in the
            // slot's attachment name.
            red.AddAttachment(0, "hat", new RegionAttachment("red hat"));
            data.Skins.Add(data.DefaultSkin);
            data.Skins.Add(red);
            var walk = new Spine.Animation("walk", 2);
            // The step event fires 0.5 s into every loop of walk.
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
            // Stays inactive until skeletonDataAsset is set, so SkeletonAnimation initializes with
            // the data. SkeletonUtility is added after SkeletonAnimation because it works on that
            // skeleton.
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
            // Only the width is varied by callers; the height is always 20.
            rect.sizeDelta = new Vector2(width, 20);
            return rect;
        }

        [Fact]
        public void SpineUtilPlaysAnswersAndFreezesAPose()
        {
            var util = Character(out SkeletonAnimation skeleton);

            // An unknown animation yields a duration of 0 rather than an error.
            Assert.Equal(2f, util.GetAnimationDuration("walk"));
            Assert.Equal(0f, util.GetAnimationDuration("fly"));
            Assert.True(util.HasAnimation("walk"));
            Assert.False(util.HasAnimation("fly"));
            util.SetAnimation(0, "walk", true);
            util.SetAnimation(1, "idle", true);
            Frames(3);
            Assert.Equal("walk", util.AnimationName);
            // Three frames of 1/30 s each move track 0 to 0.1 s.
            Assert.Equal(0.1f, skeleton.AnimationState.GetCurrent(0).TrackTime, 3);

            // Freezes walk at a quarter of its 2 s. After the frames below, track 0 stays at 0.5 s
            // with time scale 0, and track 1 has been cleared.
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
            // onSpine takes self first, so the table given to AddListener becomes self, and its
            // name labels each call.
            State.DoString(@"
                calls = {}
                t = { name = 't' }
                u = { name = 'u' }
                function onSpine(self, anim, track, arg) calls[#calls + 1] = self.name .. ':' .. anim .. ',' .. track .. ',' .. arg end");
            var util = Character(out _);

            Assert.True(util.AddListener(SpineUtil.Event.Complete, State.GetFunction("onSpine"), (LuaTable)Global("t")));
            // The same function and table on the same event counts as a duplicate and is refused.
            Assert.False(util.AddListener(SpineUtil.Event.Complete, State.GetFunction("onSpine"), (LuaTable)Global("t")));
            Assert.True(util.AddListener(SpineUtil.Event.Event, State.GetFunction("onSpine"), (LuaTable)Global("u")));
            util.SetAnimation(0, "walk", true);
            // 70 frames are 2.33 s. In that time the step at 0.5 s reaches u, and walk's
            // completion at 2 s reaches t.
            Frames(70);
            // After removal, the next 60 frames run to 4.33 s. The step at 2.5 s reaches u, but
            // the completion at 4 s reaches no one.
            Assert.True(util.RemoveListener(SpineUtil.Event.Complete, State.GetFunction("onSpine"), (LuaTable)Global("t")));
            Frames(60);

            State.DoString("joined = table.concat(calls, ' ')");
            // A Complete call passes 0 as its last argument, while an Event call passes the event
            // name.
            Assert.Equal("u:walk,0,step t:walk,0,0 u:walk,0,step", Global("joined"));
        }

        [Fact]
        public void SpineUtilSetsLookSkinAndFlipAndFindsBones()
        {
            var util = Character(out SkeletonAnimation skeleton);

            util.TimeScale = 2;
            util.Alpha = 0.5f;
            util.SortingOrder = 3;
            util.FlipX(true);
            util.SetSkin("red");
            // blue is not a skin, so the call only logs and red stays in place.
            util.SetSkin("blue");

            Assert.Equal(2f, skeleton.AnimationState.TimeScale);
            Assert.Equal(new Color(1, 1, 1, 0.5f), skeleton.skeleton.GetColor());
            Assert.Equal(3, skeleton.GetComponent<MeshRenderer>().sortingOrder);
            Assert.True(skeleton.skeleton.FlipX);
            Assert.Equal("red hat", skeleton.skeleton.FindSlot("hat").Attachment.Name);
            Assert.Contains(Log, m => m.StartsWith("[SpineUtil] SetSkin: blue"));
            // FindBone returns the GameObject that SkeletonUtility built for the bone, and null
            // for an unknown name.
            Assert.Same(skeleton.transform.Find("root/head").gameObject, util.FindBone("head"));
            Assert.Null(util.FindBone("tail"));
        }

        [Fact]
        public void CreateRegionAttachmentByTexturePutsTheTextureInTheSlotsRectangle()
        {
            var util = Character(out SkeletonAnimation skeleton);
            var texture = new Texture2D(64, 32) { name = "cap" };

            // Builds a material over the texture and puts it into the slot as a new region.
            Material material = util.CreateRegionAttachmentByTexture("hat", texture);

            var hat = (RegionAttachment)skeleton.skeleton.FindSlot("hat").Attachment;
            Assert.Same(texture, material.mainTexture);
            // The attachment's renderer object is an atlas region whose page renders with that
            // material.
            Assert.Same(material, ((AtlasRegion)hat.RendererObject).page.rendererObject);
            float[] corners = { 0, -0.5f, 0, 0.5f, 2, 0.5f, 2, -0.5f };
            // The new region keeps the old rectangle of x 0 to 2 and y -0.5 to 0.5, not the
            // texture's 64x32 proportions.
            for (int i = 0; i < 8; i++) Assert.Equal(corners[i], hat.Offset[i], 4);
            // The UVs cover the whole texture.
            Assert.Equal(new float[] { 0, 0, 0, 1, 1, 1, 1, 0 }, hat.UVs);
            util.RemoveRegionAttachment("hat");
            // Once the slot's attachment is removed there is nothing to replace, so null comes
            // back.
            Assert.Null(util.CreateRegionAttachmentByTexture("hat", texture));
        }

        [Fact]
        public void UiFormsDriveASkeletonGraphic()
        {
            StartLua();
            // UI_AddListener takes no self table, so onEnd receives the animation name first.
            State.DoString("ended = {} function onEnd(anim, track, arg) ended[#ended + 1] = anim end");
            var go = new GameObject("ui");
            go.SetActive(false);
            var graphic = go.AddComponent<SkeletonGraphic>();
            graphic.skeletonDataAsset = Asset();
            var util = go.AddComponent<SpineUtil>();
            go.SetActive(true);

            Assert.True(util.UI_AddListener(SpineUtil.Event.Complete, State.GetFunction("onEnd")));
            util.UI_SetAnimation(0, "show", false);
            util.UI_Alpha = 0.25f;
            // 40 frames are 1.33 s, past show's 1 s; show does not loop, so Complete fires once.
            Frames(40);

            Assert.Equal("show", util.AnimationName);
            Assert.Equal(0.25f, graphic.color.a);
            State.DoString("joined = table.concat(ended, ' ')");
            Assert.Equal("show", Global("joined"));
            util.UI_ClearTracks();
            // Clearing the tracks leaves no current animation name.
            Assert.Null(util.AnimationName);
        }

        [Fact]
        public void SpinePlayableUtilPlaysOnTrackZero()
        {
            var util = Character(out SkeletonAnimation skeleton);
            var playable = util.gameObject.AddComponent<SpinePlayableUtil>();
            // The playable helper drives the character through this SpineUtil, on track 0.
            playable.spineUtil = util;

            playable.PlayAnimationInLoop("walk");
            Assert.Equal("walk", util.AnimationName);
            Assert.True(skeleton.AnimationState.GetCurrent(0).Loop);
            playable.PlayAnimation("show");
            Assert.Equal("show", util.AnimationName);
            Assert.False(skeleton.AnimationState.GetCurrent(0).Loop);
        }

        [Fact]
        public void LogoViewShowsThenIdlesAndFadesOut()
        {
            var go = new GameObject("LogoView");
            go.SetActive(false);
            var view = go.AddComponent<LogoView>();
            view.m_BackgroundImage = Rect("Background", go.transform, 100).gameObject.AddComponent<Image>();
            var logo = new GameObject("Logo");
            logo.transform.SetParent(go.transform, false);
            view.m_LogoGraphic = logo.AddComponent<SkeletonGraphic>();
            view.m_LogoGraphic.skeletonDataAsset = Asset();
            go.SetActive(true);

            view.Enter();
            // 33 frames are 1.1 s, just past the 1 s of show, after which the logo loops idle.
            Frames(33);
            Assert.True(view.isEnterDone);
            TrackEntry entry = view.m_LogoGraphic.AnimationState.GetCurrent(0);
            Assert.Equal("idle", entry.Animation.Name);
            Assert.True(entry.Loop);

            view.Exit();
            // 6 frames (0.2 s) into the exit, the logo is half faded and the exit is not yet done.
            Frames(6);
            Assert.Equal(0.5f, view.m_LogoGraphic.color.a, 3);
            Assert.False(view.isExitDone);
            // 7 more frames, 0.43 s in all, leave logo and background fully transparent and mark
            // the exit done.
            Frames(7);
            Assert.Equal(0f, view.m_LogoGraphic.color.a);
            Assert.Equal(0f, view.m_BackgroundImage.color.a);
            Assert.True(view.isExitDone);
        }

        [Fact]
        public void ProgressBarFillFollowsGameLoad()
        {
            // The bar hears game.load through ReceptorManager, so the manager is created first.
            var receptors = Add<ReceptorManager>();
            var go = new GameObject("ProgressBar");
            go.SetActive(false);
            var bar = go.AddComponent<ProgressBarView>();
            // FillArea sits inside a Mask 300 wide and starts at width 0.
            RectTransform fill = Rect("FillArea", Rect("Mask", go.transform, 300), 0);
            var title = new GameObject("Title");
            title.transform.SetParent(go.transform, false);
            bar.m_GameTitle = title.AddComponent<SkeletonAnimation>();
            bar.m_GameTitle.skeletonDataAsset = Asset();
            go.SetActive(true);
            // 40 frames let the title animation play and settle on idle.
            Frames(40);

            // Half the load sets the fill width to 157.5.
            receptors.Notify("game.load", 0.5f);

            Assert.Equal(157.5f, fill.sizeDelta.x);
            Assert.Equal("idle", bar.m_GameTitle.AnimationName);
            // The bar is deactivated before RemoveSelf, which clears ReceptorManager.Instance.
            go.SetActive(false);
            receptors.RemoveSelf();
            Assert.Null(ReceptorManager.Instance);
        }

        [Fact]
        public void KMeansEndsInKGroupsAroundTheirMeansSteppingEachSecond()
        {
            // A fixed seed makes the random points, and therefore the clustering, the same on
            // every run.
            UnityEngine.Random.InitState(7);
            var kmeans = new GameObject("kmeans").AddComponent<KMeans>();
            kmeans.VisualCirclePointPrefab = new GameObject("point", typeof(SpriteRenderer));
            kmeans.AcrossSignPrefab = new GameObject("cross", typeof(SpriteRenderer));
            kmeans.initTotalNumber = 60;
            kmeans.K = 3;
            kmeans.iteration_times = 20;

            // 36 frames are 1.2 s: the first step has run and the second has not, so steps come
            // once per second.
            Frames(36);
            Assert.Contains("Do Step 1", Log);
            Assert.DoesNotContain("Do Step 2", Log);
            // 736 frames in all, about 24.5 s, cover all 20 iterations and no 21st.
            Frames(700);
            Assert.Contains("Do Step 20", Log);
            Assert.DoesNotContain("Do Step 21", Log);

            // Points and centres are private ArrayLists of GameObjects, so they are read by
            // reflection.
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            var points = (ArrayList)typeof(KMeans).GetField("kMeansPoints", flags).GetValue(kmeans);
            var centers = (ArrayList)typeof(KMeans).GetField("kMeansCenters", flags).GetValue(kmeans);
            Assert.Equal(3, centers.Count);
            foreach (GameObject center in centers)
            {
                int kind = center.GetComponent<kMeansCenter>().kind, count = 0;
                Vector2 sum = Vector2.zero;
                foreach (GameObject point in points)
                {
                    if (point.GetComponent<kMeansPoint>().current_kind != kind) continue;
                    count++;
                    sum += (Vector2)point.transform.position;
                    foreach (GameObject other in centers)
                        Assert.True(Distance(point, center) <= Distance(point, other));
                }
                Assert.True(count > 0);
                // Each centre lies at the mean of its own points, to three places.
                Assert.Equal(sum.x / count, center.transform.position.x, 3);
                Assert.Equal(sum.y / count, center.transform.position.y, 3);
            }
        }

        /// <summary>
        /// Compares positions in the xy plane only, dropping z.
        /// </summary>
        static float Distance(GameObject a, GameObject b) { return ((Vector2)a.transform.position - (Vector2)b.transform.position).magnitude; }

        [Fact]
        public void LeanTweenUtilPassesTweenValuesToLuaAndGivesPathPoints()
        {
            StartLua();
            State.DoString("values = {} function onValue(v) values[#values + 1] = v end");

            // LeanTween.value runs from 0 to 1 over 0.1 s, and SetOnUpdate passes each value to
            // the Lua function.
            LeanTweenUtil.SetOnUpdate(LeanTween.value(new GameObject("tween"), 0, 1, 0.1f), State.GetFunction("onValue"));
            Frames(10);

            State.DoString("first, last, count = values[1], values[#values], #values");
            // After one frame of 1/30 s the tween is a third of the way through, so the first
            // value is 1/3. It ends at exactly 1 after three or four updates.
            Assert.Equal(1 / 3.0, (double)Global("first"), 3);
            Assert.Equal(1.0, Global("last"));
            Assert.InRange((double)Global("count"), 3, 4);
            var path = new GameObject("path").AddComponent<LeanTweenPath>();
            Vector3 a = new Vector3(0, 0, 0), b = new Vector3(1, 2, 0), c = new Vector3(3, 1, 0);
            path.pts = new[] { a, b, c };
            // The path comes back with its first and last points doubled. An object without a
            // LeanTweenPath gives null.
            Assert.Equal(new[] { a, a, b, c, c }, LeanTweenUtil.GetSplineVector(path.gameObject));
            Assert.Null(LeanTweenUtil.GetSplineVector(new GameObject("plain")));
        }
    }
}
