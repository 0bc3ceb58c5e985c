using UnityEngine;

namespace Bingo.Talrorex
{
    /// <summary>
    /// The view of a state controller. The controller starts a transition whenever its state is
    /// entered, suspended, resumed or exited; by default the view is shown while its state is the
    /// current one and hidden otherwise.
    /// </summary>
    public abstract class StateView : BasicUIView
    {
        private CanvasGroup stateCanvasGroup;

        /// <summary>
        /// Fills the [Inject] properties (through View.Awake). Subclasses that declare their own
        /// Awake must call base.Awake().
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            stateCanvasGroup = GetComponent<CanvasGroup>();
        }

        public virtual void StartTransitionEnter()
        {
            SetViewVisible(true);
        }

        public virtual void StartTransitionSuspend()
        {
            SetViewVisible(false);
        }

        public virtual void StartTransitionResume()
        {
            SetViewVisible(true);
        }

        public virtual void StartTransitionExit()
        {
            SetViewVisible(false);
        }

        /// <summary>
        /// With a CanvasGroup on the view, it is faded in or out and stops taking input, and the
        /// GameObject stays active so its controller keeps listening. Without one, the view's
        /// children are activated or deactivated.
        /// </summary>
        protected void SetViewVisible(bool visible)
        {
            if (stateCanvasGroup != null)
            {
                stateCanvasGroup.alpha = visible ? 1f : 0f;
                stateCanvasGroup.interactable = visible;
                stateCanvasGroup.blocksRaycasts = visible;
            }
            else
            {
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(visible);
                }
            }
        }
    }
}
