using UnityEngine;
using Bingo.Talrorex;

/// <summary>
/// Names the in-game state, the state of a run being played.
/// </summary>
public class InGameStateModel : StateModel
{
    public override string stateName
    {
        get
        {
            return "InGame";
        }
    }
}
