// Stand-in for EasyTouch's Gesture (HedgehogTeam.EasyTouch): the data of one touch gesture, made
// by the caller; its world points come through the main camera.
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

        /// <summary>The touch at distance z before the main camera.</summary>
        public Vector3 GetTouchToWorldPoint(float z)
        {
            return Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, z));
        }

        /// <summary>The touch at the distance of position3D before the main camera.</summary>
        public Vector3 GetTouchToWorldPoint(Vector3 position3D)
        {
            Transform camera = Camera.main.transform;
            return GetTouchToWorldPoint((Quaternion.Inverse(camera.rotation) * (position3D - camera.position)).z);
        }
    }
}
