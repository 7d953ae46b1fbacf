/*
 * Plays sound effects by name, using a list of name, source and clip entries set in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.English
{
    public class PlayAudio : MonoBehaviour
    {
        [SerializeField] public List<AudioEventItem> audioEventList;

        public void PlayOneShot(string eventName)
        {
            // Find returns the first entry whose name matches exactly, or null when none does, so
            // an unknown name plays nothing.
            var audioItem = audioEventList.Find(x => { return x.name.Equals(eventName); });
            if (audioItem != null)
            {
                audioItem.source.PlayOneShot(audioItem.clip);
            }
        }
        
        [System.Serializable]
        public class AudioEventItem
        {
            public string name;
            public AudioSource source;
            public AudioClip clip;
        }
    }
}
