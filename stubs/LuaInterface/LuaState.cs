// Stand-in for tolua's LuaInterface.LuaState, on real Lua 5.4 through KeraLua. A C# object pushed
// to Lua is a userdata whose metatable is the class table of its type (or of its nearest
// registered base; an array's is System.Array); the wraps fill class tables with RegFunction and
// RegVar. A C# function that fails returns an error marker that a Lua closure around it turns into
// a Lua error, so no Lua error unwinds through C# frames.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using KeraLua;

namespace LuaInterface
{
    public delegate int LuaCSFunction(IntPtr L);

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }

    public class LuaException : Exception
    {
        public LuaException(string message) : base(message) { }
    }

    /// <summary>
    /// Defines only LUA_GCCOLLECT, whereas tolua's LuaGCOptions also names the other collector
    /// options such as stop, restart, count and step.
    /// </summary>
    public enum LuaGCOptions { LUA_GCCOLLECT = 2 }

    public class LuaState : IDisposable
    {
        const string Bootstrap = @"
local log = ...
function print(...)
  local t = table.pack(...)
  for i = 1, t.n do t[i] = tostring(t[i]) end
  log(table.concat(t, '\t'))
end
local ERR = {}
local rawget, rawset, getmetatable, error, tostring = rawget, rawset, getmetatable, error, tostring
local function check(a, ...)
  if a == ERR then error((...), 2) end
  return a, ...
end
local function wrap(f) return function(...) return check(f(...)) end end
local function missing(key) error('field or property ' .. tostring(key) .. ' does not exist', 3) end
local function index(obj, key)
  local cls = getmetatable(obj)
  while cls do
    local v = rawget(cls, key)
    if v ~= nil then return v end
    if type(key) == 'number' and rawget(cls, '.geti') then return rawget(cls, '.geti')(obj, key) end
    local g = rawget(cls, '.get')[key]
    if g then return g(obj) end
    cls = rawget(cls, '.base')
  end
  missing(key)
end
local function newindex(obj, key, value)
  local cls = getmetatable(obj)
  while cls do
    local s = rawget(cls, '.set')[key]
    if s then s(obj, value) return end
    cls = rawget(cls, '.base')
  end
  missing(key)
end
local static = {
  __index = function(cls, key)
    local g = rawget(cls, '.get')[key]
    if g then return g(nil) end
    local base = rawget(cls, '.base')
    if base then return base[key] end
  end,
  __newindex = function(cls, key, value)
    local s = rawget(cls, '.set')[key]
    if s then s(nil, value) else rawset(cls, key, value) end
  end,
}
local function newclass(name, gc, base)
  local cls = { ['.name'] = name, ['.get'] = {}, ['.set'] = {}, ['.base'] = base,
    __index = index, __newindex = newindex, __gc = gc, __name = name }
  if base then cls.__eq, cls.__tostring = base.__eq, base.__tostring end
  return setmetatable(cls, static)
end
return ERR, wrap, newclass, setmetatable({}, { __mode = 'v' })
";
        static readonly Dictionary<IntPtr, LuaState> s_States = new Dictionary<IntPtr, LuaState>();

        internal readonly Lua L;
        readonly List<KeraLua.LuaFunction> m_Keep = new List<KeraLua.LuaFunction>();
        readonly Dictionary<Type, int> m_Classes = new Dictionary<Type, int>();
        readonly List<object> m_Objects = new List<object> { null };
        readonly Dictionary<object, int> m_Handles = new Dictionary<object, int>(new HandleComparer());
        readonly Stack<int> m_Free = new Stack<int>();
        readonly int m_Err, m_Wrap, m_NewClass, m_Box, m_ObjectClass;
        readonly KeraLua.LuaFunction m_Gc;
        int m_Released;

        [ThreadStatic] internal static string s_Function;
        string m_ClassName;

        public LuaState()
        {
            L = new Lua();
            L.OpenLibs();
            s_States[L.Handle] = this;
            Check(L.LoadString(Bootstrap, "tolua"));
            KeraLua.LuaFunction log = state =>
            {
                Debugger.Log(Lua.FromIntPtr(state).ToString(1, false));
                return 0;
            };
            m_Keep.Add(log);
            L.PushCFunction(log);
            Check(L.PCall(1, 4, 0));
            m_Box = L.Ref(LuaRegistry.Index);
            m_NewClass = L.Ref(LuaRegistry.Index);
            m_Wrap = L.Ref(LuaRegistry.Index);
            m_Err = L.Ref(LuaRegistry.Index);
            m_Gc = Collected;
            m_ObjectClass = NewClass("System.Object", 0);
            L.Pop(1);
            // A C# array is a System.Array, as in tolua: Lua reads its Length and its items by 0-based index.
            m_Classes[typeof(Array)] = NewClass("System.Array", m_ObjectClass);
            m_ClassName = "System.Array";
            RegVar("Length", l => { LuaDLL.lua_pushnumber(l, ((Array)ToLua.ToObject(l, 1)).Length); return 1; }, null);
            RegFunction(".geti", l => { ToLua.Push(l, ((Array)ToLua.ToObject(l, 1)).GetValue((long)LuaDLL.lua_tonumber(l, 2))); return 1; });
            L.Pop(1);
            InstallSearcher();
        }

        internal static LuaState Get(IntPtr l)
        {
            return s_States[Lua.FromIntPtr(l).MainThread.Handle];
        }

        public IntPtr Handle { get { return L.Handle; } }

        /// <summary>
        /// Does nothing in this stub, since the constructor already runs the bootstrap; tolua's
        /// Start opens its base Lua libraries here.
        /// </summary>
        public void Start() { }

        void Check(LuaStatus status)
        {
            if (status == LuaStatus.OK) return;
            string message = L.ToString(-1);
            L.Pop(1);
            throw new LuaException(message);
        }

        /// <summary>Loads and runs a file found by LuaFileUtils.</summary>
        public void DoFile(string fileName)
        {
            byte[] chunk = LuaFileUtils.Instance.ReadFile(fileName);
            if (chunk == null) throw new LuaException(string.Format("cannot open {0}", fileName));
            Run(L.LoadBuffer(chunk, "@" + fileName));
        }

        public void DoString(string chunk, string chunkName = "LuaState.cs")
        {
            Run(L.LoadString(chunk, chunkName));
        }

        void Run(LuaStatus loaded)
        {
            int top = L.GetTop() - 1;
            Check(loaded);
            L.GetGlobal("debug");
            L.GetField(-1, "traceback");
            L.Remove(-2);
            L.Insert(-2);
            LuaStatus status = L.PCall(0, 0, -2);
            if (status != LuaStatus.OK)
            {
                string message = L.ToString(-1);
                L.SetTop(top);
                throw new LuaException(message);
            }
            L.SetTop(top);
        }

        /// <summary>A global function by name ("a.b.c" looks into tables), or null.</summary>
        public LuaFunction GetFunction(string name, bool beLogMiss = true)
        {
            int top = L.GetTop();
            L.PushGlobalTable();
            foreach (string part in name.Split('.'))
            {
                if (!L.IsTable(-1)) { L.PushNil(); break; }
                L.GetField(-1, part);
                L.Remove(-2);
            }
            LuaFunction f = L.IsFunction(-1) ? new LuaFunction(L.Ref(LuaRegistry.Index), this) : null;
            L.SetTop(top);
            if (f == null && beLogMiss) Debugger.Log("Lua function {0} not exists", name);
            return f;
        }

        /// <summary>Runs a full collection; returns how many C# objects Lua let go of.</summary>
        public int Collect()
        {
            int before = m_Released;
            L.GarbageCollector(KeraLua.LuaGC.Collect, 0);
            return m_Released - before;
        }

        public void LuaGC(LuaGCOptions what, int data = 0)
        {
            L.GarbageCollector((KeraLua.LuaGC)what, data);
        }

        internal bool IsClosed { get; private set; }

        public void Dispose()
        {
            s_States.Remove(L.Handle);
            IsClosed = true;
            L.Close();
        }

        // ---- registration: the module, then the class being filled, sit on the Lua stack ----

        public void BeginModule(string name)
        {
            if (name == null) { L.PushGlobalTable(); return; }
            if (L.GetField(-1, name) != LuaType.Table)
            {
                L.Pop(1);
                L.NewTable();
                L.PushCopy(-1);
                L.SetField(-3, name);
            }
        }

        public void EndModule() { L.Pop(1); }

        public void BeginClass(Type t, Type baseType, string name = null)
        {
            int baseRef = 0;
            for (Type b = baseType; b != null && baseRef == 0; b = b.BaseType) m_Classes.TryGetValue(b, out baseRef);
            int cls = NewClass(t.FullName, baseRef);
            m_Classes[t] = cls;
            m_ClassName = name ?? t.Name;
            L.PushCopy(-1);
            L.SetField(-3, name ?? t.Name);
        }

        public void EndClass() { L.Pop(1); }

        public void BeginEnum(Type t) { BeginClass(t, null); }

        public void EndEnum() { EndClass(); }

        public void BeginStaticLibs(string name)
        {
            NewClass(name, 0);
            m_ClassName = name;
            L.PushCopy(-1);
            L.SetField(-3, name);
        }

        public void EndStaticLibs() { EndClass(); }

        public void RegFunction(string name, LuaCSFunction func)
        {
            PushFunction(name, func);
            L.SetField(-2, name);
        }

        public void RegVar(string name, LuaCSFunction get, LuaCSFunction set)
        {
            if (get != null)
            {
                L.GetField(-1, ".get");
                PushFunction(name, get);
                L.SetField(-2, name);
                L.Pop(1);
            }
            if (set != null)
            {
                L.GetField(-1, ".set");
                PushFunction(name, set);
                L.SetField(-2, name);
                L.Pop(1);
            }
        }

        /// <summary>Makes a class table, leaves it on the stack and returns its registry reference.</summary>
        int NewClass(string name, int baseRef)
        {
            L.RawGetInteger(LuaRegistry.Index, m_NewClass);
            L.PushString(name);
            L.PushCFunction(m_Gc);
            if (baseRef != 0) L.RawGetInteger(LuaRegistry.Index, baseRef); else L.PushNil();
            L.Call(3, 1);
            L.PushCopy(-1);
            return L.Ref(LuaRegistry.Index);
        }

        /// <summary>Pushes a C# function wrapped so that its failures become Lua errors.</summary>
        void PushFunction(string name, LuaCSFunction func)
        {
            name = m_ClassName + "." + name;
            KeraLua.LuaFunction native = l =>
            {
                string outer = s_Function;
                s_Function = name;
                try
                {
                    return func(l);
                }
                catch (Exception e)
                {
                    return LuaDLL.toluaL_exception(l, e);
                }
                finally
                {
                    s_Function = outer;
                }
            };
            m_Keep.Add(native);
            L.RawGetInteger(LuaRegistry.Index, m_Wrap);
            L.PushCFunction(native);
            L.Call(1, 1);
        }

        internal void PushError(Lua l, string message)
        {
            l.RawGetInteger(LuaRegistry.Index, m_Err);
            l.PushString(message);
        }

        // ---- objects ----

        internal void PushObject(Lua l, object o)
        {
            int handle;
            if (m_Handles.TryGetValue(o, out handle))
            {
                l.RawGetInteger(LuaRegistry.Index, m_Box);
                if (l.RawGetInteger(-1, handle) == LuaType.UserData)
                {
                    l.Remove(-2);
                    return;
                }
                l.Pop(2);
            }
            else
            {
                handle = m_Free.Count > 0 ? m_Free.Pop() : m_Objects.Count;
                if (handle == m_Objects.Count) m_Objects.Add(o); else m_Objects[handle] = o;
                m_Handles[o] = handle;
            }
            Marshal.WriteInt32(l.NewUserData(sizeof(int)), handle);
            l.RawGetInteger(LuaRegistry.Index, ClassOf(o.GetType()));
            l.SetMetaTable(-2);
            l.RawGetInteger(LuaRegistry.Index, m_Box);
            l.PushCopy(-2);
            l.RawSetInteger(-2, handle);
            l.Pop(1);
        }

        int ClassOf(Type t)
        {
            for (; t != null; t = t.BaseType)
            {
                int cls;
                if (m_Classes.TryGetValue(t, out cls)) return cls;
            }
            return m_ObjectClass;
        }

        internal object ToObject(Lua l, int index)
        {
            IntPtr p = l.ToUserData(index);
            return p == IntPtr.Zero ? null : m_Objects[Marshal.ReadInt32(p)];
        }

        internal bool IsRegistered(Type t) { return m_Classes.ContainsKey(t); }

        /// <summary>__gc of a userdata: its object is let go unless a newer userdata stands for it.</summary>
        int Collected(IntPtr state)
        {
            Lua l = Lua.FromIntPtr(state);
            int handle = Marshal.ReadInt32(l.ToUserData(1));
            l.RawGetInteger(LuaRegistry.Index, m_Box);
            bool replaced = l.RawGetInteger(-1, handle) == LuaType.UserData;
            l.Pop(2);
            if (replaced || m_Objects[handle] == null) return 0;
            m_Handles.Remove(m_Objects[handle]);
            m_Objects[handle] = null;
            m_Free.Push(handle);
            m_Released++;
            return 0;
        }

        /// <summary>require finds modules through LuaFileUtils.</summary>
        void InstallSearcher()
        {
            KeraLua.LuaFunction searcher = state =>
            {
                Lua l = Lua.FromIntPtr(state);
                string name = l.ToString(1);
                byte[] chunk;
                try
                {
                    chunk = LuaFileUtils.Instance.ReadFile(name);
                }
                catch (Exception e)
                {
                    chunk = null;
                    Debugger.Log("require {0}: {1}", name, e.Message);
                }
                if (chunk == null)
                {
                    l.PushString("\n\tno file '" + name + "' in the Lua folders");
                    return 1;
                }
                l.LoadBuffer(chunk, "@" + name);
                return 1;
            };
            m_Keep.Add(searcher);
            L.GetGlobal("table");
            L.GetField(-1, "insert");
            L.GetGlobal("package");
            L.GetField(-1, "searchers");
            L.Remove(-2);
            L.PushInteger(2);
            L.PushCFunction(searcher);
            L.Call(3, 0);
            L.Pop(1);
        }

        /// <summary>Reference types by identity, values (enums, numbers) by value.</summary>
        sealed class HandleComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return x.GetType().IsValueType ? x.Equals(y) : ReferenceEquals(x, y);
            }

            public int GetHashCode(object o)
            {
                return o.GetType().IsValueType ? o.GetHashCode() : RuntimeHelpers.GetHashCode(o);
            }
        }
    }
}
