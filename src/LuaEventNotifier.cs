/*
 * Forwards Unity UI pointer events, EasyTouch gestures, Rigidbody2D drag callbacks and a few
 * custom game events to the LuaBehaviour on m_Root. Each one goes to that behaviour's Notify as a
 * DynamicDictionary under a fixed string key. Every public handler runs in the same order: resolve
 * the LuaBehaviour through the cached luaBehaviour property, return quietly if there is none,
 * build the payload, then notify. Awake makes m_Root default to this object's own transform. A
 * notifier on the Lua-driven object itself therefore needs no setup, while one on a child must
 * point m_Root at the ancestor that holds the LuaBehaviour.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LuaInterface;
using HedgehogTeam.EasyTouch;

public class LuaEventNotifier : MonoBehaviour
{
    /// <summary>
    /// Object whose LuaBehaviour receives every event from this component. It can be assigned in
    /// the Inspector; otherwise Awake fills it with this object's transform.
    /// </summary>
    public Transform m_Root;

    private LuaBehaviour m_luaBehaviour;
    /// <summary>
    /// Looks up the LuaBehaviour on m_Root once and caches it. Unity's overloaded == treats a
    /// destroyed component as null, so a destroyed or missing behaviour causes a fresh GetComponent
    /// on the next access. While m_Root has none, every handler call repeats the lookup and then
    /// returns early.
    /// </summary>
    private LuaBehaviour luaBehaviour
    {
        get
        {
            if(m_luaBehaviour ==  null)
            {
                m_luaBehaviour = m_Root.GetComponent<LuaBehaviour>();
            }

            return m_luaBehaviour;
        }
    }

    private void Awake()
    {
        // Only fills an empty root, so a root assigned in the Inspector is kept.
        if (m_Root == null) m_Root = transform;
    }

    public void On_Click(BaseEventData eventData)
    {
        // Only pointer event data carries pointerPress, the object that received the press, which
        // becomes the single field of the payload.
        PointerEventData ped = eventData as PointerEventData;

        if(luaBehaviour == null)
        {
            return;
        }
        
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pointerPress", ped.pointerPress);
        
        // Uses KEY_EVENT_ONCLICK, unlike the KEY_UIEVENT_ONCLICK sent by the string overload, so
        // Lua can tell these two click sources apart.
        this.luaBehaviour.Notify("KEY_EVENT_ONCLICK", dict);
    }

    public void On_Click(string name)
    {
        if(luaBehaviour == null)
        {
            return;
        }

        DynamicDictionary dict = new DynamicDictionary();
        dict.set("name", name);
        // No pointer data reaches this overload, so the clicked object is taken as whatever the
        // EventSystem currently has selected. name carries the string bound by the caller.
        dict.set("pointerPress", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);

        this.luaBehaviour.Notify("KEY_UIEVENT_ONCLICK", dict);
    }

    public void On_DragStart(Gesture gesture)
    {
        if(luaBehaviour == null)
        {
            return;
        }

        // With a picked object, the touch is turned into a world point using that object's
        // position as reference, so the point lies at the object's depth. With nothing picked, the
        // overload taking 0 is used. Drag payloads from this class hold only pickedObject, which
        // may be null, and touchPoint.
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);

        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("touchPoint", point);

        this.luaBehaviour.Notify("KEY_EASYTOUCH_ONDRAGSTART", dict);
    }

    /// <summary>
    /// Overload for a 2D physics drag source. The world position arrives already computed, and the
    /// GameObject of the Rigidbody2D stands in for pickedObject. Lua sees the same field names as
    /// on the EasyTouch path, but under a KEY_P2DEXT_ key.
    /// </summary>
    public void On_DragStart(Rigidbody2D body , Vector2 worldPosition)
    {
        if(luaBehaviour == null)
        {
            return;
        }

        // The implicit Vector2-to-Vector3 conversion sets z to 0; for example (3.5, -2) becomes
        // (3.5, -2, 0).
        Vector3 point = worldPosition;

        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", body.gameObject);
        dict.set("touchPoint", point);

        this.luaBehaviour.Notify("KEY_P2DEXT_ONDRAGSTART", dict);
    }

    public void On_Drag(Gesture gesture)
    {
        if(luaBehaviour == null)
        {
            return;
        }
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);

        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("touchPoint", point);

        this.luaBehaviour.Notify("KEY_EASYTOUCH_ONDRAG", dict);
    }

    public void On_Drag(Rigidbody2D body , Vector2 worldPosition)
    {
        if(luaBehaviour == null)
        {
            return;
        }
        Vector3 point = worldPosition;

        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", body.gameObject);
        dict.set("touchPoint", point);

        this.luaBehaviour.Notify("KEY_P2DEXT_ONDRAG", dict);
    }

    public void On_DragEnd(Gesture gesture)
    {
        if(luaBehaviour == null)
        {
            return;
        }
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);

        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("touchPoint", point);

        this.luaBehaviour.Notify("KEY_EASYTOUCH_ONDRAGEND", dict);
    }

    public void On_DragEnd(Rigidbody2D body , Vector2 worldPosition)
    {
        if(luaBehaviour == null)
        {
            return;
        }
        Vector3 point = worldPosition;

        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", body.gameObject);
        dict.set("touchPoint", point);

        this.luaBehaviour.Notify("KEY_P2DEXT_ONDRAGEND", dict);
    }

    public void On_SwipeStart(Gesture gesture)
    {
        if(luaBehaviour == null)
        {
            return;
        }
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);

        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("touchPoint", point);
        // Swipe payloads add EasyTouch's per-frame deltaPosition and its swipeVector next to the
        // world point.
        dict.set("deltaPosition", gesture.deltaPosition);
        dict.set("swipeVector", gesture.swipeVector);

        this.luaBehaviour.Notify("KEY_EASYTOUCH_ONSWIPESTART", dict);
    }

    public void On_Swipe(Gesture gesture)
    {
        if(luaBehaviour == null)
        {
            return;
        }
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);

        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("touchPoint", point);
        dict.set("deltaPosition", gesture.deltaPosition);
        dict.set("swipeVector", gesture.swipeVector);

        this.luaBehaviour.Notify("KEY_EASYTOUCH_ONSWIPE", dict);
    }

    public void On_SwipeEnd(Gesture gesture)
    {
        if(luaBehaviour == null)
        {
            return;
        }
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);

        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("touchPoint", point);
        dict.set("deltaPosition", gesture.deltaPosition);
        dict.set("swipeVector", gesture.swipeVector);

        this.luaBehaviour.Notify("KEY_EASYTOUCH_ONSWIPEEND", dict);
    }

    public void On_TouchStart(Gesture gesture)
    {
        if(luaBehaviour == null)
        {
            return;
        }
        
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        // Unlike the drag and swipe payloads in this class, touch payloads also include
        // pickedUIElement, so Lua can react to touches that land on UI.
        dict.set("pickedUIElement", gesture.pickedUIElement);
        dict.set("touchPoint", point);
    
        this.luaBehaviour.Notify("KEY_EASYTOUCH_ONTOUCHSTART", dict);
    }

     public void On_TouchDown(Gesture gesture)
    {
        if(luaBehaviour == null)
        {
            return;
        }

        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("pickedUIElement", gesture.pickedUIElement);
        dict.set("touchPoint", point);

        this.luaBehaviour.Notify("KEY_EASYTOUCH_ONTOUCHDOWN", dict);
    }

    public void On_TouchUp(Gesture gesture)
    {
        if(luaBehaviour == null)
        {
            return;
        }
        
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("pickedUIElement", gesture.pickedUIElement);
        dict.set("touchPoint", point);

        this.luaBehaviour.Notify("KEY_EASYTOUCH_ONTOUCHUP", dict);
    }

    public void On_FindPath(DynamicList dynamicList)
    {
		if (luaBehaviour == null) 
        {
			return;
		}
		
        DynamicDictionary dict = new DynamicDictionary();
        // Wraps the supplied path list under the single key path.
        dict.set("path", dynamicList);

        this.luaBehaviour.Notify("KEY_CUSTOM_ONFINDPATH", dict);
    }

    public void On_Changed(DynamicDictionary eventArgs)
    {
		if (luaBehaviour == null) 
        {
			return;
		}

        // Unlike the other handlers, this one passes the caller's own dictionary straight through
        // as the payload instead of building a new one.
        this.luaBehaviour.Notify("KEY_CUSTOM_ONCHANGED", eventArgs);
    }

    public void On_Flip()
    {
        if(luaBehaviour == null)
        {
            return;
        }

        // Sends an empty dictionary rather than null, so Lua gets a non-null argument for this
        // key.
        DynamicDictionary dict = new DynamicDictionary();

        this.luaBehaviour.Notify("KEY_CUSTOM_ONFLIP", dict);
    }
}
