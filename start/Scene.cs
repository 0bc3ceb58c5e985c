using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small helpers for building the scene in code: what Unity would deserialize from the scene and
/// prefab files. Art is left out: objects are empty placeholders with the components the code needs.
/// </summary>
static partial class Scene
{
    // Layers the code hard-codes, plus Unity's Default and UI
    // layers and one free layer (8) for the shots.
    public const int Default = 0;
    public const int UI = 5;
    public const int ProjectileLayer = 8;
    public const int Floor = 9;
    public const int Obstacle = 10;
    public const int Player = 12;
    public const int OrbLayer = 13;
    public const int BoostLayer = 14;
    public const int PowerupLayer = 15;
    public const int Ramp = 16;
    public const int Enemy = 20;
    public const int ExitPointLayer = 21;
    public const int ExitTrigger = 22;
    public const int PatternTrigger = 23;
    public const int Warp = 29;

    /// <summary>A new empty GameObject under parent (or at the root), at local position 0.</summary>
    public static GameObject Child(Transform parent, string name, int layer = Default)
    {
        GameObject go = new GameObject(name);
        go.layer = layer;
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        return go;
    }

    public static GameObject Child(Transform parent, string name, Vector3 localPosition, int layer = Default)
    {
        GameObject go = Child(parent, name, layer);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>A child object carrying one component T.</summary>
    public static T Add<T>(Transform parent, string name, int layer = Default) where T : Component
    {
        return Child(parent, name, layer).AddComponent<T>();
    }

    /// <summary>
    /// Sets a field (or a property) by name, private ones included, walking up the base types:
    /// the inspector's part for [SerializeField] and private fields.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, flags);
            if (f != null)
            {
                f.SetValue(target, value);
                return;
            }
            PropertyInfo p = t.GetProperty(field, flags);
            if (p != null && p.GetSetMethod(true) != null)
            {
                p.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>A box collider object: floor, obstacles, pads and triggers.</summary>
    public static GameObject Box(Transform parent, string name, int layer, Vector3 localPosition, Vector3 size, bool trigger)
    {
        GameObject go = Child(parent, name, localPosition, layer);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return go;
    }

    /// <summary>A Rigidbody without gravity (the code moves it, or kinematic ones follow their transform).</summary>
    public static Rigidbody Body(GameObject go, bool kinematic)
    {
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.isKinematic = kinematic;
        return body;
    }

    /// <summary>Sets each named Text child's field on target: the field is the name in camelCase ("TextScore" -> textScore).</summary>
    public static void Labels(object target, Transform parent, params string[] names)
    {
        foreach (string name in names)
        {
            Set(target, char.ToLowerInvariant(name[0]) + name.Substring(1), Label(parent, name));
        }
    }

    public static ParticleSystem Particles(Transform parent, string name)
    {
        return Add<ParticleSystem>(parent, name);
    }

    public static Material BlankMaterial(string name)
    {
        Material m = new Material();
        m.name = name;
        return m;
    }

    // ---- UI ----

    /// <summary>A UI object: a GameObject whose transform is a RectTransform.</summary>
    public static RectTransform Ui(Transform parent, string name, Vector2 size = default(Vector2))
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.layer = UI;
        RectTransform rect = (RectTransform)go.transform;
        if (parent != null)
        {
            rect.SetParent(parent);
        }
        rect.localPosition = Vector3.zero;
        rect.localScale = Vector3.one;
        rect.sizeDelta = size;
        return rect;
    }

    public static T Ui<T>(Transform parent, string name, Vector2 size = default(Vector2)) where T : Component
    {
        return Ui(parent, name, size).gameObject.AddComponent<T>();
    }

    public static Text Label(Transform parent, string name, string text = "")
    {
        Text t = Ui<Text>(parent, name, new Vector2(300, 60));
        t.text = text;
        return t;
    }

    public static Image Img(Transform parent, string name, Vector2 size = default(Vector2))
    {
        return Ui<Image>(parent, name, size);
    }

    /// <summary>A button with an Image and a label child (label text is the button's caption).</summary>
    public static T Btn<T>(Transform parent, string name, string caption) where T : Button
    {
        RectTransform rect = Ui(parent, name, new Vector2(300, 100));
        rect.gameObject.AddComponent<Image>();
        T button = rect.gameObject.AddComponent<T>();
        if (caption != null)
        {
            Label(rect, "Text", caption);
        }
        return button;
    }

    public static Button Btn(Transform parent, string name, string caption)
    {
        return Btn<Button>(parent, name, caption);
    }

    public static CanvasGroup Group(RectTransform rect)
    {
        return rect.gameObject.AddComponent<CanvasGroup>();
    }
}
