using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A list payload passed between C# and Lua, such as the rows of a query.
/// </summary>
public class DynamicList
{
    private List<object> m_Items = new List<object>();

    /// <summary>
    /// Starts with the items of list; null gives an empty list.
    /// </summary>
    public DynamicList(IList list)
    {
        if (list != null)
        {
            foreach (var item in list)
            {
                m_Items.Add(item);
            }
        }
    }

    public int Count
    {
        get { return m_Items.Count; }
    }

    public object Get(int index)
    {
        return m_Items[index];
    }

    public void Add(object item)
    {
        m_Items.Add(item);
    }
}
