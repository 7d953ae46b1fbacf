using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A looping scroll view with one cell per data item, cloned from cellBase into cellContainer.
/// At a position (in items) the current item sits at cellOffset of the view and the others follow
/// it cellInterval apart, wrapping round; a cell that falls outside the view is hidden.
/// </summary>
public class MyFancyScrollView<TData, TContext> : MonoBehaviour where TContext : class
{
    [SerializeField] protected float cellInterval = 0.25f;
    [SerializeField] protected float cellOffset = 0.5f;
    [SerializeField] GameObject cellBase = default;
    [SerializeField] Transform cellContainer = default;

    protected TContext context;
    protected List<TData> cellData = new List<TData>();
    protected readonly List<MyFancyScrollViewCell<TData, TContext>> cells = new List<MyFancyScrollViewCell<TData, TContext>>();
    float currentPosition;

    public float CurrentPosition
    {
        get { return currentPosition; }
    }

    protected void Awake()
    {
        cellBase.SetActive(false);
    }

    protected void SetContext(TContext context)
    {
        this.context = context;
        foreach (var cell in cells)
        {
            cell.SetContext(context);
        }
    }

    /// <summary>
    /// Makes or removes cells to match the data, gives each cell its item and places them.
    /// </summary>
    protected void UpdateContents()
    {
        while (cells.Count < cellData.Count)
        {
            var cellObject = Instantiate(cellBase);
            cellObject.transform.SetParent(cellContainer, false);
            cellObject.SetActive(true);
            var cell = cellObject.GetComponent<MyFancyScrollViewCell<TData, TContext>>();
            cell.SetContext(context);
            cells.Add(cell);
        }
        while (cells.Count > cellData.Count)
        {
            Destroy(cells[cells.Count - 1].gameObject);
            cells.RemoveAt(cells.Count - 1);
        }
        for (int i = 0; i < cells.Count; i++)
        {
            cells[i].DataIndex = i;
            cells[i].UpdateContent(cellData[i]);
        }
        UpdatePosition(currentPosition);
    }

    protected virtual void UpdatePosition(float position)
    {
        currentPosition = position;
        // The item at the start of the view; item i sits (i - first) items after it, wrapped.
        float first = position - cellOffset / cellInterval;
        for (int i = 0; i < cells.Count; i++)
        {
            float items = (i - first) % cells.Count;
            if (items < 0)
            {
                items += cells.Count;
            }
            float cellPosition = items * cellInterval;
            bool visible = cellPosition <= 1f + 1e-4f;
            cells[i].SetVisible(visible);
            if (visible)
            {
                cells[i].UpdatePosition(cellPosition);
            }
        }
    }
}

/// <summary>
/// A cell of MyFancyScrollView: shows one item at a position in the view, 0 at its start and 1 at
/// its end.
/// </summary>
public abstract class MyFancyScrollViewCell<TData, TContext> : MonoBehaviour where TContext : class
{
    protected TContext context;

    public int DataIndex { get; set; }

    public void SetContext(TContext context)
    {
        this.context = context;
    }

    public abstract void UpdateContent(TData itemData);

    public abstract void UpdatePosition(float position);

    public virtual void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }
}
