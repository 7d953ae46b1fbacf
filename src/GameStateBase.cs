/*
 * Abstract MonoBehaviour base for game states, with six empty virtual lifecycle hooks that
 * subclasses override as needed.
 */
using UnityEngine;

public abstract class GameStateBase : MonoBehaviour {
  protected GameStateBase() { }

  // State life function
  //   .. state lifecycle
  public virtual void PrepareEnter() { }
  public virtual void Enter() { }
  public virtual void DoneEnter() { }
  public virtual void PrepareExit() { }
  public virtual void Exit() { }
  public virtual void DoneExit() { }
}
