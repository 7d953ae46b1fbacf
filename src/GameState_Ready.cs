/*
 * Declares a ready game state that adds nothing to GameStateBase.
 */
using UnityEngine;
using Zenlarel;

public class GameState_Ready : GameStateBase
{

}
