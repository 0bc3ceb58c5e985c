using UnityEngine;

namespace Bingo
{
    /// <summary>
    /// Base of the game's models: components that hold a feature's data and resources.
    /// </summary>
    public class Model : MonoBehaviour
    {
    }
}
