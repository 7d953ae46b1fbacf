using UnityEngine;

/// <summary>
/// The item of one MyScrollView cell: its text and the object that follows the cell.
/// </summary>
public class MyCellDto
{
    public string Message;
    public GameObject Follower;
}
