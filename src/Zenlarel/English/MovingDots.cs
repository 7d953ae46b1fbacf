/*
 * Shows child dots one by one as time passes. Awake hides every child and keeps them in hierarchy
 * order. Parse reads one time per dot from a comma-separated list, and setting Time activates each
 * dot whose time has already passed.
 */
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;
using Newtonsoft.Json;
using System.Linq;

namespace Zenlarel.English
{
    public class MovingDots : MonoBehaviour
    {
        private float m_Time;
        private List<Transform> dots = new List<Transform>();
        private List<float> timePoints = new List<float>();
        
        void Awake()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                child.gameObject.SetActive(false);
                dots.Add(child);
            }
        }

        public void Parse(string text)
        {
            timePoints.Clear();

            string[] timeStrings = text.Split(',');
            foreach(var str in timeStrings)
            {
                // An empty entry, such as one left by a trailing comma, makes float.Parse throw.
                timePoints.Add(float.Parse(str, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public float Time
        {
            set
            {
                m_Time = value;
                for (int i = 0; i < timePoints.Count; i++)
                {
                    if(i < dots.Count)
                    {
                        // The comparison is strict: with times "0.5,1" and Time 1, only the first
                        // dot is active. Times beyond the number of dots are ignored.
                        dots[i].gameObject.SetActive(timePoints[i] < m_Time);
                    }
                }
            }
        }
    }
}
