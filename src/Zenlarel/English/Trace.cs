/*
 * Lets the player trace a list of Vectrosity splines by dragging a handle. Touch or mouse input
 * keeps a world-space touch point. Once the drag starts on the handle or passes over it, each
 * frame advances the current line's drawn end toward the point the finger has reached along the
 * line, and the handle follows that end and turns toward the drawing direction. Releasing with the
 * line fully drawn moves on to the next spline. Releasing on the last spline fires onTraceEnd.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;
using UnityEngine.Events;

namespace Zenlarel.English
{
    public class Trace : MonoBehaviour
    {
        [System.Serializable]
        public class On_TraceEnd : UnityEvent { };

        public List<DrawSpline> drawSplines;
        public Transform handler;

        [SerializeField]
        public On_TraceEnd onTraceEnd;

        /// <summary>
        /// This is the position in drawSplines of the spline being traced. After the last spline
        /// completes it grows past the end, which stops all tracing.
        /// </summary>
        int index = 0;
        bool isTouching = false;
        bool isTouchingHandler = false;

        private Vector3 currentTouchPoint;

        bool facingRight = true;

        /// <summary>
        /// This is null once index passes the end of drawSplines, and its callers check for that
        /// before using the line.
        /// </summary>
        public DrawSpline drawSpline
        {
            get
            {
                if (index < drawSplines.Count)
                {
                    return drawSplines[index];
                }
                return null;
            }
        }

        /// <summary>
        /// Converts a line point in canvas units to world space by dividing by the canvas's
        /// reference pixels per unit and adding only the parent's position, with z flattened to 0.
        /// Example: point (200, 100) with 100 pixels per unit under a parent at (1, 2, 5) gives (3,
        /// 3, 0).
        /// </summary>
        Vector3 GetWorldPoint(Vector2 anchoredPosition, Transform parent, Canvas canvas)
        {
            var pos = new Vector3(anchoredPosition.x / canvas.referencePixelsPerUnit,
                                    anchoredPosition.y / canvas.referencePixelsPerUnit, 0);
            pos = pos + parent.position;
            pos.z = 0;

            return pos;
        }

        void Update()
        {
            // Touch takes priority, and the mouse is read only when no finger is down, so both
            // feed the same three handlers.
            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);

                if (touch.phase == TouchPhase.Began)
                {
                    OnTouchStart(touch.position);
                }

                if (touch.phase == TouchPhase.Moved)
                {
                    OnTouchDown(touch.position);
                }

                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    OnTouchUp(touch.position);
                }

            }
            else
            {
                if (Input.GetMouseButtonDown(0))
                {
                    OnTouchStart(Input.mousePosition);
                }
                // Holding the button counts as a move on every frame, including the frame it was
                // pressed.
                if (Input.GetMouseButton(0))
                {
                    OnTouchDown(Input.mousePosition);
                }
                if (Input.GetMouseButtonUp(0))
                {
                    OnTouchUp(Input.mousePosition);
                }
            }

            // This runs every frame, so the line keeps easing toward the finger even while the
            // finger is still.
            MoveNext();
        }

        void MoveNext()
        {
            if (isTouchingHandler && drawSpline != null)
            {
                int nextPointIndex = SearchNext();
                int currentPointIndex = drawSpline.Line.drawEnd;

                // Each frame covers 30% of the remaining gap, rounded up so that any positive gap
                // advances by at least one index. From drawEnd 10 toward 20 this gives ceil(13) =
                // 13, and from 19 toward 20 it gives ceil(19.3) = 20.
                var nextDrawEndValue = System.Convert.ToInt32(
                    Mathf.Ceil(
                    Mathf.Lerp(currentPointIndex, nextPointIndex, 0.3f)));
                // The two are equal when the finger is not ahead of the drawn end, and then
                // nothing is redrawn or moved.
                if (nextDrawEndValue != drawSpline.Line.drawEnd)
                {
                    // Both points are read before drawEnd changes, so their difference is the
                    // direction of this step, which the handle uses for its rotation.
                    var nextDrawEndPoint = GetWorldPoint(drawSpline.Line.points2[nextDrawEndValue], drawSpline.transform, drawSpline.m_Canvas);
                    var curDrawEndPoint = GetWorldPoint(drawSpline.Line.points2[drawSpline.Line.drawEnd], drawSpline.transform, drawSpline.m_Canvas);
                    drawSpline.Line.drawEnd = nextDrawEndValue;
                    drawSpline.Line.Draw();

                    FaceAngle(nextDrawEndPoint - curDrawEndPoint);


                    handler.position = nextDrawEndPoint;
                }
            }

        }

        /// <summary>
        /// Rotates the handler about z to point along targetDir and keeps the old rotation for
        /// near-zero vectors. facingRight is never reassigned, so 180 is always subtracted: a move
        /// right (0 degrees) gives -180, and a move up (90) gives -90.
        /// </summary>
        void FaceAngle(Vector3 targetDir)
        {
            if (targetDir.sqrMagnitude > Mathf.Epsilon)
            {
                float angle = Mathf.Atan2(targetDir.y, targetDir.x) * Mathf.Rad2Deg;

                if (facingRight)
                {
                    angle -= 180;
                }


                var newRotation = Quaternion.AngleAxis(angle, Vector3.forward);

                handler.rotation = newRotation;
            }
        }

        /// <summary>
        /// Walks forward from drawEnd and moves to each segment's end while the touch point lies
        /// ahead of that segment's start, meaning a positive dot product. Zero-length segments are
        /// skipped by widening the segment. Example: points at x = 0, 1, 2 and a finger at x = 1.5
        /// return 2. The result is never below drawEnd or above the last index.
        /// </summary>
        int SearchNext()
        {
            int startIndex = drawSpline.Line.drawEnd, endIndex = drawSpline.Line.drawEnd + 1;

            var p1 = drawSpline.Line.points2[drawSpline.Line.drawEnd];
            var p1w = GetWorldPoint(p1, drawSpline.transform, drawSpline.m_Canvas);
            while (endIndex < drawSpline.Line.points2.Count)
            {
                p1 = drawSpline.Line.points2[startIndex];
                p1w = GetWorldPoint(p1, drawSpline.transform, drawSpline.m_Canvas);
                var p2 = drawSpline.Line.points2[endIndex];
                var p2w = GetWorldPoint(p2, drawSpline.transform, drawSpline.m_Canvas);
                var v1 = p2w - p1w;
                var v2 = currentTouchPoint - p1w;
                if (v1.magnitude > 0)
                {
                    var dotResult = Vector3.Dot(v2, v1);
                    if (dotResult > 0)
                    {
                        startIndex = endIndex;
                        endIndex = endIndex + 1;
                    }
                    else
                        break;
                }
                else
                {
                    endIndex = endIndex + 1;
                }
            }

            return startIndex;
        }

        void OnTouchStart(Vector2 touchScreenPos)
        {
            isTouching = true;
            // The z of this point is ignored later: isInHandler zeroes it, and SearchNext only
            // dots it with segments whose z is 0.
            currentTouchPoint = Camera.main.ScreenToWorldPoint(new Vector3(touchScreenPos.x, touchScreenPos.y, 0));

            // A drag that starts away from the handle can still pick it up later in OnTouchDown.
            if (isInHandler(currentTouchPoint))
            {
                isTouchingHandler = true;
            }
        }

        void OnTouchDown(Vector2 touchScreenPos)
        {
            // Moves count only after OnTouchStart has set isTouching.
            if (!isTouching)
                return;

            currentTouchPoint = Camera.main.ScreenToWorldPoint(new Vector3(touchScreenPos.x, touchScreenPos.y, 0));
            if (isInHandler(currentTouchPoint))
            {
                isTouchingHandler = true;
            }
        }

        void OnTouchUp(Vector2 touchScreenPos)
        {
            isTouching = false;
            isTouchingHandler = false;

            // The next spline is taken only on release and only when the line is drawn to its last
            // point. An earlier release keeps the progress and leaves the handle where it is.
            if (drawSpline != null && drawSpline.Line.drawEnd >= drawSpline.Line.points2.Count - 1)
            {
                // This fires while index still points at the last spline. The increment below then
                // makes drawSpline null, so later releases do nothing.
                if(index >= drawSplines.Count - 1 && onTraceEnd != null)
                {
                    onTraceEnd.Invoke();
                }

                index++;
                if (drawSpline != null)
                {
                    // The handle jumps to the new line's first point and faces along its first
                    // segment, which needs at least two points.
                    var p1 = GetWorldPoint(drawSpline.Line.points2[0], drawSpline.transform, drawSpline.m_Canvas);
                    var p2 = GetWorldPoint(drawSpline.Line.points2[1], drawSpline.transform, drawSpline.m_Canvas);
                    handler.position = GetWorldPoint(drawSpline.Line.points2[0], drawSpline.transform, drawSpline.m_Canvas);

                    FaceAngle(p2 - p1);
                }
            }
        }

        bool isInHandler(Vector3 touchPoint)
        {
            touchPoint.z = 0;
            var handlerPoint = handler.position;
            handlerPoint.z = 0;

            // The handle is a circle of fixed radius 0.5 world units in the xy plane.
            return (touchPoint - handlerPoint).magnitude <= 0.5f;
        }
    }
}
