/*
 * Draws a red cube with sides of pointSize at this object's position in the editor Scene view.
 */
using UnityEngine;

public class GizmosUtil : MonoBehaviour {

    // 节点大小调节
    public float pointSize = 0.2f;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawCube(gameObject.transform.position, Vector3.one * pointSize);
    }

}
