/*
 * Wraps a speech-to-text service and the shared AudioRecordingManager singleton as a Module.
 * StartRecording can fill the recognizer config before capture begins. StopRecording ends capture,
 * boosts the samples and stores the clip under a caller key. The service's result, error and
 * timeout callbacks are registered in OnEnable and removed in OnDisable; they clear the busy flag
 * and notify listeners. Stored clips can then be fetched by key, cut into chunks or saved to disk.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Collections.Generic;
using Zenlarel;
using Zenlarel.Speech;

public class SpeechToTextUtil : Module
{
    public const string kOnRecognized = "kOnRecognized";
    public const string kOnTimeout = "kOnTimeout";

    /// <summary>
    /// Set when recording starts and cleared only by the three service callbacks, so it stays true
    /// after StopRecording until recognition reports back, unlike m_IsRecording.
    /// </summary>
    private bool m_IsRecordingOrRecognizing = false;

    [SerializeField]
    private SpeechToTextService m_SpeechToTextService;

    /// <summary>
    /// Write-only; it forwards to the shared recorder singleton, so it affects every user of that
    /// instance.
    /// </summary>
    public int MinRecordingLengthInSeconds
    {
        set { Zenlarel.Utilities.MonoSingleton<AudioRecordingManager>.Instance.MinRecordingLengthInSeconds = value; }
    }

    public int MaxRecordingLengthInSeconds
    {
        set { Zenlarel.Utilities.MonoSingleton<AudioRecordingManager>.Instance.MaxRecordingLengthInSeconds = value; }
    }

    private bool m_IsRecording = false;
    private Dictionary<string, AudioClip> m_AudioClips = new Dictionary<string, AudioClip>();

    public bool IsRecordingOrRecognizing
    {
        get
        {
            return this.m_IsRecordingOrRecognizing;
        }
    }

    /// <summary>
    /// Returns the simulation path when the pocketsphinxSimulationMode setting is true, otherwise a
    /// pocketsphinx folder under the module resource path.
    /// </summary>
    public string PocketsphinxModelPath
    {
        get
        {
            if (SettingManager.Instance.GetValue<bool>("pocketsphinxSimulationMode", false))
                return PathUtil.pocketsphinxSimulationPath;
            else
                return $"{SettingManager.Instance.moduleResourcePath}pocketsphinx/";
        }
    }

    private void Awake()
    {
        // Gives the shared recorder a 60-second cap at startup; MaxRecordingLengthInSeconds can
        // replace it later.
        Zenlarel.Utilities.MonoSingleton<AudioRecordingManager>.Instance.MaxRecordingLengthInSeconds = 60;
    }

    void OnEnable()
    {
        // Paired with the unregister calls in OnDisable, so a disabled module gets no callbacks.
        this.m_SpeechToTextService.RegisterOnTextResult(OnTextResult);
        this.m_SpeechToTextService.RegisterOnError(OnError);
        this.m_SpeechToTextService.RegisterOnRecordingTimeout(OnRecordingTimeout);
    }

    void OnDisable()
    {   
        var audioRecordingManager = Zenlarel.Utilities.MonoSingleton<AudioRecordingManager>.Instance;
        if (audioRecordingManager != null)
        {
            // Clears the recorder's last clip; clips already kept in m_AudioClips remain.
            audioRecordingManager.RecordedAudio = null;
        }
        this.m_SpeechToTextService.UnregisterOnTextResult(OnTextResult);
        this.m_SpeechToTextService.UnregisterOnError(OnError);
        this.m_SpeechToTextService.UnregisterOnRecordingTimeout(OnRecordingTimeout);
    }

    /// <summary>
    /// 需要使用默认配置，须传入exemplar text
    /// </summary>
    /// <param name="text"></param>
    /// <param name="useDefaultConfig"></param>
    public void StartRecording(string text, bool useDefaultConfig)
    {
        // Calls made while recording are ignored, so a second start neither restarts nor
        // reconfigures.
        if (!this.m_IsRecording)
        {
            this.m_IsRecording = true;
            this.m_IsRecordingOrRecognizing = true;

            // The default setup points -hmm, -lm and -dict at the simulation path regardless of
            // PocketsphinxModelPath, stores text as exemplar and turns on enable_wer.
            if (useDefaultConfig)
            {
                var languageConfig = this.m_SpeechToTextService.Config;
                languageConfig.SetString("-hmm", PathUtil.pocketsphinxSimulationPath + "en-us-adapt");
                languageConfig.SetString("-lm", PathUtil.pocketsphinxSimulationPath + "lm/picturebook.lm");
                languageConfig.SetString("-dict", PathUtil.pocketsphinxSimulationPath + "lm/picturebook.dic");
                languageConfig.SetString("exemplar", text);
                languageConfig.SetBoolean("enable_wer", true);
            }
            
            this.m_SpeechToTextService.StartRecording();
        }
    }

    public void StopRecording(string key)
    {
        // Does nothing unless StartRecording began a recording; m_IsRecordingOrRecognizing stays
        // set for the recognition callbacks.
        if (this.m_IsRecording)
        {
            this.m_IsRecording = false;
            this.m_SpeechToTextService.StopRecording();
            var audioClip = Zenlarel.Utilities.MonoSingleton<AudioRecordingManager>.Instance.RecordedAudio;

            // The buffer size is frequency times length, rounded up; for example, 16000 Hz × 2.5 s
            // = 40000 floats. The data passes through IncreaseDecibel with 10 and is written back
            // into the same clip.
            var data = new float[Mathf.CeilToInt(audioClip.frequency * audioClip.length)];
            audioClip.GetData(data, 0);
            Zenlarel.Utilities.MonoSingleton<AudioRecordingManager>.Instance.IncreaseDecibel(data, 10);
            audioClip.SetData(data, 0);

            // Reusing a key replaces the earlier clip.
            if (this.m_AudioClips.ContainsKey(key))
            {
                this.m_AudioClips[key] = audioClip;
            }
            else
                this.m_AudioClips.Add(key, audioClip);

            // Each stop also writes the clip to the same fixed file name under dataPath.
            SavWav.Save($"{SettingManager.Instance.dataPath}hello.wav", audioClip);
        }
    }

    /// <summary>
    /// 获取录制的音频
    /// </summary>
    public AudioClip GetRecordedAudio(string key)
    {
        AudioClip audioClip = null;
        if (this.m_AudioClips.TryGetValue(key, out audioClip))
            return audioClip;
        else
            return null;
    }

    /// <summary>
    /// Returns a new clip and leaves the source as it was. Example: a 5 s clip at 16000 Hz with
    /// offset 4 and length 3 is clamped to 1 s, so 16000 floats are read starting at sample 64000.
    /// </summary>
    public AudioClip GetChunkOfAudio(AudioClip audioClip, float offsetInSeconds, float chunkLengthInSeconds)
    {
        if (chunkLengthInSeconds <= 0)
        {
            Debug.LogError("Audio chunk length cannot be less than or equal to 0.");
            return null;
        }

        // Checked before the negative-offset clamp, so any offset at or past the end gives null.
        if (offsetInSeconds >= audioClip.length)
        {
            Debug.LogError("Offset cannot be greater than or equal to the recorded audio length.");
            return null;
        }

        if (offsetInSeconds < 0)
        {
            Debug.LogWarning("Chunk offset is less than 0. Clamping to 0.");
            offsetInSeconds = 0;
        }

        if ((offsetInSeconds + chunkLengthInSeconds) > audioClip.length)
        {
            Debug.LogWarning("Chunk offset + length is greater than the recorded audio length. Clamping chunk length.");
            chunkLengthInSeconds = audioClip.length - offsetInSeconds;
        }

        var audioData = new float[Mathf.CeilToInt(audioClip.frequency * chunkLengthInSeconds)];
        audioClip.GetData(audioData, Mathf.FloorToInt(audioClip.frequency * offsetInSeconds));

        Zenlarel.Utilities.MonoSingleton<AudioRecordingManager>.Instance.IncreaseDecibel(audioData, 10);

        var newAudioClip = AudioClip.Create("AudioChunk", audioData.Length, audioClip.channels, audioClip.frequency, false);
        newAudioClip.SetData(audioData, 0);

        return newAudioClip;
    }

    /// <summary>
    /// Static, so it can save any clip, not only stored ones; it returns SavWav.Save's result.
    /// </summary>
    public static bool SaveAudioClipToFile(string filePath, AudioClip audioClip)
    {
        PathUtil.CreateDirectoryIfNotExists(filePath);

        return SavWav.Save(filePath, audioClip);
    }

    /// <summary>
    /// These setters edit the same Config object that StartRecording fills, so a later
    /// default-config start overwrites -hmm, -lm, -dict, exemplar and enable_wer.
    /// </summary>
    public void SetConfig(string key, string value)
    {
        var languageConfig = this.m_SpeechToTextService.Config;
        languageConfig.SetString(key, value);
    }

    public void SetConfig(string key, bool value)
    {
        var languageConfig = this.m_SpeechToTextService.Config;
        languageConfig.SetBoolean(key, value);
    }

    public void SetConfig(string key, float value)
    {
        var languageConfig = this.m_SpeechToTextService.Config;
        languageConfig.SetFloat(key, value);
    }

    public void SetInteger(string key, int value)
    {
        var languageConfig = this.m_SpeechToTextService.Config;
        languageConfig.SetInteger(key, value);
    }

    private void OnTextResult(SpeechToTextResult result)
    {
        m_IsRecordingOrRecognizing = false;
        Notify(kOnRecognized, result, null);
    }

    /// <summary>
    /// Errors go out under kOnRecognized with a null result, so listeners must check the error
    /// argument.
    /// </summary>
    private void OnError(string error)
    {
        m_IsRecordingOrRecognizing = false;
        Notify(kOnRecognized, null, error);
    }

    private void OnRecordingTimeout()
    {
        m_IsRecordingOrRecognizing = false;
        // Timeouts are sent under kOnTimeout with no payload.
        Notify(kOnTimeout);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Drops the stored clips after the base cleanup.
        this.m_AudioClips.Clear();
    }
}
