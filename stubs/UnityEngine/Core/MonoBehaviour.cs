// Stand-in for Unity's MonoBehaviour (host engine, not rebuilt): coroutines and Invoke; messages are found by Runtime.
using System.Collections;
using System.Reflection;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state kept by the runtime (not serialized, so clones start fresh).
        internal bool awoken;
        internal bool enableSent;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine, null);

        // Finds the method by name (private included) on this type or its bases.
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Runtime.FindMethod(GetType(), methodName, 0);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = (IEnumerator)m.Invoke(this, null);
            return Runtime.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) => Runtime.StopCoroutines(this, c => c.methodName == methodName);

        // Stops the coroutine started with this very enumerator (a fresh enumerator stops nothing).
        public void StopCoroutine(IEnumerator routine) => Runtime.StopCoroutines(this, c => c.methodName == null && ReferenceEquals(c.root, routine));

        // Invoke uses scaled time; the method is found by name, private included.
        public void Invoke(string methodName, float time) => Runtime.AddInvoke(this, methodName, time);

        public void CancelInvoke(string methodName) => Runtime.CancelInvoke(this, methodName);
    }
}
