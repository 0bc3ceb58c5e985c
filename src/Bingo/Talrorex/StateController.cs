using UnityEngine;

namespace Bingo.Talrorex
{
    /// <summary>
    /// A UI controller that is one state of a state machine. It wraps a Bingo.State named by its
    /// model's stateName and forwards the state's enter, suspend, resume, update and exit to the
    /// OnMonoState methods and to the view's transitions.
    /// </summary>
    public class StateController<M, V> : BasicUIController<M, V> where M : StateModel where V : StateView
    {
        private State _state;

        /// <summary>
        /// Created on first access, so a machine built before this controller wakes can still
        /// start with it.
        /// </summary>
        public State state
        {
            get { return _state ?? CreateState(); }
        }

        public override void Awake()
        {
            base.Awake();

            // The state exists as soon as the controller wakes.
            CreateState();
        }

        /// <summary>
        /// An existing State of the same name is reused and rewired to this controller, since
        /// State names cannot be registered twice.
        /// </summary>
        private State CreateState()
        {
            if (_state == null)
            {
                string stateName = model.stateName;
                _state = State.Get(stateName) ?? new State(stateName);
                _state.onEnter = OnStateEnter;
                _state.onSuspend = OnStateSuspend;
                _state.onResume = OnStateResume;
                _state.onUpdate = OnStateUpdate;
                _state.onExit = OnStateExit;
            }
            return _state;
        }

        private void OnStateEnter()
        {
            view.StartTransitionEnter();
            OnMonoStateEnter();
        }

        private void OnStateSuspend()
        {
            OnMonoStateSuspend();
            view.StartTransitionSuspend();
        }

        private void OnStateResume()
        {
            view.StartTransitionResume();
            OnMonoStateResume();
        }

        private void OnStateUpdate()
        {
            OnMonoStateUpdate();
        }

        private void OnStateExit(bool forced)
        {
            OnMonoStateExit(forced);
            view.StartTransitionExit();
        }

        public virtual void OnMonoStateEnter()
        {
        }

        public virtual void OnMonoStateSuspend()
        {
        }

        public virtual void OnMonoStateResume()
        {
        }

        public virtual void OnMonoStateUpdate()
        {
        }

        public virtual void OnMonoStateExit(bool forced)
        {
        }
    }
}
