/*
 * Connects a UI view's buttons to handlers: the abstract controller passes delegate setup on to
 * its view and, on Awake, sends every uButton click to OnUButtonClicked when the model opts in,
 * while the generic subclass exposes model and view as their concrete types.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


using DG.Tweening;

namespace Bingo.Talrorex {
    public abstract class BasicUIController : BasicController<BasicUIModel, BasicUIView> {
        protected BasicUIController() {

        }

        public override void Awake() {
            base.Awake();

            SetAllButtonClickDelegate();
        }

        public void SetButtonClickDelegate(string name, UnityAction del) {
            view.SetButtonClickDelegate(name, del);
        }

        public void SetButtonClickDelegate(string name, UnityAction<uButton> del) {
            view.SetButtonClickDelegate(name, del);
        }

        public void SetButtonDownDelegate(string name, UnityAction<uButton> del) {
            view.SetButtonDownDelegate(name, del);
        }

        public virtual void SetAllButtonClickDelegate() {
            // Needs a model that overrides isAllButtonDelegate, which is false by default;
            // otherwise the buttons keep whatever listeners they already have.
            if (model != null && model.isAllButtonDelegate) {
                view.SetAllButtonClickDelegate(OnUButtonClicked);
            }
        }

        protected virtual void OnUButtonClicked(uButton btn) {
            Debug.Log("->" + gameObject + ": Button Clicked: " + btn.name);
        }
    }

    public class BasicUIController<M, V> : BasicUIController where M : BasicUIModel where V : BasicUIView {

        public BasicUIController():base() {

        }

        protected new M model {
            get {
                // Yields null when the base model is not an M; view behaves the same way for V.
                return base.model as M;
            }
        }
        
        protected new V view {
            get {
                return base.view as V;
            }
        }
        
    }
}
