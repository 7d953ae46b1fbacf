/*
 * Base contract for polled operations: a caller starts one, then calls Update until it returns
 * false, reading Progress and Error. As an IEnumerator it can be yielded from a coroutine, which
 * continues while IsDone is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Zenlarel.Modules
{
    public abstract class Operation : IEnumerator
    {
        public abstract bool Update();
        public abstract bool IsDone();

        public abstract string Error { get; }
        public abstract float Progress { get; }

        #region IEnumerator implementation

        public object Current
        {
            get
            {
                return null;
            }

        }

        public bool MoveNext()
        {
            return !this.IsDone();
        }

        public void Reset()
        {

        }

        #endregion

        public virtual void Start()
        {

        }
    }
}
