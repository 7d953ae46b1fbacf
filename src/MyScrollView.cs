/*
 * Scroll view that, besides its recycled cells, shows extra inserted cells placed at fractional
 * data indices. The position controller drives scrolling: each position update moves the regular
 * cells through the base class, then places every inserted cell by mapping its index into the
 * currently visible range, with wrap-around since positions loop over the cell count. Cells and
 * inserted cells share one context object holding offset, interval, factor and the press handler.
 * Data replacement tells the controller the new count before contents are rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MyScrollView : MyFancyScrollView<MyCellDto, MyScrollViewContext>
{
    /// <summary>
    /// Source of position and selection events, subscribed in Awake.
    /// </summary>
    [SerializeField] MyScrollPositionController scrollPositionController = default;
    /// <summary>
    /// Hidden template cloned for each inserted cell; clones share its parent.
    /// </summary>
    [SerializeField] GameObject insertedCellBase = default;
    [SerializeField] float cellFactor = 1;

    /// <summary>
    /// Inserted cells currently alive; each is repositioned on every scroll update.
    /// </summary>
    List<MyScrollViewInsertedCell> insertedCells = new List<MyScrollViewInsertedCell>();

    public float CellFactor
    {
        get
        {
            return cellFactor;
        }
        set
        {
            cellFactor = value;

            // Before Awake creates the context only the field changes, and Awake copies it in
            // later.
            var context = this.context;
            if (context != null)
            {
                context.CellFactor = cellFactor;
            }
        }
    }

    void Awake()
    {
        scrollPositionController.OnUpdatePosition.AddListener(UpdatePosition);
        scrollPositionController.OnItemSelected.AddListener(CellSelected);

        SetContext(new MyScrollViewContext
        {
            OnPressedCell = OnPressedCell,
            CellOffset = cellOffset,
            CellInterval = cellInterval,
            CellFactor = cellFactor,
        });

        // The template stays hidden so only its clones show.
        insertedCellBase.SetActive(false);

        base.Awake();
    }

    public void UpdateData(List<MyCellDto> data)
    {
        cellData = data;
        // The controller gets the count before contents refresh so scrolling bounds match the new
        // data.
        scrollPositionController.SetDataCount(cellData.Count);
        UpdateContents();
    }

    public void UpdateData(List<GameObject> gameObjectList)
    {
        List<MyCellDto> cellList = new List<MyCellDto>();

        for (int index = 0; index < gameObjectList.Count; index++)
        {
            // Labels follow the list index, for example "Cell 0", with Follower holding the given
            // object.
            cellList.Add(new MyCellDto() { Message = "Cell " + index , Follower = gameObjectList[index]});
        }

        cellData = cellList;
        scrollPositionController.SetDataCount(cellData.Count);
        UpdateContents();
    }

    protected override void UpdatePosition(float position)
    {
        // Regular cells move first, then each inserted cell is placed for the same position.
        base.UpdatePosition(position);

        foreach (var insertedCell in insertedCells)
        {
            UpdateInsertedCellForPosition(insertedCell, position);
        }
    }

    void CellSelected(int cellIndex)
    {
    }

    void OnPressedCell(MyScrollViewCell cell)
    {
    }

    public GameObject AddInsertedCell(float dataIndexFloat)
    {
        var insertedCell = CreateInsertedCell(dataIndexFloat);
        insertedCells.Add(insertedCell);
        // Placed at once for the current position instead of waiting for the next scroll event.
        UpdateInsertedCellForPosition(insertedCell, CurrentPosition);
        return insertedCell.gameObject;
    }

    public bool RemoveInsertedCell(GameObject insertedCellGo)
    {
        // If the object has no such component nothing is removed from the list, yet the object is
        // still destroyed and true is returned.
        MyScrollViewInsertedCell insertedCell= insertedCellGo.GetComponent<MyScrollViewInsertedCell>();
        insertedCells.Remove(insertedCell);
        GameObject.Destroy(insertedCellGo);
        return true;
    }

    MyScrollViewInsertedCell CreateInsertedCell(float dataIndexFloat)
    {
        var cellGameObject = Instantiate(insertedCellBase);
        cellGameObject.SetActive(true);

        var cell = cellGameObject.GetComponent<MyScrollViewInsertedCell>();
        cell.DataIndexFloat = dataIndexFloat;

        cell.transform.SetParent(insertedCellBase.transform.parent);

        cell.SetContext(context);
        // Starts hidden; the placement step decides whether it shows.
        cell.SetVisible(false);

        return cell;
    }

    void UpdateInsertedCellForPosition(MyScrollViewInsertedCell insertedCell, float position)
    {
        // Visible span in position units: with position 2, offset 0.5 and interval 0.25, first is
        // 0 and last is 4.
        var firstCellPosition = position - (cellOffset / cellInterval);
        var lastCellPosition = firstCellPosition + (1 / cellInterval);

        // Both ends and the index are wrapped into the range 0 to cells.Count minus 1, using the
        // number of cell objects.
        firstCellPosition = GetLoopPosition(firstCellPosition, cells.Count);
        lastCellPosition = GetLoopPosition(lastCellPosition, cells.Count);

        var indexFloat = GetLoopPosition(insertedCell.DataIndexFloat, cells.Count);

        bool visible = false;
        float normalizedPosition = 0;

        // If first is below last the span does not cross the loop seam; otherwise it wraps past
        // the end.
        if (firstCellPosition - lastCellPosition < -Mathf.Epsilon)
        {
            //普通情况,加塞元素需要在第一个,和最后一个可见元素之间
            if (indexFloat >= firstCellPosition && indexFloat <= lastCellPosition)
            {
                visible = true;
                normalizedPosition = (indexFloat - firstCellPosition) / (lastCellPosition - firstCellPosition);
            }
        } else
        {
            //需要绕一下的情况
            if (indexFloat <= lastCellPosition)
            {
                //最后一个元素的右边
                visible = true;
                // With 5 cells, first 4 and last 1 the span is 2 long; index 0.5 gives 1 - 0.5/2 =
                // 0.75.
                normalizedPosition = 1 - (lastCellPosition - indexFloat)/ (cells.Count - (firstCellPosition - lastCellPosition));
            } else if (indexFloat >= firstCellPosition)
            {
                //第一个元素的左边
                visible = true;
                // Same span, index 4.5 gives 0.5/2 = 0.25.
                normalizedPosition = (indexFloat - firstCellPosition) / (cells.Count - (firstCellPosition - lastCellPosition));
            } else
            {
                //既不在第一个元素的左边,也不在最后一个元素的右边,就是不显示的情况
            }
        }

        if (visible)
        {
            insertedCell.SetVisible(true);
            insertedCell.UpdatePosition(normalizedPosition);
        } else
        {
            // Hidden cells still get a position, 0 here.
            insertedCell.SetVisible(false);
            insertedCell.UpdatePosition(normalizedPosition);
        }
    }

    float GetLoopPosition(float position, float length)
    {
        if (position < 0)
        {
            // With length 5, -1.5 becomes 4 + (-0.5 % 5) = 3.5, since C# keeps the dividend's
            // sign.
            position = length - 1 + ((position + 1) % length);
        }
        else if (position > length - 1)
        {
            // With length 5, 6.5 becomes 1.5; values between 4 and 5 stay as they are.
            position = position % length;
        }

        return position;
    }
}
