/*
 * Helpers for a view to find child components by GameObject name and to wrap a GameObject, or a
 * named child of it, in an RCollection.
 */
using UnityEngine;

namespace Bingo.Talrorex {
    public abstract class BasicView : View {

        protected BasicView()
        {

        }

        protected virtual RCollection<T> GetCollection<T>(string name) where T : Object {
            return GetCollection<T>(GetChildComponent<Transform>(name).gameObject);
        }

        protected virtual RCollection<T> GetCollection<T>(T c) where T : Component {
            return GetCollection<T>(c.gameObject);
        }

        protected virtual RCollection<T> GetCollection<T>(GameObject context) where T : Object {
            return new RCollection<T>(context);
        }

        protected virtual T GetChildComponent<T>(string name) where T : Component {
            // The true argument includes inactive objects, and the search covers this object and
            // all its descendants; the first name match in that order wins, and a miss logs an
            // error and returns null.
            T[] compArr = GetComponentsInChildren<T>(true);
            foreach (T comp in compArr) {
                if (comp.name == name) {
                    return comp;
                }
            }
            Debug.LogError(gameObject + ": Cannot Get Child named - " + typeof(T));
            return null;
        }

        protected virtual T GetChildComponent<T>(string name, bool persistent) where T : Component {
            if (persistent) return GetChildComponent<T>(name);
            // Iterating a Transform visits only its direct children, so with persistent false,
            // deeper descendants are never matched.
            foreach (Transform child in transform) {
                T comp = child.GetComponent<T>();
                if (comp != null && comp.name == name) {
                    return comp;
                }
            }
            Debug.LogError("Cannot Get Child on " + typeof(T) + " " + gameObject);
            return null;
        }
        
    }
}
