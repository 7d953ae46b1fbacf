/*
 * Module that keeps one active GameStateBase component on its own GameObject and swaps it on
 * request, interleaving the old and new states' lifecycle hooks step by step.
 */
using UnityEngine;

using Zenlarel;

public class GameStateMachine : Module
{
  private GameStateBase currentState;

  public GameStateMachine() { }

  public static GameStateMachine Instance
  {
    get
    {
      return AppFacade.Instance.GetModule<GameStateMachine>();
    }
  }

  // Transition to the state 'T'.
  public T StateTransition<T>() where T : GameStateBase
  {
    Debug.Log("[GameStateMachine] StateTransition: " + typeof(T).Name);
    GameStateBase _oldState = this.currentState;
    // The new state is attached before any hook runs, and old-state hooks are skipped on the first
    // transition. The old component is destroyed only after the new state's DoneEnter.
    this.currentState = (GameStateBase)this.gameObject.AddComponent(typeof(T));
    if (_oldState != null) {
      _oldState.PrepareExit();
    }
    this.currentState.PrepareEnter();
    if(_oldState != null) {
      _oldState.Exit();
    }
    this.currentState.Enter();
    if(_oldState != null) {
      _oldState.DoneExit();
    }
    this.currentState.DoneEnter();

    GameObject.Destroy(_oldState);
    
    return this.currentState as T;
  }
}
