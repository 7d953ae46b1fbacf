using UnityEngine;

/// <summary>
/// The TV edition's splash, added to the "UI" object by GameMain, which then waits a second before
/// starting the rest. Nothing is drawn here, so it has no behaviour of its own.
/// </summary>
public class LoadSplash : MonoBehaviour
{
}
