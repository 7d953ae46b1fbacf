/*
 * Drives the lesson components as a running lesson would. Timeline clips are placed on one
 * TimelineAsset and stepped through a PlayableGraph, whose exposed references resolve from a table
 * keyed by object name. Animator state behaviours run inside controllers that are advanced frame
 * by frame, and tracing is fed touches and mouse input. Clip, Ref and Graph share m_Timeline and
 * m_Refs, so every clip and reference must be set up before Graph is called. Each step advances
 * time by a known amount and asserts the state it reaches, with Lua globals read back where Lua is
 * involved.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;
using Zenlarel.English;

namespace Game.Tests
{
    /// <summary>The lesson components: Timeline clips, Animator state behaviours, tracing, audio.</summary>
    public class EnglishTest : AppTest
    {
        /// <summary>The scene objects a timeline's exposed references name.</summary>
        class Refs : Dictionary<string, Object>, IExposedPropertyTable
        {
            /// <summary>
            /// Looks the id up by its string form, the same key Ref stores the object under. An
            /// unknown name gives idValid false and a null object.
            /// </summary>
            public Object GetReferenceValue(PropertyName id, out bool idValid) { idValid = TryGetValue(id.ToString(), out Object v); return v; }
        }

        /// <summary>
        /// Filled by Ref and set as each graph's resolver. xUnit creates a new test object for
        /// every test, so the table starts empty each time.
        /// </summary>
        readonly Refs m_Refs = new Refs();
        readonly TimelineAsset m_Timeline = new TimelineAsset();

        /// <summary>A clip of T on a new track from start for duration seconds.</summary>
        T Clip<T>(double start, double duration) where T : PlayableAsset, new()
        {
            // Giving each clip its own track means clips never share a track, so any start and
            // duration can be used even where clips overlap in time.
            TimelineClip clip = m_Timeline.CreateTrack<TrackAsset>(null, typeof(T).Name).CreateClip<T>();
            clip.start = start;
            clip.duration = duration;
            return (T)clip.asset;
        }

        ExposedReference<T> Ref<T>(T value) where T : Object
        {
            // Keyed by the object's name, so each referenced object needs a distinct name. A
            // second object with the same name replaces the first; registering the same object
            // again changes nothing.
            m_Refs[value.name] = value;
            return new ExposedReference<T> { exposedName = value.name };
        }

        PlayableGraph Graph()
        {
            var graph = PlayableGraph.Create();
            // The resolver is set before CreatePlayable so that references looked up while the
            // clips' playables are built already find m_Refs.
            graph.SetResolver(m_Refs);
            m_Timeline.CreatePlayable(graph, null);
            return graph;
        }

        /// <summary>Sets a field the inspector would set.</summary>
        static void Set(object o, string field, object value)
        {
            // Finds fields declared on the runtime type and public inherited ones, but not private
            // fields of a base type. A wrong name makes GetField return null, and SetValue then
            // throws.
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);
        }

        static object Lua(string expression)
        {
            // Stores the expression's value in the Lua global __result and reads it back, so each
            // call overwrites the previous result.
            State.DoString("__result = " + expression);
            return Global("__result");
        }

        [Fact]
        public void DialogClipCreatesTheDialogOnceColoursPassedWordsAndRemovesItOnPause()
        {
            // Times are written with a dot whatever the device's culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var prefab = new GameObject("DialogPrefab");
            var element = prefab.AddComponent<DialogElement>();
            element.m_Text = prefab.AddComponent<Text>();
            element.m_Avatar = prefab.AddComponent<Image>();
            element.m_HighlightColor = new Color(1, 0, 0, 1);
            prefab.SetActive(false);
            var controller = new GameObject("Dialogs").AddComponent<DialogController>();
            controller.dialog = prefab;
            var avatar = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            avatar.name = "girl";
            // This clip runs from 1 to 3 s. The word times in its text count from the clip's
            // start, so "there" is due at 2.25 s of graph time.
            var asset = Clip<DialogPlayableAsset>(1, 2);
            asset.dialogController = Ref(controller);
            asset.avatar = Ref(avatar);
            asset.text = "([Hi][0]) ([there][1.25])";
            // A clip's own dialog object serves that clip only; a later clip shows the controller's.
            var special = Object.Instantiate(prefab);
            // Renamed so that it gets its own key in m_Refs and its clone can be told apart as
            // Special(Clone).
            special.name = "Special";
            // own runs from 4 to 5 s and plain from 6 to 7 s, both after the first clip has ended.
            DialogPlayableAsset own = Clip<DialogPlayableAsset>(4, 1), plain = Clip<DialogPlayableAsset>(6, 1);
            own.dialogController = plain.dialogController = Ref(controller);
            own.dialog = Ref(special);
            own.text = plain.text = "([Bye][0])";
            PlayableGraph graph = Graph();

            // Evaluate advances the graph by its argument, so time is now 0.5 s, before the first
            // clip, and no dialog exists yet.
            graph.Evaluate(0.5f);
            Assert.Equal(0, controller.transform.childCount);

            // At 1.5 s the clip is 0.5 s in: past Hi at 0, but not yet at there at 1.25. So only
            // Hi is wrapped in the highlight colour, which (1, 0, 0, 1) writes as #FF0000FF.
            graph.Evaluate(1f);
            var shown = controller.GetComponentInChildren<DialogElement>();
            Assert.Equal("<color=#FF0000FF>Hi </color>there ", shown.m_Text.text);
            Assert.Same(avatar, shown.m_Avatar.sprite);

            // At 2.5 s both words are past. The dialog created on entry is reused rather than
            // created again.
            graph.Evaluate(1f);
            Assert.Equal(1, controller.transform.childCount);
            Assert.Equal("<color=#FF0000FF>Hi there </color>", shown.m_Text.text);

            // At 3.5 s the clip has ended. Destroy takes effect at the end of a frame, so one
            // frame runs before the children are counted.
            graph.Evaluate(1f);
            Frames(1);
            Assert.Equal(0, controller.transform.childCount);

            // At 4.5 s own is playing and shows its own dialog object instead of the controller's
            // prefab.
            graph.Evaluate(1f);
            Frames(1);
            Assert.Equal("Special(Clone)", controller.transform.GetChild(0).name);
            // At 6.5 s plain is playing. Once the frame has removed own's dialog, child 0 is the
            // prefab's clone.
            graph.Evaluate(2f);
            Frames(1);
            Assert.Equal("DialogPrefab(Clone)", controller.transform.GetChild(0).name);
        }

        [Fact]
        public void MovingTextDotsAndSplineFollowTheClipTime()
        {
            var movingText = new GameObject("MovingText").AddComponent<MovingText>();
            movingText.m_Text = movingText.gameObject.AddComponent<Text>();
            var dots = new GameObject("Dots");
            for (int i = 0; i < 3; i++) new GameObject("dot" + i).transform.SetParent(dots.transform);
            var movingDots = dots.AddComponent<MovingDots>();
            DrawSpline spline = Stroke("Spline", 0);
            Frames(1);
            var textAsset = Clip<MovingTextPlayableAsset>(0, 4);
            textAsset.movingText = Ref(movingText);
            textAsset.text = "([one][0])([two][1])([three][2])";
            var dotsAsset = Clip<MovingDotsPlayableAsset>(0, 4);
            dotsAsset.movingDots = Ref(movingDots);
            dotsAsset.text = "0.5,1,2";
            Clip<DrawSplinePlayableAsset>(0, 4).drawSpline = Ref(spline);
            PlayableGraph graph = Graph();

            // At 1.2 s the text matches GenerateText for that time. The dots due at 0.5 and 1 s
            // are shown and the one due at 2 s is not. drawEnd matches the clip's fraction times
            // ten segments: 1.2 / 4 × 10 = 3.
            graph.Evaluate(1.2f);

            Assert.Equal(movingText.GenerateText(1.2f), movingText.m_Text.text);
            Assert.Contains(">two<", movingText.m_Text.text);
            Assert.Equal(new[] { true, true, false }, new[] { 0, 1, 2 }.Select(i => dots.transform.GetChild(i).gameObject.activeSelf));
            Assert.Equal(3, spline.Line.drawEnd);

            // At 2.2 s the third dot is due. 2.2 / 4 × 10 = 5.5 gives drawEnd 5, so the fraction
            // is truncated.
            graph.Evaluate(1f);
            Assert.True(dots.transform.GetChild(2).gameObject.activeSelf);
            Assert.Equal(5, spline.Line.drawEnd);

            // Played back from the start, the dots not yet due hide again.
            graph.time = 0;
            graph.Evaluate(0.2f);
            Assert.Equal(new[] { false, false, false }, new[] { 0, 1, 2 }.Select(i => dots.transform.GetChild(i).gameObject.activeSelf));
        }

        [Fact]
        public void EventClipFiresTheUnityEventThenLuaOnPlayOnceAndOnEveryPause()
        {
            StartLua();
            State.DoString("calls = {} function record(event, action) calls[#calls + 1] = event .. ':' .. action end");
            var trigger = new GameObject("Trigger").AddComponent<EventPlayableTrigger>();
            var action = new EventPlayableTrigger.PlayableAction();
            action.AddListener(() => State.DoString("calls[#calls + 1] = 'unity'"));
            // This item fires its UnityEvent only on the play notification for the action jump,
            // which matches the clip's actionName.
            trigger.m_ActionList.Add(new EventPlayableTrigger.PlayableActionItem { actionName = "jump", eventName = EventPlayableTrigger.kOnBehaviourPlay, action = action });
            State.DoString("function onPlay(action) record('play', action) end function onPause(action) record('pause', action) end");
            trigger.AddListener(EventPlayableTrigger.kOnBehaviourPlay, State.GetFunction("onPlay"), null);
            trigger.AddListener(EventPlayableTrigger.kOnBehaviourPause, State.GetFunction("onPause"), null);
            var asset = Clip<EventPlayableAsset>(1, 1);
            asset.playableTrigger = Ref(trigger);
            asset.actionName = "jump";
            PlayableGraph graph = Graph();

            // The clip runs from 1 to 2 s. The steps reach 0.5 s (nothing happens), 1.5 s (the
            // UnityEvent fires, then Lua's onPlay) and 2.5 s (pause). Rewinding to 1 s and
            // stepping to 1.5 s re-enters the clip without a second play, and Stop gives the
            // second pause.
            graph.Evaluate(0.5f);
            graph.Evaluate(1f);
            graph.Evaluate(1f);
            graph.time = 1;
            graph.Evaluate(0.5f);
            graph.Stop();

            Assert.Equal("unity play:jump pause:jump pause:jump", Lua("table.concat(calls, ' ')"));
        }

        [Fact]
        public void StateBehavioursCountResetTriggersWriteNormalizedTimeAndSetText()
        {
            var go = new GameObject("Character");
            var text = go.AddComponent<Text>();
            var reset = new ResetTriggers { targetParameters = new List<string> { "jump", "wave" } };
            // Both fields are set through reflection, as the inspector would set them. The
            // assertions show that resetTriggers clears every name in targetParameters, including
            // the bool wave.
            Set(reset, "resetTriggers", true);
            var setText = new SetText();
            Set(setText, "text", "Well done");
            var clear = new SetCounter();
            Set(clear, "clear", true);
            var controller = new RuntimeAnimatorController();
            controller.AddState(0, "Idle", 1f);
            // Count lasts 0.5 s and carries four behaviours. Its way back to Idle has no
            // condition, so it returns once the state has played through.
            controller.AddState(0, "Count", 0.5f, new SetCounter(), reset, new SetNormalizedTime(), setText);
            controller.AddState(0, "Clear", 1f, clear);
            controller.AddTransition(0, "Idle", "Count", "next");
            controller.AddTransition(0, "Count", "Idle", null);
            controller.AddTransition(0, "Idle", "Clear", "clear");
            var animator = go.AddComponent<Animator>();
            animator.SetInteger("counter", 5);
            animator.runtimeAnimatorController = controller;
            Frames(1, 0.1f);

            animator.SetTrigger("next");
            animator.SetTrigger("jump");
            animator.SetBool("wave", true);
            // Entering Count consumes next, raises counter from 5 to 6, resets jump and wave, and
            // writes the text into the Text on the same object.
            Frames(1, 0.1f);
            Assert.Equal(6, animator.GetInteger("counter"));
            Assert.False(animator.GetBool("jump"));
            Assert.False(animator.GetBool("wave"));
            Assert.False(animator.GetBool("next"));
            Assert.Equal("Well done", text.text);

            Frames(2, 0.1f);
            // Two more frames of 0.1 s put 0.2 s into the 0.5 s state: 0.2 / 0.5 = 0.4.
            Assert.Equal(0.4f, animator.GetFloat("normalizedTime"), 4);

            // Three more frames complete the 0.5 s and return to Idle. From there next enters
            // Count again, and counter becomes 7.
            Frames(3, 0.1f);
            animator.SetTrigger("next");
            Frames(1, 0.1f);
            Assert.Equal(7, animator.GetInteger("counter"));

            // Five frames of 0.1 s let Count play through and return to Idle before clear is set,
            // since Clear is reached only from Idle.
            Frames(5, 0.1f);
            animator.SetTrigger("clear");
            Frames(1, 0.1f);
            // With clear set, SetCounter sets the counter to 0 instead of raising it.
            Assert.Equal(0, animator.GetInteger("counter"));
        }

        [Fact]
        public void MecanimToEventHandleNotifiesLuaOfListedStatesOnly()
        {
            StartLua();
            State.DoString("entered = {} function onEnter(state, layer) entered[#entered + 1] = state .. ':' .. layer end");
            var go = new GameObject("Character");
            var trigger = go.AddComponent<LuaMecanimEventTrigger>();
            trigger.states.Add("Wave");
            trigger.AddListener(LuaMecanimEventTrigger.kOnStateEnter, State.GetFunction("onEnter"), null);
            var handle = new MecanimToEventHandle();
            var controller = new RuntimeAnimatorController();
            controller.AddState(0, "Idle", 1f, handle);
            controller.AddState(0, "Wave", 1f, handle);
            controller.AddTransition(0, "Idle", "Wave", "wave");
            controller.AddState(1, "Wave", 1f, handle);
            go.AddComponent<Animator>().runtimeAnimatorController = controller;
            // This animator runs the same controller and handle but has no trigger on its object,
            // and nothing from it appears in the list.
            new GameObject("Other").AddComponent<Animator>().runtimeAnimatorController = controller;

            // On the first frame layer 0 enters Idle, which is not listed, and layer 1 enters
            // Wave, giving Wave:1.
            Frames(1);
            Assert.Equal("Wave:1", Lua("table.concat(entered, ' ')"));

            go.GetComponent<Animator>().SetTrigger("wave");
            Frames(1);
            // Layer 0 reaching Wave appends Wave:0. Entries are listed in the order they happen.
            Assert.Equal("Wave:1 Wave:0", Lua("table.concat(entered, ' ')"));
        }

        /// <summary>A skeleton with the animations walk and jump, on a renderer in the Default layer.</summary>
        static SkeletonAnimation Skeleton(string name)
        {
            var data = new SkeletonData();
            data.Animations.Add(new Spine.Animation("walk", 1));
            data.Animations.Add(new Spine.Animation("jump", 1));
            var go = new GameObject(name);
            // Kept inactive while components are added, because Unity delays Awake on an inactive
            // object until it is activated. By then the data asset and renderer are in place.
            go.SetActive(false);
            var skeleton = go.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = new SkeletonDataAsset(data);
            go.AddComponent<MeshRenderer>();
            go.SetActive(true);
            return skeleton;
        }

        [Fact]
        public void SpineClipSetsTimeScaleAndLayerWhilePlayingAndTheFlipClipFlipsOnce()
        {
            SkeletonAnimation skeleton = Skeleton("Girl");
            var asset = Clip<SpinePlayableAsset>(1, 1);
            asset.skeletonAnimation = Ref(skeleton);
            asset.timeScale = 2;
            asset.sortingLayerName = "Front";
            Clip<SpineFlipPlayableAsset>(0, 3).skeletonAnimation = Ref(skeleton);
            PlayableGraph graph = Graph();
            var renderer = skeleton.GetComponent<MeshRenderer>();

            graph.Evaluate(1.5f);
            Assert.Equal(2, skeleton.AnimationState.TimeScale);
            Assert.Equal("Front", renderer.sortingLayerName);

            // At 2.5 s the spine clip has ended, and time scale and layer are back to 1 and
            // Default. The flip clip has been playing through both evaluations yet leaves FlipX
            // true, so it does not toggle on each evaluation.
            graph.Evaluate(1f);
            Assert.Equal(1, skeleton.AnimationState.TimeScale);
            Assert.Equal("Default", renderer.sortingLayerName);
            Assert.True(skeleton.skeleton.FlipX);
        }

        [Fact]
        public void StateEntriesAndKeyFrameEventsPlayTheMappedAnimationOnEveryHandle()
        {
            var go = new GameObject("Character");
            var list = go.AddComponent<SpineSkeletonAnimationHandleList>();
            list.animationHandleList = new List<SpineSkeletonAnimationHandle>();
            var skeletons = new[] { Skeleton("a"), Skeleton("b") };
            foreach (SkeletonAnimation skeleton in skeletons)
            {
                var handle = skeleton.gameObject.AddComponent<SpineSkeletonAnimationHandle>();
                handle.skeletonAnimation = skeleton;
                // Each handle maps Animator state names to skeleton animation names. Walk leaves
                // loop at its default, which the assertions show is true.
                handle.statesAndAnimations.Add(new SpineSkeletonAnimationHandle.StateNameToAnimation { stateName = "Walk", animationName = "walk" });
                handle.statesAndAnimations.Add(new SpineSkeletonAnimationHandle.StateNameToAnimation { stateName = "Jump", animationName = "jump", loop = false });
                list.animationHandleList.Add(handle);
            }
            var toSpine = new SpineMecanimToAnimationHandle();
            var controller = new RuntimeAnimatorController();
            controller.AddState(0, "Idle", 1f, toSpine);
            controller.AddState(0, "Walk", 1f, toSpine);
            controller.AddTransition(0, "Idle", "Walk", "walk");
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            var keyFrames = go.AddComponent<MecanimKeyFrameToSkeletonAnimationHandle>();

            Frames(1);
            Assert.All(skeletons, s => Assert.Null(s.AnimationName));
            animator.SetTrigger("walk");
            Frames(1);
            Assert.All(skeletons, s => Assert.Equal("walk", s.AnimationName));
            Assert.True(skeletons[0].AnimationState.GetCurrent(0).Loop);

            // A key frame event names a state rather than an animation. Jump is not an Animator
            // state here, yet it is looked up in the same map on every handle and played without
            // looping.
            keyFrames.OnKeyFrameEvent("Jump");
            Assert.All(skeletons, s => Assert.Equal("jump", s.AnimationName));
            Assert.False(skeletons[1].AnimationState.GetCurrent(0).Loop);
        }

        /// <summary>A straight stroke of ten segments from (0, y) to (2, y) in world units.</summary>
        DrawSpline Stroke(string name, float y)
        {
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            var spline = new GameObject(name).AddComponent<DrawSpline>();
            spline.m_Canvas = canvas;
            spline.m_Segments = 10;
            spline.m_EnableRoundCap = true;
            spline.m_Path = new List<Transform>();
            foreach (float x in new[] { 0f, 200f })
            {
                var point = new GameObject("p", typeof(RectTransform)).GetComponent<RectTransform>();
                point.anchoredPosition = new Vector2(x, y * 100);
                spline.m_Path.Add(point);
            }
            return spline;
        }

        /// <summary>
        /// Turns world coordinates into the screen positions given to Input. The tracing
        /// assertions, such as the handler at (1, 0, 0) after a touch at Screen(1, 0), rely on this
        /// mapping.
        /// </summary>
        static Vector2 Screen(float x, float y) { return new Vector2(960 + x * 108, 540 + y * 108); }

        static void Touch(TouchPhase phase, Vector2 at, int frames)
        {
            Input.SetTouches(new Touch { phase = phase, position = at });
            Frames(frames);
        }

        [Fact]
        public void TracingEachStrokeToItsEndWithATouchOrTheMouseEndsTheTrace()
        {
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 0, -10);
            var trace = new GameObject("Trace").AddComponent<Trace>();
            trace.drawSplines = new List<DrawSpline> { Stroke("first", 0), Stroke("second", 1) };
            trace.handler = new GameObject("Hand").transform;
            trace.onTraceEnd = new Trace.On_TraceEnd();
            int ended = 0;
            trace.onTraceEnd.AddListener(() => ended++);
            Frames(1);
            Assert.NotEqual(trace.drawSplines[0].Line.endCap, trace.drawSplines[1].Line.endCap);
            Assert.StartsWith("RoundCap_", trace.drawSplines[1].Line.endCap);

            // Dragging from (0, 0) to (1, 0) covers half of the first stroke: drawEnd reaches 5 of
            // 10, and the handler follows the finger.
            Touch(TouchPhase.Began, Screen(0, 0), 1);
            Touch(TouchPhase.Moved, Screen(1, 0), 6);
            Touch(TouchPhase.Ended, Screen(1, 0), 1);
            Assert.Equal(5, trace.drawSplines[0].Line.drawEnd);
            Assert.Same(trace.drawSplines[0], trace.drawSpline);
            Assert.Equal(new Vector3(1, 0, 0), trace.handler.position);

            Touch(TouchPhase.Began, Screen(1, 0), 1);
            // Dragging past the first stroke's end at x = 2 completes it. The trace moves on to
            // the second stroke and puts the handler at its start, (0, 1), without firing
            // onTraceEnd.
            Touch(TouchPhase.Moved, Screen(2.5f, 0), 6);
            Touch(TouchPhase.Ended, Screen(2.5f, 0), 1);
            Input.SetTouches();
            Assert.Same(trace.drawSplines[1], trace.drawSpline);
            Assert.Equal(new Vector3(0, 1, 0), trace.handler.position);
            Assert.Equal(0, ended);

            // Dragging the mouse along the second stroke, at y = 1 from x = 0 to 2, finishes the
            // last stroke. onTraceEnd fires once and no stroke stays current.
            Input.mousePosition = Screen(0, 1);
            Input.SetKey(KeyCode.Mouse0, true);
            Frames(1);
            Input.mousePosition = Screen(2, 1);
            Frames(6);
            Input.SetKey(KeyCode.Mouse0, false);
            Frames(1);
            Assert.Equal(1, ended);
            Assert.Null(trace.drawSpline);
        }

        [Fact]
        public void PlayAudioPlaysTheClipNamedByTheEvent()
        {
            File.WriteAllBytes(TempDir + "/yes.wav", Wav(10, new short[10]));
            var www = new WWW("file://" + TempDir + "/yes.wav");
            Settle(() => www.isDone);
            var play = new GameObject("Audio").AddComponent<PlayAudio>();
            var yes = play.gameObject.AddComponent<AudioSource>();
            var no = new GameObject("Other").AddComponent<AudioSource>();
            // Both items hold the same clip, so only the event name decides which source plays.
            play.audioEventList = new List<PlayAudio.AudioEventItem> {
                new PlayAudio.AudioEventItem { name = "no", source = no, clip = www.GetAudioClip() },
                new PlayAudio.AudioEventItem { name = "yes", source = yes, clip = www.GetAudioClip() },
            };

            play.PlayOneShot("yes");
            play.PlayOneShot("maybe");

            Assert.True(yes.isPlaying);
            Assert.False(no.isPlaying);
        }

        [Fact]
        public void TimelineUtilFindsAClipByDisplayNameThatLuaReadsAndMoves()
        {
            Clip<EventPlayableAsset>(0, 1);
            TimelineClip clip = m_Timeline.CreateTrack<TrackAsset>(null, "Second").CreateClip<DialogPlayableAsset>();
            clip.displayName = "hello";

            Assert.Same(clip, TimelineUtil.GetClip(m_Timeline, "hello"));
            Assert.Null(TimelineUtil.GetClip(m_Timeline, "Hello"));

            StartLua();
            // end is a Lua keyword, so it is read as clip['end']. With start 1.5 and duration 2,
            // end is 3.5, and graph time 2 is local time 2 − 1.5 = 0.5.
            State.DoString("function move(clip) clip.start = 1.5; clip.duration = 2; result = clip['end'] .. ' ' .. clip:ToLocalTime(2) .. ' ' .. clip.displayName end");
            State.GetFunction("move").Call(clip);
            Assert.Equal("3.5 0.5 hello", (string)Global("result"));
            Assert.Equal(1.5, clip.start);
            Assert.Equal(Vectrosity.Joins.Weld, Lua("Vectrosity.Joins.IntToEnum(1)"));
        }
    }
}
