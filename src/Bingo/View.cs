using UnityEngine;

namespace Bingo
{
    /// <summary>
    /// Base of the game's views. Awake fills the view's [Inject] properties; a subclass that
    /// declares its own Awake must call base.Awake() to keep that.
    /// </summary>
    public class View : MonoBehaviour
    {
        public virtual void Awake()
        {
            InjectAttribute.Inject(this);
        }
    }

    /// <summary>
    /// A view that belongs to the application type TApp.
    /// </summary>
    public class View<TApp> : View where TApp : MonoBehaviour
    {
    }
}
