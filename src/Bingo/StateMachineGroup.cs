/*
 * Scene component that only carries a group name string.
 */
using UnityEngine;

namespace Bingo
{
    public class StateMachineGroup : MonoBehaviour
    {
        public string groupName;
    }
}
