// Stand-in for the Unity engine's prefab assets, which Resources loads (no such class in Unity): a
// prefab is a plain text file (.prefab), one object a line, indented two spaces a level under its
// parent, written "name: Namespace.Component, ..." with each component's full type name; a line
// starting with '#' is a comment. The asset stays outside the scene and is not awake: Instantiate
// makes the live copy.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    internal static class Prefab
    {
        internal static GameObject Load(string file)
        {
            var all = new List<GameObject>();
            var parents = new List<GameObject>();
            foreach (string line in File.ReadAllLines(file))
            {
                string text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#")) continue;
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] parts = text.Split(':');
                var go = new GameObject(parts[0].Trim(), false) { m_ActiveSelf = false };
                if (depth > 0) go.transform.SetParent(parents[depth - 1].transform, false);
                parents.RemoveRange(depth, parents.Count - depth);
                parents.Add(go);
                all.Add(go);
                if (parts.Length < 2) continue;
                foreach (string type in parts[1].Split(','))
                    if (type.Trim().Length > 0) go.AddComponent(typeof(Prefab).Assembly.GetType(type.Trim(), true));
            }
            foreach (GameObject go in all) go.m_ActiveSelf = true;
            return all.Count > 0 ? all[0] : null;
        }
    }
}
