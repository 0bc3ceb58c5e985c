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

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        // Finds the method by name (private included) on this type or its bases.
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Runtime.FindMethod(GetType(), methodName, value != null ? 1 : 0);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = (IEnumerator)m.Invoke(this, value != null ? new[] { value } : null);
            return Runtime.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) => Runtime.StopCoroutines(this, c => c.methodName == methodName);

        // Stops the coroutine started with this very enumerator (a fresh enumerator stops nothing).
        public void StopCoroutine(IEnumerator routine) => Runtime.StopCoroutines(this, c => c.methodName == null && ReferenceEquals(c.root, routine));

        public void StopCoroutine(Coroutine routine) => Runtime.StopCoroutines(this, c => ReferenceEquals(c, routine));

        public void StopAllCoroutines() => Runtime.StopCoroutines(this, c => true);

        // Invoke uses scaled time; the method is found by name, private included.
        public void Invoke(string methodName, float time) => Runtime.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => Runtime.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => Runtime.CancelInvoke(this, null);

        public void CancelInvoke(string methodName) => Runtime.CancelInvoke(this, methodName);

        public bool IsInvoking(string methodName) => Runtime.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
