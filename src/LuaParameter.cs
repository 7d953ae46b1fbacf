/*
 * Inspector-filled lookup tables that let script code fetch Unity assets by name. Each asset kind
 * has its own list of name/value pairs, and its getter scans the list with Find and returns the
 * first match boxed as object, or null when the name is missing or the stored value is unset.
 * LuaParameterSingleton adds a static registry keyed by groupName: the first component to wake for
 * a group is kept across scene loads, and any later one with the same group destroys its own
 * GameObject.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Video;

public class LuaParameter : MonoBehaviour
{
    [SerializeField]
    public List<AnimCurveItem> animCurveList;

    [System.Serializable]
    public class AnimCurveItem
    {
        public string name;
        public AnimationCurve curve;
    }

    public object getCurve(string k)
    {
        // Find returns the first entry with a matching name, so later entries sharing that name
        // are never returned.
        var item = animCurveList.Find(x => x.name == k);
        // A curve with no keys counts as missing, just like a null curve.
        if (item == null || item.curve == null || item.curve.length == 0)
        {
            return null;
        }
        return item.curve;
    }

    [SerializeField]
    public List<SkeletonItem> skeletonList;

    [System.Serializable]
    public class SkeletonItem
    {
        public string name;
        public Spine.Unity.SkeletonDataAsset skeletonData;
    }

    public object getSkeleton(string k)
    {
        var item = skeletonList.Find(x => x.name == k);
        if (item == null || item.skeletonData == null)
        {
            return null;
        }
        return item.skeletonData;
    }

    [SerializeField]
    public List<GameObjectItem> gameObjectList;

    [System.Serializable]
    public class GameObjectItem
    {
        public string name;
        public GameObject go;
    }

    public object getGameObject(string k)
    {
        var item = gameObjectList.Find(x => x.name == k);
        if (item == null || item.go == null)
        {
            return null;
        }
        return item.go;
    }

    public string[] getGameObjectNames()
    {
        List<string> names = new List<string>();
        // Names come back in list order, duplicates and nulls included, one per entry.
        for (int i = 0; i < this.gameObjectList.Count; ++i)
        {
            names.Add(this.gameObjectList[i].name);
        }

        return names.ToArray();
    }

    [SerializeField]
    public List<SpriteItem> spriteList;

    [System.Serializable]
    public class SpriteItem
    {
        public string name;
        public Sprite sprite;
    }

    public object getSprite(string k)
    {
        var item = spriteList.Find(x => x.name == k);
        if (item == null || item.sprite == null)
        {
            return null;
        }
        return item.sprite;
    }

    [SerializeField]
    public List<Texture2DItem> texture2DList;

    [System.Serializable]
    public class Texture2DItem
    {
        public string name;
        public Texture2D texture;
    }

    public object getTexture2D(string k)
    {
        var item = texture2DList.Find(x => x.name == k);
        if (item == null || item.texture == null)
        {
            return null;
        }
        return item.texture;
    }

    [SerializeField]
    public List<AudioClipItem> audioClipList;

    [System.Serializable]
    public class AudioClipItem
    {
        public string name;
        public AudioClip clip;
    }

    public object getAudioClip(string k)
    {
        var item = audioClipList.Find(x => x.name == k);
        if (item == null || item.clip == null)
        {
            return null;
        }
        return item.clip;
    }

    [SerializeField]
    public List<StringItem> stringList;

    [System.Serializable]
    public class StringItem
    {
        public string name;
        public string value;
    }

    public object getString(string k)
    {
        var item = stringList.Find(x => x.name == k);
        if (item == null || item.value == null)
        {
            return null;
        }
        return item.value;
    }

    [SerializeField]
    public List<VideoClipItem> videoClipList;

    [System.Serializable]
    public class VideoClipItem
    {
        public string name;
        public VideoClip clip;
    }

    public object getVideoClip(string k)
    {
        var item = videoClipList.Find(x => x.name == k);
        if (item == null || item.clip == null)
        {
            return null;
        }
        return item.clip;
    }

    [SerializeField]
    public List<TextAssetItem> textAssetList;

    [System.Serializable]
    public class TextAssetItem
    {
        public string name;
        public TextAsset textAsset;
    }

    public object getTextAsset(string k)
    {
        var item = textAssetList.Find(x => x.name == k);
        if (item == null || item.textAsset == null)
        {
            return null;
        }
        return item.textAsset;
    }

    [SerializeField]
    public List<MaterialItem> materialList;

    [System.Serializable]
    public class MaterialItem
    {
        public string name;
        public Material material;
    }

    public object getMaterial(string k)
    {
        var item = materialList.Find(x => x.name == k);
        if (item == null || item.material == null)
        {
            return null;
        }
        return item.material;
    }

    [SerializeField]
    public List<TimelineAssetItem> timelineAssetList;

    [System.Serializable]
    public class TimelineAssetItem
    {
        public string name;
        public UnityEngine.Timeline.TimelineAsset timelineAsset;
    }

    public object getTimelineAsset(string k)
    {
        var item = timelineAssetList.Find(x => x.name == k);
        if (item == null || item.timelineAsset == null)
        {
            return null;
        }
        return item.timelineAsset;
    }

    [SerializeField]
    public List<ColorItem> colorList;

    [System.Serializable]
    public class ColorItem
    {
        public string name;
        public Color color;
    }

    /// <summary>
    /// Color is a struct and can't be null, so only a missing name yields null; a found entry
    /// returns its color boxed, even if it was never set.
    /// </summary>
    public object getColor(string k)
    {
        var item = colorList.Find(x => x.name == k);
        if (item == null)
        {
            return null;
        }
        return item.color;
    }

    /// <summary>
    /// Key under which LuaParameterSingleton registers and looks up instances.
    /// </summary>
    [Tooltip("This is used for identifying different group of lua parameters.")]
    public string groupName = "Default";

    /// <summary>
    /// Empties every asset list except colorList when the component is destroyed.
    /// </summary>
    void OnDestroy()
    {
        this.animCurveList.Clear();
        this.spriteList.Clear();
        this.gameObjectList.Clear();
        this.skeletonList.Clear();
        this.texture2DList.Clear();
        this.audioClipList.Clear();
        this.stringList.Clear();
        this.videoClipList.Clear();
        this.textAssetList.Clear();
        this.materialList.Clear();
        this.timelineAssetList.Clear();
    }
}

public class LuaParameterSingleton : LuaParameter
{
    /// <summary>
    /// Static, so entries outlive scene loads; each group name maps to at most one instance.
    /// </summary>
    private static Dictionary<string, LuaParameterSingleton> instances = new Dictionary<string, LuaParameterSingleton>();

    /// <summary>
    /// Returns null for a group that has never been registered.
    /// </summary>
    public static LuaParameterSingleton GetInstance(string groupName)
    {
        LuaParameterSingleton inst = null;
        LuaParameterSingleton.instances.TryGetValue(groupName, out inst);
        return inst;
    }

    /// <summary>
    /// Example: two objects with groupName "Default" wake in turn; the first registers and
    /// persists, and the second finds it and destroys its own GameObject.
    /// </summary>
    void Awake()
    {
        var inst = LuaParameterSingleton.GetInstance(this.groupName);
        if (inst == null)
        {
            // A destroyed instance reads as null here; its entry is replaced.
            LuaParameterSingleton.instances[this.groupName] = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else if (inst != this)
        {
            Destroy(this.gameObject);
        }
    }
}
