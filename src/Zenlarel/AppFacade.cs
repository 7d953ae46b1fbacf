/*
 * Lazily creates one shared facade and stores the root GameObject that its modules are attached to
 * as components.
 */
using Zenlarel.Modules;
using Zenlarel.Utilities;
using UnityEngine;

namespace Zenlarel
{
    public class AppFacade : Facade
    {
        private static AppFacade instance;

        public static AppFacade Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AppFacade();
                }
                return instance;
            }
        }

        /// <summary>
        /// Call this before AddModule, which adds every module to this root.
        /// </summary>
        public void Initialize(GameObject root)
        {
            m_Root = root;
        }
    }
}
