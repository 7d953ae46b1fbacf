using System.Collections;

namespace Zenlarel.OldEnglish
{
    /// <summary>
    /// Base of the older operations: each declares its own Error, Progress and Start. It can be
    /// yielded from a coroutine, which waits until IsDone.
    /// </summary>
    public abstract class AssetLoadOperation : IEnumerator
    {
        public abstract bool Update();
        public abstract bool IsDone();

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }
    }
}
