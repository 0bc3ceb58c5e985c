using UnityEngine;
using System.Collections.Generic;

namespace Bingo.Talrorex
{
    /// <summary>
    /// A MonoBehaviour that owns a Bingo.StateMachine. The root controller (the game's) drives the
    /// whole tree of machines from its Update; a child controller's machine is pushed onto its
    /// parent's machine as one nested state, and while it is there that child is current.
    /// </summary>
    public abstract class StateMachineController : MonoBehaviour
    {
        /// <summary>
        /// The top-level controller, the game's own machine.
        /// </summary>
        public static StateMachineController root { get; protected set; }

        /// <summary>
        /// The controller whose machine has the focus: the last child pushed, else the root.
        /// </summary>
        public static StateMachineController current { get; protected set; }

        private StateMachine _machine;

        /// <summary>
        /// Set once this machine has been pushed and started, after which its initial state is
        /// entered by the push itself instead of by the machine's one-time deferred start.
        /// </summary>
        private bool hasStarted;

        /// <summary>
        /// The child controllers whose machines sit on this machine's stack, in push order.
        /// </summary>
        private List<StateMachineController> children = new List<StateMachineController>();

        public StateMachine machine
        {
            get
            {
                // Built on first use, so the initial state may come from objects that wake after
                // this one.
                if (_machine == null)
                {
                    _machine = new StateMachine(GetType().Name, CreateInitialState());
                    _machine.onUpdate = OnMachineUpdate;
                }
                return _machine;
            }
        }

        /// <summary>
        /// The state at the bottom of this machine's stack.
        /// </summary>
        protected abstract IState CreateInitialState();

        /// <summary>
        /// Runs every frame while this machine is active, before its current state's update.
        /// </summary>
        protected virtual void OnMachineUpdate()
        {
        }

        /// <summary>
        /// Only the root drives the machines: StateMachine.Update runs the root, the focused
        /// nested machine and then the deepest current state.
        /// </summary>
        protected virtual void Update()
        {
            if (root == this)
            {
                machine.Update();
            }
        }

        /// <summary>
        /// Pushes the child's machine onto this one. The child becomes current before its
        /// GameObject is activated, so the objects waking under it already see it; its initial
        /// state is entered by the push.
        /// </summary>
        public void Push(StateMachineController child)
        {
            current = child;
            child.gameObject.SetActive(true);

            StateMachine childMachine = child.machine;
            // A machine that was popped before has an empty stack, and pushing an empty machine is
            // ignored, so its initial state is put back first.
            if (childMachine.stateStack.Count == 0)
            {
                childMachine.ResetStack();
            }

            // The machine enters its initial state by itself only the first time it becomes
            // active. Later pushes keep the rebuilt stack, whose flagged initial state is entered
            // again by the push.
            machine.PushState(childMachine, ignoreCurrent: true, preserve: child.hasStarted);
            child.hasStarted = true;
            children.Add(child);
        }

        /// <summary>
        /// Pops the top of this machine's own stack. When that is a child's machine, the child's
        /// states are exited, focus returns here and the child's GameObject is deactivated.
        /// </summary>
        public void Pop()
        {
            int count = machine.stateStack.Count;
            IState top = count > 0 ? machine.stateStack[count - 1] : null;

            machine.PopState(ignoreCurrent: true);

            if (machine.stateStack.Count < count && children.Count > 0)
            {
                StateMachineController child = children[children.Count - 1];
                if (child.machine == top)
                {
                    children.RemoveAt(children.Count - 1);
                    current = children.Count > 0 ? children[children.Count - 1] : this;
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
}
