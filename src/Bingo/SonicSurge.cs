using UnityEngine;

namespace Bingo
{
    /// <summary>
    /// The game's application type, named as the first type argument of its views and controllers.
    /// </summary>
    public class SonicSurge : MonoBehaviour
    {
    }
}
