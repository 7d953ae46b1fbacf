using System;

/// <summary>
/// What MyScrollView shares with its cells: the press callback and the layout. CellOffset is where
/// the current item sits in the view and CellInterval the step between items, both as fractions of
/// the view; CellFactor is the distance between neighbouring cells.
/// </summary>
public class MyScrollViewContext
{
    public Action<MyScrollViewCell> OnPressedCell;
    public float CellOffset;
    public float CellInterval;
    public float CellFactor;

    /// <summary>The local x of a cell at a position in the view (0 at its start, 1 at its end).</summary>
    public float CellX(float position)
    {
        return (position - CellOffset) / CellInterval * CellFactor;
    }
}
