using UnityEngine;

namespace Bingo.Talrorex
{
    /// <summary>
    /// A controller for a BasicModel and a BasicView. Awake fills [Inject] properties and then
    /// finds the model and the view on this object or its children; either may be absent (null).
    /// </summary>
    public class BasicController<M, V> : Controller where M : BasicModel where V : BasicView
    {
        private M _model;
        private V _view;

        /// <summary>
        /// Looked up again on access while missing, so a subclass that skips Awake still gets it.
        /// </summary>
        protected M model
        {
            get
            {
                if (_model == null)
                {
                    _model = Locate<M>();
                }
                return _model;
            }
        }

        protected V view
        {
            get
            {
                if (_view == null)
                {
                    _view = Locate<V>();
                }
                return _view;
            }
        }

        public override void Awake()
        {
            base.Awake();
            _model = Locate<M>();
            _view = Locate<V>();
        }

        private T Locate<T>() where T : Component
        {
            T found = GetComponent<T>();
            if (found == null)
            {
                found = GetComponentInChildren<T>();
            }
            return found;
        }
    }
}
