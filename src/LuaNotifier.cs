/*
 * Publishes UI, gesture, physics, animation, photo and authorization callbacks to Lua through a
 * private LuaEventEmitter, not to a single LuaBehaviour. Lua subscribes with AddListener, passing
 * one of the string keys below plus a function and its table. Each On_ handler packs its arguments
 * into a DynamicDictionary and calls Notify with one of those keys. Several overloads share a key
 * but fill different fields, so a listener must check which fields are present. Subscriptions last
 * until they are removed one at a time, removed per table, cleared, or dropped by OnDestroy.
 */
using UnityEngine;

using LuaInterface;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using HedgehogTeam.EasyTouch;
using Zenlarel;

public class LuaNotifier : MonoBehaviour
{
    /// <summary>
    /// Its value is the same string that LuaEventNotifier sends from its string click overload. The
    /// EasyTouch constants here lack the KEY_ prefix used by LuaEventNotifier, so gesture keys from
    /// the two notifiers never match.
    /// </summary>
    public const string KEY_ONCLICK = "KEY_UIEVENT_ONCLICK";
    public const string KEY_ONPOINTERDOWN = "KEY_ONPOINTERDOWN";
    public const string KEY_ONPOINTERUP = "KEY_ONPOINTERUP";
    public const string KEY_ONTRIGGERENTER2D = "KEY_ONTRIGGERENTER2D";
    public const string KEY_ONENDEDIT = "KEY_ONENDEDIT";
    public const string ON_BEGIN_DRAG = "OnBeginDrag";
    public const string ON_END_DRAG = "OnEndDrag";
    public const string ANIMATION_EVENT = "ANIMATION_EVENT";
    public const string ON_VALUE_CHANGED = "ON_VALUE_CHANGED";
    public const string ON_TAKE_PHOTO_START = "ON_TAKE_PHOTO_START";
    public const string ON_TAKE_PHOTO_END = "ON_TAKE_PHOTO_END";
    public const string ON_REQUEST_AUTHORIZATION = "ON_REQUEST_AUTHORIZATION";
    public const string EASYTOUCH_ONTOUCHSTART = "EASYTOUCH_ONTOUCHSTART";
    public const string EASYTOUCH_ONTOUCHDOWN = "EASYTOUCH_ONTOUCHDOWN";
    public const string EASYTOUCH_ONTOUCHUP = "EASYTOUCH_ONTOUCHUP";
    public const string EASYTOUCH_ONDRAGSTART = "EASYTOUCH_ONDRAGSTART";
    public const string EASYTOUCH_ONDRAG = "EASYTOUCH_ONDRAG";
    public const string EASYTOUCH_ONDRAGEND = "EASYTOUCH_ONDRAGEND";
    public const string EASYTOUCH_ONSWIPEEND = "EASYTOUCH_ONSWIPEEND";
    public const string EASYTOUCH_ONSWIPESTART = "EASYTOUCH_ONSWIPESTART";
    public const string EASYTOUCH_ONSWIPE = "EASYTOUCH_ONSWIPE";
    public const string ON_SELECTED = "ON_SELECTED";
    public const string ON_FIRST_FRAME = "ON_FIRST_FRAME";
    public const string ON_LAST_FRAME = "ON_LAST_FRAME";
    public const string ON_CHANGE = "ON_CHANGE";
    public const string ON_TRACE_END = "ON_TRACE_END";

    /// <summary>
    /// Holds every Lua subscription for this component. All Notify calls and all listener
    /// management go through it.
    /// </summary>
    private LuaEventEmitter<LuaEventListener> emitter = new LuaEventEmitter<LuaEventListener>();

    public void On_Click(string text)
    {
        
        DynamicDictionary dict = new DynamicDictionary();
        // The payload for this overload is pointerPress plus text. With no pointer data passed in,
        // the clicked object is read from the EventSystem's current selection.
        dict.set("pointerPress", EventSystem.current.currentSelectedGameObject);
        dict.set("text", text);

        this.Notify(KEY_ONCLICK, dict);
    }
    
    public void On_Click(BaseEventData eventData)
    {
        PointerEventData ped = eventData as PointerEventData;
        
        DynamicDictionary dict = new DynamicDictionary();
        // Shares KEY_ONCLICK with the other two On_Click overloads, but sets only pointerPress.
        dict.set("pointerPress", ped.pointerPress);

        this.Notify(KEY_ONCLICK, dict);
    }

    public void On_BeginDrag(BaseEventData eventData)
    {
        // The event data is not read. Lua receives an empty dictionary, which reports only that a
        // drag began; On_EndDrag works the same way.
        DynamicDictionary dict = new DynamicDictionary();

        this.Notify(ON_BEGIN_DRAG, dict);
    }

    public void On_EndDrag(BaseEventData eventData)
    {
        DynamicDictionary dict = new DynamicDictionary();

        this.Notify(ON_END_DRAG, dict);
    }

    public void On_Click(int id)
    {
        DynamicDictionary dict = new DynamicDictionary();
        // The third payload shape under KEY_ONCLICK holds only id and has no pointerPress.
        dict.set("id", id);

        this.Notify(KEY_ONCLICK, dict);
    }

    public void On_PointerDown(BaseEventData eventData)
    {
        PointerEventData ped = eventData as PointerEventData;
        
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pointerPress", ped.pointerPress);

        this.Notify(KEY_ONPOINTERDOWN, dict);
    }

    public void On_PointerUp(BaseEventData eventData)
    {
        PointerEventData ped = eventData as PointerEventData;

        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pointerPress", ped.pointerPress);

        this.Notify(KEY_ONPOINTERUP, dict);
    }

    public void On_TriggerEnter2D(Collider2D other)
    {
        DynamicDictionary dict = new DynamicDictionary();
        // Because of the underscore in its name, Unity does not call this as the OnTriggerEnter2D
        // physics message; another script has to call it. The other collider is placed in the
        // payload as given.
        dict.set("collider2D", other);

        this.Notify(KEY_ONTRIGGERENTER2D,dict);
    }

    public void On_EndEdit(InputField input)
    {
        DynamicDictionary dict = new DynamicDictionary();
        // Passes the InputField component itself, so Lua reads its text when it handles the event.
        dict.set("input", input);

        this.Notify(KEY_ONENDEDIT,dict);
    }

    public void On_AnimationEvent(string eventName)
    {
        DynamicDictionary dict = new DynamicDictionary();
        // Has the single-string signature that Unity animation events can call by method name.
        dict.set("eventName", eventName);

        this.Notify(ANIMATION_EVENT, dict);
    }

    public void On_ValueChanged(Vector2 value)
    {
        DynamicDictionary dict = new DynamicDictionary();
        // ON_VALUE_CHANGED carries value as a Vector2, such as (0, 1), or, in the next overload,
        // as a float, such as 0.5. Listeners must accept both.
        dict.set("value", value);

        this.Notify(ON_VALUE_CHANGED, dict);
    }

    public void On_ValueChanged(float value)
    {
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("value", value);

        this.Notify(ON_VALUE_CHANGED, dict);
    }

    public void On_TakePhotoStart(string path)
    {
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("path", path);

        this.Notify(ON_TAKE_PHOTO_START, dict);
    }

    public void On_TakePhotoEnd(string path)
    {
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("path", path);

        this.Notify(ON_TAKE_PHOTO_END, dict);
    }

    public void On_RequestAuthorization(bool success)
    {
        DynamicDictionary dict = new DynamicDictionary();
        // Reports only whether the request succeeded, under the single key success.
        dict.set("success", success);

        this.Notify(ON_REQUEST_AUTHORIZATION, dict);
    }

    public void On_TouchStart(Gesture gesture)
    {
        // Uses the same world-point rule as LuaEventNotifier. Every gesture payload in this class
        // also adds pickedUIElement and screenPoint, the raw touch position in screen pixels taken
        // from gesture.position.
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("pickedUIElement", gesture.pickedUIElement);
        dict.set("touchPoint", point);
        dict.set("screenPoint", gesture.position);
        this.Notify(EASYTOUCH_ONTOUCHSTART, dict);
    }

     public void On_TouchDown(Gesture gesture)
    {
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("pickedUIElement", gesture.pickedUIElement);
        dict.set("touchPoint", point);
        dict.set("screenPoint", gesture.position);

        this.Notify(EASYTOUCH_ONTOUCHDOWN, dict);
    }

    public void On_TouchUp(Gesture gesture)
    {
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("pickedUIElement", gesture.pickedUIElement);
        dict.set("touchPoint", point);
        dict.set("screenPoint", gesture.position);

        this.Notify(EASYTOUCH_ONTOUCHUP, dict);
    }

    /// <summary>
    /// Unlike LuaEventNotifier's drag payload, this one also carries pickedUIElement and
    /// screenPoint.
    /// </summary>
    public void On_DragStart(Gesture gesture)
    {
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("pickedUIElement", gesture.pickedUIElement);
        dict.set("touchPoint", point);
        dict.set("screenPoint", gesture.position);

        this.Notify(EASYTOUCH_ONDRAGSTART, dict);
    }

    public void On_Drag(Gesture gesture)
    {
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("pickedUIElement", gesture.pickedUIElement);
        dict.set("touchPoint", point);
        dict.set("screenPoint", gesture.position);

        this.Notify(EASYTOUCH_ONDRAG, dict);
    }

    public void On_DragEnd(Gesture gesture)
    {
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("pickedUIElement", gesture.pickedUIElement);
        dict.set("touchPoint", point);
        dict.set("screenPoint", gesture.position);

        this.Notify(EASYTOUCH_ONDRAGEND, dict);
    }

    public void On_SwipeStart(Gesture gesture)
    {
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("pickedUIElement", gesture.pickedUIElement);
        dict.set("touchPoint", point);
        // Swipe payloads add deltaPosition and swipeVector on top of the fields every gesture
        // payload shares.
        dict.set("deltaPosition", gesture.deltaPosition);
        dict.set("swipeVector", gesture.swipeVector);
        dict.set("screenPoint", gesture.position);

        this.Notify(EASYTOUCH_ONSWIPESTART, dict);
    }

    public void On_Swipe(Gesture gesture)
    {
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("pickedUIElement", gesture.pickedUIElement);
        dict.set("touchPoint", point);
        dict.set("deltaPosition", gesture.deltaPosition);
        dict.set("swipeVector", gesture.swipeVector);
        dict.set("screenPoint", gesture.position);

        this.Notify(EASYTOUCH_ONSWIPE, dict);
    }

    public void On_SwipeEnd(Gesture gesture)
    {
        Vector3 point = gesture.pickedObject != null ? gesture.GetTouchToWorldPoint(gesture.pickedObject.transform.position) : gesture.GetTouchToWorldPoint(0);
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("pickedObject", gesture.pickedObject);
        dict.set("pickedUIElement", gesture.pickedUIElement);
        dict.set("touchPoint", point);
        dict.set("deltaPosition", gesture.deltaPosition);
        dict.set("swipeVector", gesture.swipeVector);
        dict.set("screenPoint", gesture.position);

        this.Notify(EASYTOUCH_ONSWIPEEND, dict);
    }

   public void On_Selected(GameObject selectedObject, string message)
   {
        DynamicDictionary dict = new DynamicDictionary();
        // ON_SELECTED has two payload shapes: selectedObject plus message here, or only index in
        // the next overload.
        dict.set("selectedObject", selectedObject);
        dict.set("message", message);

        this.Notify(ON_SELECTED, dict);
   }

   public void On_Selected(int index)
   {
        DynamicDictionary dict = new DynamicDictionary();
        dict.set("index", index);

        this.Notify(ON_SELECTED, dict);
   }

   public void On_FirstFrame()
   {
        // Sends null instead of an empty dictionary, as On_LastFrame and On_TraceEnd also do, so
        // listeners for these keys get no payload.
        this.Notify(ON_FIRST_FRAME, null);
   }

   public void On_LastFrame()
   {
        this.Notify(ON_LAST_FRAME, null);
   }

   public void On_Change(float value)
   {
        DynamicDictionary dict = new DynamicDictionary();
        // ON_CHANGE is a key separate from ON_VALUE_CHANGED, even though both carry a float value.
        dict.set("value", value);

        this.Notify(ON_CHANGE, dict);
   }

   public void On_TraceEnd()
   {
        Notify(ON_TRACE_END, null);
   }

    /// <summary>
    /// Subscribes a Lua function under one of the key constants, together with the table it belongs
    /// to. RemoveAllListeners takes such a table.
    /// </summary>
    public void AddListener(string key, LuaFunction luaFunc, LuaTable luaTable)
    {
        this.emitter.AddListener(key, luaFunc, luaTable);
    }

    public void RemoveListener(string key, LuaFunction luaFunc, LuaTable luaTable)
    {
        this.emitter.RemoveListener(key, luaFunc, luaTable);
    }

    public void RemoveAllListeners(LuaTable luaTable)
    {
        this.emitter.RemoveAllListeners(luaTable);
    }

    public void Clear()
    {
        this.emitter.Clear();
    }

    /// <summary>
    /// Public, so Lua or other C# code can raise any key, including keys with no handler here. args
    /// may be null.
    /// </summary>
    public void Notify(string key, DynamicDictionary args)
    {
        this.emitter.Notify(key, args);
    }

    private void OnDestroy()
    {
        // Drops all subscriptions when the component is destroyed, so the emitter keeps no Lua
        // function or table references after the object is gone.
        Clear();
    }
}
