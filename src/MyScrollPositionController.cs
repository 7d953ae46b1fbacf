using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The scroll position of a MyScrollView, in items. ScrollTo moves it to an item over a time,
/// raising OnUpdatePosition every frame; at the end the position is wrapped into the data and
/// OnItemSelected gets the item, unless there is no data.
/// </summary>
public class MyScrollPositionController : MonoBehaviour
{
    [Serializable]
    public class UpdatePositionEvent : UnityEvent<float> { }

    [Serializable]
    public class ItemSelectedEvent : UnityEvent<int> { }

    public UpdatePositionEvent OnUpdatePosition = new UpdatePositionEvent();
    public ItemSelectedEvent OnItemSelected = new ItemSelectedEvent();

    int dataCount;
    float position, startPosition, endPosition, duration, elapsed;
    bool scrolling;

    public void SetDataCount(int count)
    {
        dataCount = count;
    }

    public void ScrollTo(int index, float duration)
    {
        startPosition = position;
        endPosition = index;
        this.duration = duration;
        elapsed = 0;
        scrolling = true;
    }

    void Update()
    {
        if (!scrolling)
        {
            return;
        }
        elapsed += Time.deltaTime;
        float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1f;
        position = startPosition + (endPosition - startPosition) * t;
        if (t < 1f)
        {
            OnUpdatePosition.Invoke(position);
            return;
        }
        scrolling = false;
        if (dataCount == 0)
        {
            return;
        }
        int selected = ((int)endPosition % dataCount + dataCount) % dataCount;
        position = selected;
        OnUpdatePosition.Invoke(position);
        OnItemSelected.Invoke(selected);
    }
}
