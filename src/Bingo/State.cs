/*
 * A plain state whose lifecycle methods each call an optional callback, checking it for null
 * first, and track isActive. Enter sets isActive before onEnter runs, and exit clears it only
 * after onExit runs. Every instance is registered by name in a static map that Get reads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Bingo
{
    /// <summary>
    /// A simple state for a state machine
    /// </summary>
    public class State : IState
    {
        static private Dictionary<string, State> stateMap = new Dictionary<string, State>();

        #region Properties

        public Action onEnter { get; set; }

        public Action onSuspend { get; set; }

        public Action onResume { get; set; }

        public Action onUpdate { get; set; }

        public Action<bool> onExit { get; set; }

        public bool isActive { get; set; }

        public string name { get; set; }

        public IState parent { get; set; }

        #endregion

        public State(string name)
        {
            this.name = name;
            this.isActive = false;
            // Names must be unique, because a duplicate name makes Dictionary.Add throw.
            stateMap.Add(name, this);
        }

        /// <summary>
        /// Returns null for a name that was never registered.
        /// </summary>
        static public State Get(string name)
        {
            State state = null;
            stateMap.TryGetValue(name, out state);
            return state;
        }

        #region Core
        virtual public void OnStateExit(bool forced)
        {
            if (onExit != null)
            {
                onExit(forced);
            }
            this.isActive = false;
        }

        /// <summary>
        /// Suspend and resume leave isActive unchanged, so a suspended state still counts as being
        /// in a stack.
        /// </summary>
        virtual public void OnStateSuspend()
        {
            if (onSuspend != null)
            {
                onSuspend();
            }
        }
        
        virtual public void OnStateResume()
        {
            if (onResume != null)
            {
                onResume();
            }
        }

        virtual public void OnStateUpdate()
        {
            if (onUpdate != null)
            {
                onUpdate();
            }
        }

        virtual public void OnStateEnter()
        {
            this.isActive = true;
            if (onEnter != null)
            {
                onEnter();
            }
        }
        #endregion

        public override string ToString()
        {
            return name;
        }
    }
}
