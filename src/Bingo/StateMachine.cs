/*
 * Implements a hierarchical stack machine in which each machine keeps a stack of states, and a
 * stack entry can itself be a machine. Push and pop calls are routed to the deepest machine that
 * holds states (currentStateMachine), unless ignoreCurrent targets this machine's own stack. A
 * push suspends the state being covered and enters the new one. A pop exits the deepest state and
 * resumes the one below, and when a nested machine empties, that machine is popped from its
 * parent. A root's parent is the shared none sentinel, and a root never pops its last state except
 * inside ChangeState.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Bingo
{
	/// <summary>
	/// A state machine system. A State Machine consists of multiple State objects that can be pushed / popped on the stack
	/// </summary>
    public class StateMachine : IState
    {
        /// <summary>
        /// Registry of named machines; a duplicate name makes the constructor's Dictionary.Add
        /// throw, after the stack has already been reset.
        /// </summary>
        static private Dictionary<string, StateMachine> stateMap = new Dictionary<string, StateMachine>();

        #region Properties
        /// <summary>
        /// Sentinel parent for root machines, built with the protected constructor on first use;
        /// parent walks and the root pop rules stop when they reach it.
        /// </summary>
        static public StateMachine none { get; set; }
        public Action onEnter { get; set; }
		public Action onSuspend { get; set; }
		public Action onResume { get; set; }
		public Action onUpdate { get; set; }
        
        public Action<bool> onExit { get; set; }
        /// <summary>
        /// Setting this to true for the first time, while the initial state still sits at the
        /// bottom, enters that state once. This is the deferred start for an initial state that was
        /// only flagged active because the machine was inactive when it was pushed.
        /// </summary>
        public bool isActive 
        { 
            get 
            { 
                return _isActive; 
            }
            set 
            {
                this._isActive = value;
                if (this._isActive && !hasStarted && stateStack.Count > 0 && stateStack[0] == initialState)
                {
                    initialState.OnStateEnter();
                    hasStarted = true;
                }
            }
        }

        private bool _isActive;
        public string name { get; private set; }
        /// <summary>
        /// The deepest machine that currently holds states; routed push and pop calls act on its
        /// stack.
        /// </summary>
        public StateMachine currentStateMachine
        {
            get;
            protected set;
        }

        public IState parent { get; set; }

        /// <summary>
        /// The state stack representing this machine. The end of the list is considered the top of the stack.
        /// </summary>
        public readonly List<IState> stateStack;

		/// <summary>
		/// The current state of the stack in the most childern. Not nessicarily the state at the top
		/// </summary>
		public IState currentState
		{
			// Follows the top entry down through nested machines. Example: root [A, M] with M
			// holding [B, C] gives C, and if M were empty, M itself is returned.
			get {
                if (this.stateStack.Count == 0) 
                {
                    return null;
                }

                var target = this.stateStack[this.stateStack.Count - 1];
                if (target is StateMachine)
                {
                    return (target as StateMachine).currentState ?? target;
                }
                return target;
            }
		}

        /// <summary>
        /// The state at the top of this machine's own stack.
        /// </summary>
        protected virtual IState top
        {
            get
            {
                return stateStack.Count > 0 ? stateStack[stateStack.Count - 1] : null;
            }
        }
        #endregion

        #region Members
        protected IState initialState;
        
        /// <summary>
        /// Set once the initial state has been entered, so the isActive setter enters it only once.
        /// </summary>
        private bool hasStarted;
        /// <summary>
        /// True only during ChangeState's pop. It lets a root lose its last state and skips
        /// refocusing and cascading pops.
        /// </summary>
        private bool overridePopCheck;
        protected StateMachine()
        {
            name = "Root";
        }
        #endregion

        public StateMachine(string name, IState initialState)
        {
            if (none == null){
                none = new StateMachine();
            }

            this.hasStarted = false;
            this.stateStack = new List<IState>();
            this.name = name;
            // New machines start as roots; PushState overwrites parent when the machine is nested.
            this.parent = StateMachine.none;
            this.initialState = initialState;
            // Runs before registration, so the stack already holds the initial state when Add is
            // reached.
            ResetStack();

            stateMap.Add(name, this);

            if (onEnter != null)
            {
                onEnter();
            }
        }

        ~StateMachine()
        {
            // A machine whose name was already taken never got an entry, so it leaves the
            // registered one alone.
            if (Get(this.name) == this)
            {
                stateMap.Remove(this.name);
            }
        }

        static public StateMachine Get(string name)
        {
            StateMachine machine = null;
            stateMap.TryGetValue(name, out machine);
            return machine;
        }

        /// <summary>
        /// Clears every entry's active flag first, so the initial state is not refused as already
        /// being in the stack, then pushes it back. A machine used as the initial state keeps its
        /// own contents through preserve.
        /// </summary>
        public void ResetStack()
        {
            for (int i = 0; i < this.stateStack.Count; i++)
            {
                this.stateStack[i].isActive = false;
            }
            this.stateStack.Clear();
            currentStateMachine = this;
            PushState(initialState, preserve:initialState is StateMachine);
        }
            
        /// <summary>
        /// A machine with an empty stack is silently ignored, and a state already flagged active is
        /// refused with an error. The condition below amounts to currentStateMachine == this or
        /// ignoreCurrent: in that case the state goes onto this stack, otherwise the call is
        /// forwarded to currentStateMachine.
        /// </summary>
        public void PushState(IState state, bool ignoreCurrent = false, bool preserve = false)
        {
            var machine = state as StateMachine;
            if (machine != null && machine.stateStack.Count == 0)
            {
                return;
            }

            if (!state.isActive)
            {
                if (currentStateMachine == this || (ignoreCurrent && currentStateMachine != this))
                {
                    // Only an active machine suspends what it covers. Pushing a machine without
                    // ignoreCurrent also suspends every parent between the deepest state and the
                    // current machine.
                    if (isActive && currentState != null)
                    {
                        currentState.OnStateSuspend();
                        if (!ignoreCurrent && state is StateMachine)
                        {
                            IState node = currentState;
                            while ((node = node.parent) != currentStateMachine)
                            {
                                node.OnStateSuspend();
                            }
                        }
                    }

                    this.stateStack.Add(state);
                    state.parent = this;

                    if (machine != null)
                    {
                        machine.OnStatePush(preserve:preserve, invokeCallback:isActive);
                    }
                    else if (state != null)
                    {
                        // An inactive machine only flags the state; it is entered later by the
                        // deferred start or by OnStatePush re-entering flagged states.
                        if (isActive)
                        {//active
                            state.OnStateEnter();
                        }else
                        {
                            state.isActive = true;
                        }
                    }

                    DisplayInfo(string.Format("Pushing {0} <b>{1}</b> to <b>{2}</b>", top is StateMachine?"State Machine":"State", state, name));

                    // Focus moves into a pushed machine that has content, otherwise it is resolved
                    // from this machine. If focus left a nested machine other than this one, that
                    // machine is suspended.
                    var previousMachine = currentStateMachine;
                    this.UpdateCurrentStateMachine(state is StateMachine ? state : this);

                    if (isActive && this != previousMachine && previousMachine != currentStateMachine)
                    {
                        previousMachine.OnStateSuspend();
                    }
                }
                else
                {
                    // The forwarded call keeps preserve, so a nested machine pushed this way keeps
                    // its stack unless preserve is false.
                    currentStateMachine.PushState(state, ignoreCurrent, preserve);
                }
            }
            else
            {
                DisplayInfo(string.Format("Cannot push <b>{0}</b> because it's already in the stack!", state), -2);
            }
        }

        /// <summary>
        /// Without ignoreCurrent, pops the deepest state from currentStateMachine; with it, pops
        /// this machine's own top. A nested machine may pop down to empty, but a root needs more
        /// than one entry unless overridePopCheck is set, and a refusal logs a warning.
        /// </summary>
        public void PopState(bool ignoreCurrent = false, bool closeChlidren = false)
        {
            var changedMachine = false;
            if (!ignoreCurrent)
            {
                StateMachine currentMachine = currentStateMachine;
                if (currentMachine.parent != none || (currentMachine.parent == none && (overridePopCheck || currentMachine.stateStack.Count > 1)))
                {
                    if (currentState != null)
                    {
                        currentState.OnStateExit(forced:!closeChlidren);
                    }
                    DisplayInfo(string.Format("Popping {0} <b>{1}</b> from <b>{2}</b>", top is StateMachine?"State Machine":"State", currentState, currentStateMachine));

                    // Removes the state from the current machine; the new deepest state is then
                    // resumed and focus is recomputed from it.
                    currentStateMachine.stateStack.Remove(currentState);
                    changedMachine = currentStateMachine.stateStack.Count == 0;

                    if (currentState != null)
                    {
                        currentState.OnStateResume();                      
                    }
                    var previousMachine = currentStateMachine;
                    if (!overridePopCheck)
                    {
                        UpdateCurrentStateMachine(currentState);
                    }
                    if (currentStateMachine != this && previousMachine != currentStateMachine)
                    {
                        currentStateMachine.OnStateResume();
                    }
                }
                else if (currentMachine.parent == none)
                {
                    this.DisplayInfo(string.Format("Cannot pop <b>{0}</b> because it's the only state remaining!", top), -1);
                }
            }
            else if (parent == none && (overridePopCheck || stateStack.Count > 1) || (parent != none && stateStack.Count > 0))
            {
                if (top != null)
                {
                    top.OnStateExit(forced:!closeChlidren);
                }

                DisplayInfo(string.Format("Popping {0} <b>{1}</b> from <b>{2}</b>", top is StateMachine ? "State Machine" : "State", top, name));

                stateStack.Remove(top);

                if (currentState != null)
                {
                    currentState.OnStateResume();
                }
                var previousMachine = currentStateMachine;
                if (!overridePopCheck)
                {
                    UpdateCurrentStateMachine(currentState);
                }

                if (currentStateMachine != this && previousMachine != currentStateMachine)
                {
                    currentStateMachine.OnStateResume();
                }
            }
            else if (parent == none)
            {
                DisplayInfo(string.Format("Cannot pop <b>{0}</b> because it's the only state remaining!", top), -1);
            }

            // When the pop emptied a nested machine, focus has moved to the machine holding it,
            // which then pops the empty machine off its own stack. Example: root [A, M] with M
            // holding [B]; popping B empties M, focus returns to root, and root pops M, leaving
            // [A] with A resumed.
            if (!overridePopCheck && changedMachine && currentStateMachine != null)
            {
                currentStateMachine.PopState(ignoreCurrent: true);
            }
        }

        /// <summary>
        /// Replaces the top entry: the pop runs with overridePopCheck, so even a root's only state
        /// can go, and the flag is cleared before the push. Example: root [A]; ChangeState(B) exits
        /// A and leaves [B].
        /// </summary>
        public void ChangeState(IState state, bool ignoreCurrent = false, bool preserve = false, bool closeChildren = false)
        {
            overridePopCheck = true;
            PopState(ignoreCurrent, closeChildren);
            overridePopCheck = false;
            PushState(state, ignoreCurrent, preserve);
        }

        /// <summary>
        /// Finds or creates a scene object named after this machine and points its
        /// StateMachineDebugger at this machine, so repeated calls reuse the same object.
        /// </summary>
        public void DebugStack()
        {
            string hookName = "State Machine Debugger (" + name + ")";
            GameObject go = GameObject.Find(hookName);
            StateMachineDebugger comp;

            if (go == null)
            {
                go = new GameObject(hookName);
                comp = go.AddComponent<StateMachineDebugger>();
            }
            else
            {
                comp = go.GetComponent<StateMachineDebugger>();
            }

            comp.stateMachine = this;
        }

        /// <summary>
        /// A machine becomes current if it holds states, unless its only entry is an empty machine.
        /// Otherwise the search climbs through parents until one qualifies, and if it reaches none,
        /// currentStateMachine is left unchanged.
        /// </summary>
        protected virtual void UpdateCurrentStateMachine(IState state)
        {
            var sMachine = state as StateMachine;

            var hasStateStackContent = sMachine != null && sMachine.stateStack.Count > 0;

            if (hasStateStackContent && sMachine.stateStack.Count == 1)
            {
                var innerMachine = sMachine.stateStack[0] as StateMachine;
                if (innerMachine != null && innerMachine.stateStack.Count == 0)
                {
                    hasStateStackContent = false;
                }
            }

            if (hasStateStackContent)
            {
                currentStateMachine = sMachine;
            }
            else
            {
                if (state != null && state.parent != none)
                {
                    UpdateCurrentStateMachine(state.parent);
                }
            }
        }

        #region Core
        /// <summary>
        /// Without preserve, the stack is reset to the initial state. Either way the machine is
        /// then marked active, which can trigger the deferred start, and onEnter runs only when
        /// invokeCallback is set.
        /// </summary>
        protected virtual void OnStatePush(bool preserve = false, bool invokeCallback = true)
        {
            if (!preserve)
            {
                ResetStack();
            }else
            {
                // Re-enters entries from top to bottom. Plain states are re-entered only if they
                // are already flagged active, and only when the parent is active; otherwise they
                // stay flagged until this machine is entered.
                for(int i = stateStack.Count-1; i >= 0; i--)
                {
                    if(stateStack[i] != null)
                    {
                        var machine = stateStack[i] as StateMachine;
                        if(machine != null)
                        {
                            machine.OnStatePush(preserve, invokeCallback);
                        }
                        else if (invokeCallback && stateStack[i].isActive)
                        {
                            stateStack[i].OnStateEnter();
                        }
                    }
                }
                // The flagged initial state is entered here, not again by the deferred start.
                hasStarted = true;
            }
            isActive = true;

            if (invokeCallback && onEnter != null)
            {
                onEnter();
            }
        }

        /// <summary>
        /// Entering a machine keeps its stack and re-enters its contents.
        /// </summary>
        virtual public void OnStateEnter()
        {
            OnStatePush(preserve:true, invokeCallback:true);
        }

        /// <summary>
        /// Suspend, resume and update callbacks fire only while the machine is active.
        /// </summary>
        virtual public void OnStateSuspend()
        {
			if (isActive && onSuspend != null)
            {
                onSuspend();
            }
        }

        virtual public void OnStateResume()
        {
			if(isActive && onResume != null)
            {
                onResume();
            }
        }

        virtual public void OnStateUpdate()
        {
			if (isActive && onUpdate != null)
            {
                onUpdate();
            }
        }

        /// <summary>
        /// Exits children from top to bottom before calling its own onExit, and empties the stack.
        /// After this, PushState ignores the machine until ResetStack refills it.
        /// </summary>
        virtual public void OnStateExit(bool forced)
        {
            for(int i = stateStack.Count-1; i >= 0 ; i--)
            {
                if(stateStack[i] != null)
                {
                    stateStack[i].OnStateExit(forced);
                }
            }
            stateStack.Clear();

            if (onExit != null)
            {
                onExit(forced);
            }

            this.isActive = false;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The first call activates the machine, which starts the initial state. Updates then run
        /// outermost first: this machine, the current nested machine, then the deepest state; for
        /// root [A, M] with M holding [B, C], that is root, M, then C.
        /// </summary>
        public void Update()
        {
            if (!isActive)
            {
                isActive = true;
            }
            
            this.OnStateUpdate();
            if (currentStateMachine != null && currentStateMachine != this)
            {
                currentStateMachine.OnStateUpdate();
            }
            
            if (currentState != null)
            {
                currentState.OnStateUpdate();
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Level 0 or above logs, -1 warns, and anything lower logs an error; push refusals use -2
        /// and pop refusals use -1.
        /// </summary>
        protected virtual void DisplayInfo(object message, int logLevel = 0)
        {
            Action<object> call;
            if (logLevel >= 0)
            {
                call = Debug.Log;
            }
            else if (logLevel == -1)
            {
                call = Debug.LogWarning;
            }
            else
            {
                call = Debug.LogError;
            } 
            call("StateMachine: " + message);
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Makes routed push and pop act on this machine's own stack until focus moves again.
        /// </summary>
        public void SetThisCurrentStateMachine()
        {
            currentStateMachine = this;
        }
        #endregion
    }
}
