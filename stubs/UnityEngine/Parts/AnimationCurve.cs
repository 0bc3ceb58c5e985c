// Stand-in for Unity's AnimationCurve (host engine, not rebuilt): only a serialized field type; nothing evaluates it.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve { }
}
