/*
 * Holds group settings set in the inspector, and Awake indexes them by name so FindGroup can look
 * them up. The current field is hidden from the inspector.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Bingo
{
    public class StateMachineGroupManager : MonoBehaviour
    {
        public StateMachineGroupInfo[] members;

        [HideInInspector]
        public StateMachineGroupInfo current;

        /// <summary>
        /// Built only when members is non-empty; a duplicate name makes Add throw.
        /// </summary>
        private Dictionary<string, StateMachineGroupInfo> map;

        void Awake()
        {
            if (members.Length > 0)
            {
                map = new Dictionary<string, StateMachineGroupInfo>();

                for (int i = 0; i < members.Length; i++)
                {
                     map.Add(members[i].name, members[i]);
                }
            }
        }

        /// <summary>
        /// Returns null before Awake runs, when members was empty, or for an unknown name.
        /// </summary>
        public StateMachineGroupInfo FindGroup(string name)
        {
            if (map != null)
            {
                StateMachineGroupInfo item;
                map.TryGetValue(name, out item);
                return item;
            }
            return null;
        }
    }

    /// <summary>
    /// Per-group flags, serialized so Unity can show them in the inspector.
    /// </summary>
    [Serializable]
    public class StateMachineGroupInfo
    {
        public string name;
        public bool clearStateStackOnEnter = false;
        public bool clearStateStackOnExit = false;
    }
}
