using UnityEngine;

/// <summary>
/// One shared instance of T. Instance is found on first access: the active T in the scene, or
/// else a new GameObject named after T carrying one. A destroyed instance is looked up again.
/// </summary>
public class MonoSingleton<T> : EMonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    // Added while inactive, so the instance is known before its Awake runs (Awake
                    // may read Instance).
                    GameObject holder = new GameObject(typeof(T).Name);
                    holder.SetActive(false);
                    instance = holder.AddComponent<T>();
                    holder.SetActive(true);
                }
            }
            return instance;
        }
    }
}
