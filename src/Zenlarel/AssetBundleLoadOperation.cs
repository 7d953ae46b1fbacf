/*
 * Common base for the load operations, made enumerable so a coroutine can yield one. MoveNext
 * returns true until IsDone, and Current is null, so the coroutine waits a frame per step.
 * MoveNext does not call Update.
 */
using System.Collections;

namespace Zenlarel {
    public abstract class AssetBundleLoadOperation : IEnumerator {
        public abstract string Error { get; }
        public abstract bool Update();
        public abstract bool IsDone();
        public object Current {
            get {
                return null;
            }
        }
        public bool MoveNext() {
            return !IsDone();
        }
        public void Reset() { }
    }
}
