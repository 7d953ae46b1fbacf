/*
 * Plays videos for Lua scripts using two media players in turns. Play opens a file in the loading
 * player; when that player reports its first frame, SwapPlayers pauses the old one and makes the
 * new one the playing player shown by the display. Player events become named notifications on an
 * internal emitter that Lua code subscribes to. Update polls the playing time so one-shot
 * time-point listeners fire near their moment. The looping flag and playback rate are applied to
 * the new player at the swap, and application focus and pause events pause and resume the playing
 * player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using RenderHeads.Media.AVProVideo;
using LuaInterface;
using System.IO;
using Zenlarel;

public class MediaPlayerUtil : MonoBehaviour
{
	public MediaPlayer _mediaPlayer;
	public MediaPlayer mediaPlayerB;
	public DisplayUGUI mediaDisplay;

	public const string kEventMetaDataReady = "kEventMetaDataReady";
	public const string kEventReadyToPlay = "kEventReadyToPlay";
	public const string kEventStarted = "kEventStarted";
	public const string kEventFirstFrameReady = "kEventFirstFrameReady";
	public const string kEventFinishedPlaying = "kEventFinishedPlaying";
	public const string kEventTimeReached = "kEventTimeReached";

	private MediaPlayer _loadingPlayer;
	private PlayState m_playState = PlayState.None;
	private float m_PlaybackRate = 1f;
	private string m_VideoRelativeLocation;
	private bool m_bLooping;
	private bool m_PausedByApp;

	private string m_LoadingVideoFile;
	private string m_VideoFile;

	private enum PlayState {
		None,
		Prepare,
		Play
	}

	//---仿照lua的emitter，监听事件

	private class _TimePoint
	{
		/// <summary>
		/// t is in seconds; the -1 default keeps a point from firing until it is set.
		/// </summary>
		public string tag;
		public float t = -1;
	}

	private class _LuaListenerItem : LuaEventListener
	{
		public List<_TimePoint> timePoints = new List<_TimePoint>();
	}

	private class _LuaEventEmitter : LuaEventEmitter<_LuaListenerItem>
	{
		public void AddTimeReachedListenerOnce(string tag, float reachedTime, LuaFunction luaFunc, LuaTable luaTable)
		{
			// Always registers under kEventTimeReached. One listener item is kept per Lua function
			// and table pair, and its points are keyed by tag, so a repeated tag is ignored even
			// with a different time.
			string key = kEventTimeReached;

			if (string.IsNullOrEmpty(key))
				return;

			List<_LuaListenerItem> listeners;
			if (!m_Listeners.TryGetValue(key, out listeners))
			{
				listeners = new List<_LuaListenerItem>();
				m_Listeners.Add(key, listeners);
			}

			_LuaListenerItem item = listeners.Find(x => x.luaTable == luaTable && x.luaFunc == luaFunc);

			if (item == null) {
				item = new _LuaListenerItem ();
				item.luaFunc = luaFunc;
				item.luaTable = luaTable;
				listeners.Add (item);
			}

			_TimePoint point = item.timePoints.Find(x => x.tag == tag);
			if (point != null) {
				// 同一个TIMEPOINT，只能添加一个
				return;
			}

			point = new _TimePoint();
			point.t = reachedTime;
			point.tag = tag;
			item.timePoints.Add (point);
		}

		/// <summary>
		/// currentTime is in milliseconds while points hold seconds, and a point fires when the two
		/// differ by under 150 ms. For t = 2.5 the target is 2500, so 2400 fires (delta 100) but
		/// 2350 does not (delta 150). A fired point is notified with its time and tag, then
		/// removed, and a listener with no points left is dropped. Both loops run backwards so
		/// removals do not shift entries still to be visited.
		/// </summary>
		public void CheckTimeReached(float currentTime)
		{
			string key = kEventTimeReached;
		
			List<_LuaListenerItem> listeners;
			if (!m_Listeners.TryGetValue(key, out listeners))
				return;

			// 负责遍历检查时间点
			for (int i = listeners.Count - 1; i >= 0; i--)
			{
				_LuaListenerItem item = listeners [i];
				for (int j = item.timePoints.Count - 1; j >= 0; j--) {
					_TimePoint point = item.timePoints [j];
					float delta = Mathf.Abs(currentTime - point.t * 1000f);
					if (point.t >= 0 && delta < 150) {
						Debug.Log ("delta:" + delta);
						DynamicDictionary d = new DynamicDictionary ();
						d.set ("time", point.t);
						d.set ("tag", point.tag);
						Notify (key, d);

						item.timePoints.RemoveAt (j);
					}

					if (item.timePoints.Count <= 0) {
						// The Lua function is released only when the listener has no table.
						if (listeners [i].luaTable == null)
							SafeRelease (ref listeners [i].luaFunc);
						listeners.RemoveAt (i);
					}
				}
			}

			// Drops the key once no time listener remains, so later checks return at once.
			if (listeners.Count <= 0)
				m_Listeners.Remove(key);
		}

	}

	private _LuaEventEmitter emitter = new _LuaEventEmitter();
	//---

	//模拟器模式：视频全部存放于项目目录下的Videos
	private bool videoSimulationMode{
		get{
			// True only in the Windows or macOS editor, where the setting defaults to true; built
			// players always get false.
			if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
				return SettingManager.Instance.GetValue<bool> ("videoSimulationMode",true);
			return false;
		}
	}

	public MediaPlayer PlayingPlayer
	{
		get 
		{
			// Whichever player is not loading counts as the playing one. Awake sets B as the
			// loading player, so A counts as playing until the first video is swapped in.
			if (LoadingPlayer == _mediaPlayer)
				return mediaPlayerB;
			return _mediaPlayer;
		}
	}

	public MediaPlayer LoadingPlayer
	{
		get {
			return _loadingPlayer;
		}
	}

	public bool Loop
	{
		// Sets looping only on the current player, not m_bLooping, so the next swap still applies
		// the value given to the last Play.
		set{ PlayingPlayer.m_Loop = value;}
	}

	public string VideoPath
	{
		get{ return PlayingPlayer.m_VideoPath;}
	}

	public bool IsPlaying
	{
		get{ return PlayingPlayer.Control.IsPlaying ();}
	}

    public float Time
    {
        get { return PlayingPlayer.Control.GetCurrentTimeMs(); }
    }

	public float DurationMs
	{
		get{ return this.PlayingPlayer.Info.GetDurationMs ();}
	}

	public string LoadingVideoFile
	{
		get{ return m_LoadingVideoFile;}
		set{m_LoadingVideoFile = value;}
	}

	public string VideoFile
	{
		get{ return m_VideoFile;}
	}

	public float PlaybackRate
	{
		get{ return m_PlaybackRate;}
		set{ 
			m_PlaybackRate = value;
			if (PlayingPlayer != null && PlayingPlayer.Control != null)
				PlayingPlayer.Control.SetPlaybackRate (m_PlaybackRate);
		}
	}

	void Awake()
	{
		// B starts as the loading player, so the first Play loads into B while A counts as
		// playing.
		_loadingPlayer = mediaPlayerB;
	}

	// Use this for initialization
	void Start ()
	{
		if (PlayingPlayer) 
		{
			PlayingPlayer.Events.AddListener (OnMediaPlayerEvent);
			// The loading player's listener is added only when the playing player exists too; both
			// players route into OnMediaPlayerEvent.
			if (LoadingPlayer) 
			{
				LoadingPlayer.Events.AddListener (OnMediaPlayerEvent);
			}
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if (PlayingPlayer!=null && PlayingPlayer.Control!=null) 
		{
			float now = 0f;
			// While a new video prepares, time points are checked against 0 rather than the old
			// player's time, so only points under 0.15 s can fire before the swap.
			if (m_playState == PlayState.Prepare) {//准备状态，播放时间强制用0
				now = 0f;
			} else {//playing
				now = PlayingPlayer.Control.GetCurrentTimeMs ();
			}
			emitter.CheckTimeReached (now);
		}
	}

	public void Play(string filePath, bool relativeToStreamingAssetsFolder ,bool loop)
	{
		// Streaming assets take priority over editor simulation mode. Otherwise the file is
		// checked under GameSettings.DataPathV2 in resource/module/video, and if it is absent
		// there the relative path falls back to resource/video.
		MediaPlayer.FileLocation fileLocation = MediaPlayer.FileLocation.AbsolutePathOrURL;
		if (relativeToStreamingAssetsFolder)
		{
			fileLocation = MediaPlayer.FileLocation.RelativeToStreamingAssetsFolder;
			m_VideoRelativeLocation = "Videos/";
		} 
		else if(videoSimulationMode){
			fileLocation = MediaPlayer.FileLocation.RelativeToProjectFolder;
			m_VideoRelativeLocation = "Videos/";
		}
		else
		{
			fileLocation = MediaPlayer.FileLocation.RelativeToPeristentDataFolder;
			m_VideoRelativeLocation = string.Format ("{0}/{1}/{2}/{3}/","Zenlarel".ToLower(),"resource","module","video");

			string path = string.Format("{0}/{1}/{2}/{3}",GameSettings.DataPathV2,"resource","module","video");
			if(!File.Exists( path +"/"+ filePath)){
				m_VideoRelativeLocation = string.Format ("{0}/{1}/{2}/","Zenlarel".ToLower(),"resource","video");
			}
		}

        // These values stay pending until SwapPlayers applies them; until then VideoFile still
        // names the previous video.
        m_LoadingVideoFile = filePath;
		m_bLooping = loop;
		m_playState = PlayState.Prepare;
        LoadingPlayer.PlatformOptionsAndroid.path = m_VideoRelativeLocation + m_LoadingVideoFile;
        LoadingPlayer.OpenVideoFromFile(fileLocation, m_VideoRelativeLocation + m_LoadingVideoFile, true);
    }

	//跳转到n秒播放
	public void Seek(float t)
	{
        if (PlayingPlayer != null)
        {
            // t is in seconds and the player seeks in milliseconds, so Seek(2) goes to 2000 ms.
            PlayingPlayer.Control.Seek(t*1000);
        }
	}

	public void Pause()
	{
		if (PlayingPlayer != null)
			PlayingPlayer.Control.Pause();
	}

	public void PlayAgain()
	{
		// Returns Update to checking time points against the real playing time.
		m_playState = PlayState.Play;
		PlayingPlayer.Play ();
	}

	private void OnMediaPlayerEvent(MediaPlayer mediaPlayer, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
	{
		switch (eventType) 
		{
			case MediaPlayerEvent.EventType.MetaDataReady:
				Notify (kEventMetaDataReady, null);
				break;
			case MediaPlayerEvent.EventType.ReadyToPlay:
				Notify (kEventReadyToPlay, null);
				break;
			case MediaPlayerEvent.EventType.Started:
				Notify (kEventStarted, null);
				break;
			case MediaPlayerEvent.EventType.FirstFrameReady:
				// Swapping before notifying means kEventFirstFrameReady handlers already see the
				// new video as PlayingPlayer.
				SwapPlayers ();
				Notify (kEventFirstFrameReady, null);
				break;
			case MediaPlayerEvent.EventType.FinishedPlaying:
				Notify (kEventFinishedPlaying, null);
			break;
		}
	}

	private void SwapPlayers()
	{
		// Pauses the outgoing player; flipping _loadingPlayer then makes the other one the playing
		// player, since PlayingPlayer is derived from it.
		PlayingPlayer.Control.Pause ();

		if (LoadingPlayer == _mediaPlayer)
		{
			_loadingPlayer = mediaPlayerB;
		}
		else
		{
			_loadingPlayer = _mediaPlayer;
		}

        // Rate and looping are reapplied here because the PlaybackRate setter and Play only
        // reached the previous player.
        PlayingPlayer.Control.SetPlaybackRate(m_PlaybackRate);
        PlayingPlayer.Control.SetLooping(m_bLooping);
        m_playState = PlayState.Play;
		m_VideoFile = m_LoadingVideoFile;

        mediaDisplay.CurrentMediaPlayer = PlayingPlayer;
    }
		
	/// lua function
	public void AddListener(string key, LuaFunction luaFunc, LuaTable luaTable)
	{
		emitter.AddListener (key, luaFunc, luaTable);
	}

	public void AddTimeReachedListenerOnce(string tag, float reachedTime, LuaFunction luaFunc, LuaTable luaTable)
	{
		emitter.AddTimeReachedListenerOnce (tag, reachedTime, luaFunc, luaTable);
	}

	public void RemoveListener(string key, LuaFunction luaFunc, LuaTable luaTable)
	{
		emitter.RemoveListener (key, luaFunc, luaTable);
	}

	public void RemoveAllListeners(LuaTable luaTable)
	{
		emitter.RemoveAllListeners (luaTable);
	}

	public void RemoveAllListeners(string key)
	{
		emitter.RemoveAllListeners (key);
	}

	public void Clear()
	{
		emitter.Clear ();
	}

	public void Notify(string key, DynamicDictionary args)
	{
		emitter.Notify (key, args);
	}

	private void OnDestroy()
	{
		Clear ();
	}

	private void OnApplicationFocus(bool isFocus )
	{
		if (isFocus) {
			Debug.Log ("OnApplicationFocus1");
            // Focus and pause events both resume only a player they paused and pause only a playing
            // one, so a player that is stopped, finished or paused by the user stays as it is.
            if (m_PausedByApp && PlayingPlayer != null && PlayingPlayer.Control != null && PlayingPlayer.Control.IsPaused())
            {
                PlayingPlayer.Play();
            }
            m_PausedByApp = false;
		} else {
			Debug.Log ("OnApplicationFocus2");
            if (PlayingPlayer != null && PlayingPlayer.Control != null && PlayingPlayer.Control.IsPlaying ()) {
				PlayingPlayer.Pause ();
				m_PausedByApp = true;
			}
		}
	}

	private void OnApplicationPause(bool isPause)
	{
		if (isPause) {
			Debug.Log ("OnApplicationPause1");
			if (PlayingPlayer != null && PlayingPlayer.Control != null&& PlayingPlayer.Control.IsPlaying ()) {
				PlayingPlayer.Pause ();
				m_PausedByApp = true;
			}
		} else {
			Debug.Log ("OnApplicationPause2");
			if (m_PausedByApp && PlayingPlayer != null && PlayingPlayer.Control != null&& PlayingPlayer.Control.IsPaused()) {
				PlayingPlayer.Play ();
			}
			// The flag is cleared on resume even when nothing was resumed, so a later pause by the
			// user is not undone by a focus event.
			m_PausedByApp = false;
		}
	}
}
