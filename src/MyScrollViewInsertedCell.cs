using UnityEngine;

/// <summary>
/// An extra MyScrollView cell at a fractional data index (2.5 is midway between items 2 and 3),
/// placed along x as the cells are.
/// </summary>
public class MyScrollViewInsertedCell : MonoBehaviour
{
    MyScrollViewContext context;

    public float DataIndexFloat { get; set; }

    public void SetContext(MyScrollViewContext context)
    {
        this.context = context;
    }

    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }

    public void UpdatePosition(float position)
    {
        transform.localPosition = new Vector3(context.CellX(position), 0, 0);
    }
}
