using UnityEngine;

namespace Bingo
{
    /// <summary>
    /// Base of the game's controllers. Awake fills the controller's [Inject] properties.
    /// </summary>
    public class Controller : MonoBehaviour
    {
        public virtual void Awake()
        {
            InjectAttribute.Inject(this);
        }

        /// <summary>
        /// The T on this object, else in its (active) children.
        /// </summary>
        protected T Locate<T>() where T : Component
        {
            T found = GetComponent<T>();
            if (found == null)
            {
                found = GetComponentInChildren<T>();
            }
            return found;
        }
    }

    /// <summary>
    /// A controller with its model and view. Both are found on first access (several subclasses
    /// hide Awake): on this object, else in its children, else anywhere in the scene. The found
    /// object is kept until it is destroyed.
    /// </summary>
    public class Controller<TApp, M, V> : Controller where TApp : MonoBehaviour where M : Model where V : View
    {
        private M _model;
        private V _view;

        public M model
        {
            get
            {
                if (_model == null)
                {
                    _model = LocateInScene<M>();
                }
                return _model;
            }
        }

        public V view
        {
            get
            {
                if (_view == null)
                {
                    _view = LocateInScene<V>();
                }
                return _view;
            }
        }

        private T LocateInScene<T>() where T : Component
        {
            T found = Locate<T>();
            if (found == null)
            {
                found = FindObjectOfType<T>();
            }
            return found;
        }
    }
}
