/*
 * Gives the game-over state the name GameOver and returns true for isAllButtonDelegate.
 */
using UnityEngine;
using Bingo.Talrorex;

public class GameOverStateModel : StateModel
{
    public override string stateName {
        get {
            return "GameOver";
        }
    }

    public override bool isAllButtonDelegate {
        get {
            return true;
        }
    }
}
