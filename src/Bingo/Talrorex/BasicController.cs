using UnityEngine;

namespace Bingo.Talrorex
{
    /// <summary>
    /// A controller for a BasicModel and a BasicView, found on first access on this object or its
    /// children; either may be absent (null).
    /// </summary>
    public class BasicController<M, V> : Controller where M : BasicModel where V : BasicView
    {
        private M _model;
        private V _view;

        /// <summary>
        /// Looked up again on access while missing.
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
    }
}
