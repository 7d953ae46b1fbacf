using System.Collections.Generic;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Hosts a Lua table on a GameObject. Notify(key, args) calls the table's function named key as
/// table:key(args), then every handler subscribed to key on this object. OnEnable and OnDisable
/// reach the table only when UsingOnEnable / UsingOnDisable are set.
/// </summary>
public class LuaBehaviour : MonoBehaviour
{
    private class Subscriber
    {
        public string name;
        public LuaBehaviour owner;
        public LuaFunction luaFunc;
    }

    protected LuaTable m_LuaTable;
    private List<Subscriber> m_Subscribers = new List<Subscriber>();

    public string behaviourName { get; set; }

    public bool UsingOnEnable { get; set; }

    public bool UsingOnDisable { get; set; }

    public LuaTable LuaTable
    {
        get { return m_LuaTable; }
    }

    public LuaTable getLuaTable()
    {
        return m_LuaTable;
    }

    public void Initialize(LuaTable luaTable)
    {
        m_LuaTable = luaTable;
    }

    /// <summary>
    /// Calls luaFunc(thisTable, args) whenever the LuaBehaviour on go is notified of name.
    /// </summary>
    public void Subscribe(string name, GameObject go, LuaFunction luaFunc)
    {
        LuaBehaviour target = go.GetComponent<LuaBehaviour>();
        if (target == null)
        {
            Debug.LogError("[LuaBehaviour] Subscribe: no LuaBehaviour on " + go.name);
            return;
        }
        target.m_Subscribers.Add(new Subscriber { name = name, owner = this, luaFunc = luaFunc });
    }

    public void Unsubscribe(string name, GameObject go)
    {
        LuaBehaviour target = go.GetComponent<LuaBehaviour>();
        if (target != null)
        {
            target.m_Subscribers.RemoveAll(s => s.name == name && s.owner == this);
        }
    }

    public void Notify(string key, DynamicDictionary args)
    {
        if (m_LuaTable != null)
        {
            LuaFunction handler = m_LuaTable[key] as LuaFunction;
            if (handler != null)
            {
                handler.Call(m_LuaTable, args);
                handler.Dispose();
            }
        }
        foreach (Subscriber s in m_Subscribers.ToArray())
        {
            s.luaFunc.Call(s.owner.m_LuaTable, args);
        }
    }

    void OnEnable()
    {
        CallTable("OnEnable", UsingOnEnable);
    }

    void OnDisable()
    {
        CallTable("OnDisable", UsingOnDisable);
    }

    private void CallTable(string name, bool enabled)
    {
        if (!enabled || m_LuaTable == null)
        {
            return;
        }
        LuaFunction func = m_LuaTable[name] as LuaFunction;
        if (func != null)
        {
            func.Call(m_LuaTable);
            func.Dispose();
        }
    }
}
