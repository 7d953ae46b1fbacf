/*
 * Notifies listeners when the animator enters a state listed by name in states, sending the
 * matched name and layer index under kOnStateEnter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.English
{
    public class LuaMecanimEventTrigger : Module
    {
        public const string kOnStateEnter = "kOnStateEnter";

        public List<string> states = new List<string>();

        public void OnStateEnter(int shortNameHash, int layerIndex)
        {
            // Names are hashed on every call and compared with Mecanim's short-name hash. An
            // unlisted state yields null, and nothing is sent.
            var item = states.Find((entry) => {
                return StringToHash(entry) == shortNameHash;
            });

            if (string.IsNullOrEmpty(item)) {
                return;
            }

            Notify(kOnStateEnter, item, layerIndex);
        }

        int StringToHash(string s)
        {
            return Animator.StringToHash(s);  
        }
    }
}
