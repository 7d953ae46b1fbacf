using System;
using System.Collections.Generic;

/// <summary>
/// A string-keyed payload passed between C# and Lua. Keys keep the order in which they were first
/// set; a missing key reads as null.
/// </summary>
public class DynamicDictionary
{
    private OrderedDictionary<string, object> m_Values = new OrderedDictionary<string, object>();

    public void set(string key, object value)
    {
        m_Values[key] = value;
    }

    public object get(string key)
    {
        object value;
        m_Values.TryGetValue(key, out value);
        return value;
    }

    public void ForEach(Action<string, object> action)
    {
        foreach (var pair in m_Values)
        {
            action(pair.Key, pair.Value);
        }
    }
}
