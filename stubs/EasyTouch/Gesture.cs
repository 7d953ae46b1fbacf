// Stand-in for EasyTouch's Gesture (HedgehogTeam.EasyTouch): the data of one touch gesture, made
// by the caller. No camera projection: a screen point maps to the world point with the same x and y.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public Vector2 swipeVector;
        public GameObject pickedObject;
        public GameObject pickedUIElement;

        /// <summary>The touch at depth z.</summary>
        public Vector3 GetTouchToWorldPoint(float z) { return new Vector3(position.x, position.y, z); }

        /// <summary>The touch at the depth of position3D.</summary>
        public Vector3 GetTouchToWorldPoint(Vector3 position3D) { return GetTouchToWorldPoint(position3D.z); }
    }
}
