using UnityEngine;

/// <summary>
/// A MyScrollView cell: placed along x by its position in the view, CellFactor from its
/// neighbours; its item's Follower is moved onto it and shown and hidden with it.
/// </summary>
public class MyScrollViewCell : MyFancyScrollViewCell<MyCellDto, MyScrollViewContext>
{
    MyCellDto data;

    public override void UpdateContent(MyCellDto itemData)
    {
        data = itemData;
    }

    public override void UpdatePosition(float position)
    {
        transform.localPosition = new Vector3(context.CellX(position), 0, 0);
        if (data.Follower != null)
        {
            data.Follower.transform.position = transform.position;
        }
    }

    public override void SetVisible(bool visible)
    {
        base.SetVisible(visible);
        if (data != null && data.Follower != null)
        {
            data.Follower.SetActive(visible);
        }
    }
}
