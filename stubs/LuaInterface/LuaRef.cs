// Stand-in for tolua's LuaBaseRef, LuaFunction, LuaTable and LuaDictTable: references to Lua
// values held in the registry, released on Dispose. Two references are equal when they stand for
// the same Lua value.
using System;
using System.Collections;
using System.Collections.Generic;
using KeraLua;

namespace LuaInterface
{
    public abstract class LuaBaseRef : IDisposable
    {
        protected int reference;
        protected LuaState luaState;

        protected LuaBaseRef(int reference, LuaState state)
        {
            this.reference = reference;
            luaState = state;
        }

        public bool IsAlive { get { return reference > 0 && !luaState.IsClosed; } }

        internal void PushTo(Lua l)
        {
            if (IsAlive) l.RawGetInteger(LuaRegistry.Index, reference); else l.PushNil();
        }

        public virtual void Dispose()
        {
            if (!IsAlive) return;
            luaState.L.Unref(LuaRegistry.Index, reference);
            reference = -1;
        }

        public override bool Equals(object o)
        {
            var other = o as LuaBaseRef;
            if (other == null || !IsAlive || !other.IsAlive) return ReferenceEquals(this, o);
            Lua l = luaState.L;
            PushTo(l);
            other.PushTo(l);
            bool same = l.RawEqual(-1, -2);
            l.Pop(2);
            return same;
        }

        public override int GetHashCode()
        {
            if (!IsAlive) return 0;
            PushTo(luaState.L);
            int hash = luaState.L.ToPointer(-1).GetHashCode();
            luaState.L.Pop(1);
            return hash;
        }

        public static bool operator ==(LuaBaseRef a, LuaBaseRef b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(LuaBaseRef a, LuaBaseRef b) { return !(a == b); }
    }

    public class LuaFunction : LuaBaseRef
    {
        int m_OldTop = -1, m_Args;

        public LuaFunction(int reference, LuaState state) : base(reference, state) { }

        /// <summary>Starts a protected call: the arguments follow with Push, then PCall.</summary>
        public void BeginPCall()
        {
            Lua l = luaState.L;
            m_OldTop = l.GetTop();
            l.GetGlobal("debug");
            l.GetField(-1, "traceback");
            l.Remove(-2);
            PushTo(l);
            m_Args = 0;
        }

        public void Push(object o)
        {
            ToLua.Push(luaState.Handle, o);
            m_Args++;
        }

        /// <summary>Calls with the pushed arguments; a Lua error comes back as a LuaException.</summary>
        public void PCall()
        {
            Lua l = luaState.L;
            if (l.PCall(m_Args, -1, m_OldTop + 1) != LuaStatus.OK)
            {
                string message = l.ToString(-1);
                EndPCall();
                throw new LuaException(message);
            }
        }

        public void EndPCall()
        {
            if (m_OldTop >= 0) luaState.L.SetTop(m_OldTop);
            m_OldTop = -1;
        }

        public void Call()
        {
            BeginPCall();
            PCall();
            EndPCall();
        }

        public void Call<T1>(T1 arg1)
        {
            BeginPCall();
            Push(arg1);
            PCall();
            EndPCall();
        }

        public void Call<T1, T2>(T1 arg1, T2 arg2)
        {
            BeginPCall();
            Push(arg1);
            Push(arg2);
            PCall();
            EndPCall();
        }
    }

    public class LuaTable : LuaBaseRef
    {
        public LuaTable(int reference, LuaState state) : base(reference, state) { }

        public object this[string key]
        {
            get
            {
                Lua l = luaState.L;
                PushTo(l);
                l.GetField(-1, key);
                object value = ToLua.ToObject(luaState.Handle, -1);
                l.Pop(2);
                return value;
            }
            set
            {
                Lua l = luaState.L;
                PushTo(l);
                ToLua.Push(luaState.Handle, value);
                l.SetField(-2, key);
                l.Pop(1);
            }
        }

        /// <summary>The pairs of the table, read at once.</summary>
        public LuaDictTable ToDictTable()
        {
            Lua l = luaState.L;
            var entries = new List<DictionaryEntry>();
            PushTo(l);
            l.PushNil();
            while (l.Next(-2))
            {
                entries.Add(new DictionaryEntry(ToLua.ToObject(luaState.Handle, -2), ToLua.ToObject(luaState.Handle, -1)));
                l.Pop(1);
            }
            l.Pop(1);
            return new LuaDictTable(entries);
        }
    }

    public class LuaDictTable : IEnumerable<DictionaryEntry>, IDisposable
    {
        readonly List<DictionaryEntry> m_Entries;

        internal LuaDictTable(List<DictionaryEntry> entries) { m_Entries = entries; }

        public IEnumerator<DictionaryEntry> GetEnumerator() { return m_Entries.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>
        /// Does nothing in this stub, because the entries were copied out when it was built.
        /// tolua's LuaDictTable instead releases the table it reads from on Dispose.
        /// </summary>
        public void Dispose() { }
    }
}
