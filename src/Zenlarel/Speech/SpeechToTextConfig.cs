using System;
using System.Collections.Generic;

namespace Zenlarel.Speech
{
    /// <summary>The settings of a speech service by name; numbers read back in any numeric form.</summary>
    public class SpeechToTextConfig
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public void SetString(string key, string value) { m_Values[key] = value; }
        public void SetBoolean(string key, bool value) { m_Values[key] = value; }
        public void SetFloat(string key, float value) { m_Values[key] = value; }
        public void SetInteger(string key, int value) { m_Values[key] = value; }

        public bool Exists(string key) { return m_Values.ContainsKey(key); }

        /// <summary>null when absent.</summary>
        public string GetString(string key)
        {
            object value;
            return m_Values.TryGetValue(key, out value) ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : null;
        }

        /// <summary>false when absent.</summary>
        public bool GetBoolean(string key)
        {
            object value;
            return m_Values.TryGetValue(key, out value) && Convert.ToBoolean(value);
        }

        /// <summary>0 when absent.</summary>
        public float GetFloat(string key)
        {
            object value;
            return m_Values.TryGetValue(key, out value) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f;
        }

        /// <summary>An error naming the first key that is absent; null when all are set.</summary>
        public string Validate(params string[] keys)
        {
            foreach (string key in keys)
            {
                if (!m_Values.ContainsKey(key))
                {
                    return "missing config " + key;
                }
            }
            return null;
        }

        /// <summary>The first error that check gives for a key that is set; absent keys are skipped.</summary>
        public string Validate(string[] keys, Func<string, object, string> check)
        {
            foreach (string key in keys)
            {
                object value;
                if (m_Values.TryGetValue(key, out value))
                {
                    string error = check(key, value);
                    if (!string.IsNullOrEmpty(error))
                    {
                        return error;
                    }
                }
            }
            return null;
        }
    }
}
