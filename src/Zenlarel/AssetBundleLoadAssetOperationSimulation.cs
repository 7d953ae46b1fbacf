/*
 * Completes immediately with an object passed to the constructor instead of loading from a bundle.
 */
using UnityEngine;

namespace Zenlarel {
    public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation {
        protected string m_Error;
        private Object m_SimulatedObject;
        public AssetBundleLoadAssetOperationSimulation(Object simulatedObject) {
            m_SimulatedObject = simulatedObject;
            // A null object still reports IsDone true, but Error is set so callers can see the
            // failure.
            if (simulatedObject == null) {
                m_Error = "NotFound";
            }
        }

        public override string Error {
            get {
                return m_Error;
            }
        }

        public override T GetAsset<T>() {
            // The as cast returns null when the object is not a T.
            return m_SimulatedObject as T;
        }

        public override bool Update() {
            return false;
        }

        public override bool IsDone() {
            return true;
        }
    }
}
