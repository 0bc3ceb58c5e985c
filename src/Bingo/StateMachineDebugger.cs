/*
 * Scene component holding the machine that DebugStack points it at.
 */
using UnityEngine;

namespace Bingo
{
    public class StateMachineDebugger : MonoBehaviour
    {
        public StateMachine stateMachine;
    }
}
