using System.Collections.Generic;
using System.IO;
using System.Text;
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
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var bytes = new List<byte>();
            void Put(params object[] items)
            {
                foreach (object o in items)
                {
                    if (o is string s) bytes.AddRange(Encoding.ASCII.GetBytes(s));
                    else bytes.AddRange(new[] { (byte)((int)o >> 24), (byte)((int)o >> 16), (byte)((int)o >> 8), (byte)(int)o });
                }
            }
            Put(16, "ftypisom", 0, 36, "moov", 28, "mvhd", 0, 0, 0, 600, (int)(seconds * 600));
            File.WriteAllBytes(path, bytes.ToArray());
        }

        /// <summary>A component of T on an object activated once set has filled its fields.</summary>
        static T Add<T>(System.Action<T> set) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T c = go.AddComponent<T>();
            set(c);
            go.SetActive(true);
            return c;
        }

        MediaPlayerUtil PlayerUtil()
        {
            StartLua();
            State.DoString(@"
                calls = {}
                for _, key in ipairs({ 'kEventMetaDataReady', 'kEventReadyToPlay', 'kEventStarted', 'kEventFirstFrameReady', 'kEventFinishedPlaying' }) do
                    _G[key] = function(self) calls[#calls + 1] = key end
                end
                function reached(d) calls[#calls + 1] = d:get('tag') .. '@' .. d:get('time') end");
            return Add<MediaPlayerUtil>(u =>
            {
                u._mediaPlayer = new GameObject("A").AddComponent<MediaPlayer>();
                u.mediaPlayerB = new GameObject("B").AddComponent<MediaPlayer>();
                u.mediaDisplay = new GameObject("display").AddComponent<DisplayUGUI>();
            });
        }

        string Calls()
        {
            State.DoString("result = table.concat(calls, ' ')");
            return (string)Global("result");
        }

        [Fact]
        public void MediaPlayerUtilPlaysOnTheLoadingPlayerAndRaisesItsEventsToLuaInOrder()
        {
            Mp4(Application.streamingAssetsPath + "/Videos/a.mp4", 1f);
            MediaPlayerUtil util = PlayerUtil();
            foreach (string key in new[] { "kEventMetaDataReady", "kEventReadyToPlay", "kEventStarted", "kEventFirstFrameReady", "kEventFinishedPlaying" })
                util.AddListener(key, State.GetFunction(key), null);

            util.Play("a.mp4", true, false);
            Frames(1);
            Assert.Equal("kEventMetaDataReady kEventReadyToPlay kEventStarted kEventFirstFrameReady", Calls());
            Assert.Same(util.mediaPlayerB, util.PlayingPlayer);
            Assert.Same(util.mediaPlayerB, util.mediaDisplay.CurrentMediaPlayer);
            Assert.Equal("a.mp4", util.VideoFile);
            Assert.Equal(1000f, util.DurationMs);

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
            util.AddTimeReachedListenerOnce("q1", 1.5f, State.GetFunction("reached"), null);

            util.Play("a.mp4", true, false);
            float time = -1;
            for (int i = 0; i < 70; i++)
            {
                Frames(1);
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
            Frames(10, 0.1f);
            Assert.Equal(2000f, util.Time, 1f);

            util.Pause();
            Frames(5, 0.1f);
            Assert.False(util.IsPlaying);
            Assert.Equal(2000f, util.Time, 1f);

            util.Seek(0.5f);
            Assert.Equal(500f, util.Time);
            util.PlayAgain();
            Frames(5, 0.1f);
            Assert.True(util.IsPlaying);
            Assert.Equal(1500f, util.Time, 1f);
        }

        [Fact]
        public void MediaPlayerUtilReportsAMissingFileAsAnError()
        {
            MediaPlayerUtil util = PlayerUtil();
            util.AddListener("kEventMetaDataReady", State.GetFunction("kEventMetaDataReady"), null);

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

            editor.SetRunningTime(1f);
            Assert.Equal(0f, sequence.RunningTime);
            editor.OpenSequence(sequence);
            Assert.Equal(VSequenceEditor.StateType.Opening, editor.State);
            Frames(1);
            Assert.Equal(VSequenceEditor.StateType.Ready, editor.State);
            Assert.Equal(2.5f, sequence.Duration);
            Assert.True(editor.IsPlaying());

            editor.SetRunningTime(1.5f);
            Frames(3);
            Assert.False(editor.IsPlaying());
            Assert.Equal(1.5f, editor.GetCurrentTime());
            Assert.Equal(1.5f, sequence.RunningTime);
        }
    }
}
