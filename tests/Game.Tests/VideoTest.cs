/*
 * Tests video playback through MediaPlayerUtil, VSequence, VSequenceEditor, VSequencePlayer and
 * VSequenceStateMachineBehaviour against small MP4 headers written to disk. Helpers build each
 * component on an inactive object, so its fields are set before it wakes. They then start Lua with
 * recorder functions that append entries to a global calls table, and Calls joins that table for
 * the assertions. Each test writes its clip, builds a player, starts playback and advances time
 * with Frames. It then checks the event string, which player is showing, and times in milliseconds
 * for MediaPlayerUtil or seconds for the sequence classes.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using LuaInterface;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using Xunit;
using Zenlarel.Video;

namespace Game.Tests
{
    public class VideoTest : AppTest
    {
        /// <summary>An MP4 header (ftyp, moov with mvhd) for a clip of the given seconds.</summary>
        static void Mp4(string path, float seconds)
        {
            // Creates the target folder first, because the tests write into Videos and
            // AssetExtras/video folders that may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var bytes = new List<byte>();
            // Strings go in as ASCII and every other item is unboxed as int and written as four
            // big-endian bytes, so an item of any other type throws here.
            void Put(params object[] items)
            {
                foreach (object o in items)
                {
                    if (o is string s) bytes.AddRange(Encoding.ASCII.GetBytes(s));
                    else bytes.AddRange(new[] { (byte)((int)o >> 24), (byte)((int)o >> 16), (byte)((int)o >> 8), (byte)(int)o });
                }
            }
            // Writes a 16-byte ftyp box and a 36-byte moov box holding a 28-byte mvhd box:
            // version/flags, two zero timestamps, timescale 600 and the duration in those units.
            // For 2.5 seconds this gives 1500, which reads back as 1500/600 = 2.5 s. The cast
            // truncates, so the duration is rounded down to the nearest 1/600 s.
            Put(16, "ftypisom", 0, 36, "moov", 28, "mvhd", 0, 0, 0, 600, (int)(seconds * 600));
            File.WriteAllBytes(path, bytes.ToArray());
        }

        /// <summary>A component of T on an object activated once set has filled its fields.</summary>
        static T Add<T>(System.Action<T> set) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            // Deactivating before AddComponent holds back Unity's Awake and OnEnable until
            // SetActive(true) below, so the component starts with the references that set
            // assigned.
            go.SetActive(false);
            T c = go.AddComponent<T>();
            set(c);
            go.SetActive(true);
            return c;
        }

        /// <summary>
        /// Starts Lua with a function per key that records the key and its arguments in calls, and
        /// hands each to add.
        /// </summary>
        static void Listen(System.Action<string, LuaFunction> add, params string[] keys)
        {
            StartLua();
            // Must run before the key loop, because each key's function is built by record. calls
            // starts empty, so Calls returns an empty string until something fires.
            State.DoString(@"
                calls = {}
                function reached(d) calls[#calls + 1] = d:get('tag') .. '@' .. d:get('time') end
                function record(key)
                    return function(...)
                        local t = { key }
                        for _, v in ipairs({ ... }) do t[#t + 1] = tostring(v) end
                        calls[#calls + 1] = table.concat(t, ',')
                    end
                end");
            foreach (string key in keys)
            {
                // Binds a Lua global named after the key, so each event logs as its key followed
                // by its arguments, joined with commas.
                State.DoString(key + " = record('" + key + "')");
                add(key, State.GetFunction(key));
            }
        }

        static MediaPlayerUtil PlayerUtil(params string[] keys)
        {
            var util = Add<MediaPlayerUtil>(u =>
            {
                // Gives the util two players and a display before activation; the tests check that
                // playback moves to B once the clip has loaded.
                u._mediaPlayer = new GameObject("A").AddComponent<MediaPlayer>();
                u.mediaPlayerB = new GameObject("B").AddComponent<MediaPlayer>();
                u.mediaDisplay = new GameObject("display").AddComponent<DisplayUGUI>();
            });
            Listen((key, f) => util.AddListener(key, f, null), keys);
            return util;
        }

        static VSequencePlayer SequencePlayer(bool doubleBuffering = true)
        {
            var player = Add<VSequencePlayer>(p =>
            {
                // Copies the flag before activation so the player starts in the buffering mode the
                // test asked for; the no-double-buffering test expects every clip on A.
                p.m_DoubleBuffering = doubleBuffering;
                p.animator = p.gameObject.AddComponent<Animator>();
                p.mediaPlayerA = new GameObject("A").AddComponent<MediaPlayer>();
                p.mediaPlayerB = new GameObject("B").AddComponent<MediaPlayer>();
                p.mediaDisplay = new GameObject("display").AddComponent<DisplayUGUI>();
            });
            Listen((key, f) => player.AddListener(key, f, null), "kEventOpenVideo", "kEventFirstFrameReady", "kEventKeyFrame", "kEventFinishedPlaying");
            return player;
        }

        string Calls()
        {
            // Joins the entries with single spaces and reads the result back through a Lua global.
            State.DoString("result = table.concat(calls, ' ')");
            return (string)Global("result");
        }

        [Fact]
        public void MediaPlayerUtilPlaysOnTheLoadingPlayerAndRaisesItsEventsToLuaInOrder()
        {
            Mp4(Application.streamingAssetsPath + "/Videos/a.mp4", 1f);
            MediaPlayerUtil util = PlayerUtil("kEventMetaDataReady", "kEventReadyToPlay", "kEventStarted", "kEventFirstFrameReady", "kEventFinishedPlaying");

            util.Play("a.mp4", true, false);
            // After one frame the four load events have reached Lua in order, the display shows
            // player B, and the duration reads 600/600 s = 1000 ms.
            Frames(1);
            Assert.Equal("kEventMetaDataReady kEventReadyToPlay kEventStarted kEventFirstFrameReady", Calls());
            Assert.Same(util.mediaPlayerB, util.PlayingPlayer);
            Assert.Same(util.mediaPlayerB, util.mediaDisplay.CurrentMediaPlayer);
            Assert.Equal("a.mp4", util.VideoFile);
            Assert.Equal(1000f, util.DurationMs);

            // Thirty frames into the one-second clip it is still playing; two more frames and it
            // has stopped and raised kEventFinishedPlaying last.
            Frames(29);
            Assert.True(util.IsPlaying);
            Frames(2);
            Assert.False(util.IsPlaying);
            Assert.EndsWith("kEventFirstFrameReady kEventFinishedPlaying", Calls());
        }

        [Fact]
        public void MediaPlayerUtilCallsATimeReachedListenerOnceNearItsTime()
        {
            Mp4(Application.streamingAssetsPath + "/Videos/a.mp4", 2f);
            MediaPlayerUtil util = PlayerUtil();
            util.AddTimeReachedListenerOnce("q1", 1f, State.GetFunction("reached"), null);
            // A second registration under the same tag at 1.5 s must yield no second call, because
            // the expected log holds only q1@1.
            util.AddTimeReachedListenerOnce("q1", 1.5f, State.GetFunction("reached"), null);

            util.Play("a.mp4", true, false);
            float time = -1;
            for (int i = 0; i < 70; i++)
            {
                Frames(1);
                // The -1 marks that no call has been seen yet, so this records util.Time from the
                // first frame where the callback has run; the range checks that this is within 150
                // ms of 1000.
                if (time < 0 && Calls() != "") time = util.Time;
            }
            Assert.Equal("q1@1", Calls());
            Assert.InRange(time, 850f, 1150f);
        }

        [Fact]
        public void MediaPlayerUtilSeeksPausesPlaysAgainAndChangesTheRate()
        {
            Mp4(Application.streamingAssetsPath + "/Videos/a.mp4", 10f);
            MediaPlayerUtil util = PlayerUtil();
            util.Play("a.mp4", true, true);
            Frames(1);

            util.PlaybackRate = 2f;
            // Ten frames of 0.1 s at rate 2 advance the clip by 10 × 0.1 × 2 = 2 s, read back as
            // 2000 ms.
            Frames(10, 0.1f);
            Assert.Equal(2000f, util.Time, 1f);

            util.Pause();
            Frames(5, 0.1f);
            Assert.False(util.IsPlaying);
            Assert.Equal(2000f, util.Time, 1f);

            // Seek takes seconds and applies at once: 0.5 reads back as 500 ms before any frame.
            util.Seek(0.5f);
            Assert.Equal(500f, util.Time);
            // The rate of 2 still holds after the pause, so five 0.1 s frames take 500 ms to 1500.
            util.PlayAgain();
            Frames(5, 0.1f);
            Assert.True(util.IsPlaying);
            Assert.Equal(1500f, util.Time, 1f);
        }

        [Fact]
        public void MediaPlayerUtilReportsAMissingFileAsAnError()
        {
            MediaPlayerUtil util = PlayerUtil("kEventMetaDataReady");

            // No clip is written for this name, so loading fails and is logged with its Videos
            // path. No Lua event fires and VideoFile stays null.
            util.Play("missing.mp4", true, false);
            Frames(2);
            Assert.Contains(Log, m => m.Contains("Loading failed") && m.Contains("Videos/missing.mp4"));
            Assert.Equal("", Calls());
            Assert.Null(util.VideoFile);
        }

        [Fact]
        public void VSequenceKeepsDurationAboveZeroAndRunningTimeWithinIt()
        {
            var sequence = new VSequence();
            // Duration has a floor of 0.1, and RunningTime is clamped to the range 0 to Duration,
            // as the next asserts show.
            sequence.Duration = -5;
            Assert.Equal(0.1f, sequence.Duration);
            sequence.Duration = 10;
            sequence.RunningTime = 12;
            Assert.Equal(10f, sequence.RunningTime);
            sequence.RunningTime = -3;
            Assert.Equal(0f, sequence.RunningTime);
        }

        [Fact]
        public void VSequenceEditorReadsTheDurationAndSetsARunningTimePaused()
        {
            Mp4(TempDir + "/AssetExtras/video/intro.mp4", 2.5f);
            var editor = Add<VSequenceEditor>(e => e.mediaPlayer = new GameObject("player").AddComponent<MediaPlayer>());
            var sequence = new VSequence { filePath = "intro.mp4" };

            // The editor has no sequence open yet, so this call leaves the sequence's running time
            // at 0.
            editor.SetRunningTime(1f);
            Assert.Equal(0f, sequence.RunningTime);
            editor.OpenSequence(sequence);
            Assert.Equal(VSequenceEditor.StateType.Opening, editor.State);
            // The editor stays Opening until a frame has passed. After it the editor is Ready, has
            // read 2.5 s from the header and is playing.
            Frames(1);
            Assert.Equal(VSequenceEditor.StateType.Ready, editor.State);
            Assert.Equal(2.5f, sequence.Duration);
            Assert.True(editor.IsPlaying());

            // Setting a running time stops playback within three frames. The time holds at 1.5 s
            // and is written back into the sequence.
            editor.SetRunningTime(1.5f);
            Frames(3);
            Assert.False(editor.IsPlaying());
            Assert.Equal(1.5f, editor.GetCurrentTime());
            Assert.Equal(1.5f, sequence.RunningTime);
        }

        [Fact]
        public void VSequencePlayerSwapsOnTheFirstFrameFiresKeyFramesAndTellsTheAnimatorAtTheEnd()
        {
            Mp4(TempDir + "/AssetExtras/video/a.mp4", 1f);
            Mp4(TempDir + "/AssetExtras/video/b.mp4", 2f);
            VSequencePlayer player = SequencePlayer();
            player.AddKeyFrames("a.mp4", new List<VSequence.KeyFrame> { new VSequence.KeyFrame { name = "k1", time = 0.5f } });

            player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, "a.mp4");
            // kEventOpenVideo reaches Lua during the open call itself, before any frame.
            Assert.Equal("kEventOpenVideo", Calls());
            Frames(1);
            Assert.Equal("kEventOpenVideo kEventFirstFrameReady", Calls());
            Assert.Same(player.mediaPlayerB, player.PlayingPlayer);
            Assert.Same(player.mediaPlayerB, player.mediaDisplay.CurrentMediaPlayer);
            Assert.Equal("a.mp4", player.PlayingVideoFile);

            Frames(20);
            // Key-frame events carry the file, the key-frame name and its time, and this one has
            // fired by 0.5 s into clip a.
            Assert.EndsWith("kEventKeyFrame,a.mp4,k1,0.5", Calls());
            Frames(12);
            // Reaching the end sets the animator's finishedPlaying bool and raises
            // kEventFinishedPlaying.
            Assert.True(player.animator.GetBool("finishedPlaying"));
            Assert.Equal("kEventOpenVideo kEventFirstFrameReady kEventKeyFrame,a.mp4,k1,0.5 kEventFinishedPlaying", Calls());

            // Reopening the playing file rewinds it, with no load.
            player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, "a.mp4");
            // Rewinding the same file raises no new event, because the log still ends with the
            // finish.
            Assert.Equal(0f, player.GetCurrentTime());
            Assert.True(player.IsPlaying());
            Assert.EndsWith("kEventFinishedPlaying", Calls());

            // The rate applies to the playing player, and to the next one at the swap.
            player.PlaybackRate = 2f;
            Assert.Equal(2f, player.mediaPlayerB.Control.GetPlaybackRate());
            player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, "b.mp4");
            Frames(1);
            Assert.Same(player.mediaPlayerA, player.PlayingPlayer);
            Assert.False(player.mediaPlayerB.Control.IsPlaying());
            // The new clip loaded on A and took over after one frame, with B stopped. It carries
            // rate 2, so three 0.1 s frames give 0.6 s.
            Frames(3, 0.1f);
            Assert.Equal(0.6f, player.GetCurrentTime(), 3);
        }

        [Fact]
        public void VSequencePlayerWithoutDoubleBufferingLoadsShowsAndPlaysEveryClipOnPlayerA()
        {
            Mp4(TempDir + "/AssetExtras/video/a.mp4", 1f);
            Mp4(TempDir + "/AssetExtras/video/b.mp4", 2f);
            VSequencePlayer player = SequencePlayer(false);

            // With double buffering off, each clip loads, shows and plays on A. Two frames per
            // clip raise only the open and first-frame events.
            foreach (string file in new[] { "a.mp4", "b.mp4" })
            {
                player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, file);
                Frames(2);
                Assert.Same(player.mediaPlayerA, player.PlayingPlayer);
                Assert.Same(player.mediaPlayerA, player.mediaDisplay.CurrentMediaPlayer);
                Assert.EndsWith(file, player.mediaPlayerA.m_VideoPath);
                Assert.True(player.IsPlaying());
            }
            Assert.Equal("kEventOpenVideo kEventFirstFrameReady kEventOpenVideo kEventFirstFrameReady", Calls());
        }

        [Fact]
        public void EnteringAStateClearsFinishedPlayingAndOpensTheSequenceWithItsKeyFrames()
        {
            Mp4(TempDir + "/AssetExtras/video/intro.mp4", 1f);
            VSequencePlayer player = SequencePlayer();
            var sequence = new VSequence { filePath = "intro.mp4" };
            sequence.keyFrames.Add(new VSequence.KeyFrame { name = "wave", time = 0.25f });
            var controller = new RuntimeAnimatorController();
            controller.AddState(0, "intro", 1f, new VSequenceStateMachineBehaviour { sequence = sequence });
            // Set to true beforehand so the test can see that entering the state clears it.
            player.animator.SetBool("finishedPlaying", true);
            player.animator.runtimeAnimatorController = controller;

            Frames(1);
            Assert.False(player.animator.GetBool("finishedPlaying"));
            Assert.StartsWith("kEventOpenVideo", Calls());
            // The wave key frame at 0.25 s has fired on intro.mp4 after eleven frames in all.
            Frames(10);
            Assert.Equal("kEventOpenVideo kEventFirstFrameReady kEventKeyFrame,intro.mp4,wave,0.25", Calls());
            Assert.Equal("intro.mp4", player.PlayingVideoFile);

            // With randomize on, one pick gives both the key frames and the file.
            Mp4(TempDir + "/AssetExtras/video/other.mp4", 1f);
            var other = new VSequence { filePath = "other.mp4" };
            other.keyFrames.Add(new VSequence.KeyFrame { name = "jump", time = 0.25f });
            var random = new RuntimeAnimatorController();
            random.AddState(0, "any", 1f, new VSequenceStateMachineBehaviour {
                randomize = true, sequenceList = new List<VSequence> { sequence, other } });
            // Seeding Unity's random generator makes the pick repeat from run to run. The
            // assertion accepts either pick, but the key-frame name must match the file that was
            // picked.
            UnityEngine.Random.InitState(1);
            player.animator.runtimeAnimatorController = random;
            Frames(11);
            string file = player.PlayingVideoFile;
            Assert.EndsWith("kEventKeyFrame," + file + "," + (file == "intro.mp4" ? "wave" : "jump") + ",0.25", Calls());
        }
    }
}
