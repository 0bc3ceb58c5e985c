using UnityEngine;
using System;
using System.Reflection;

namespace Bingo
{
    /// <summary>
    /// Marks a property to be filled in the base Awake of Controller and View. [Inject] takes the
    /// component of the property's type from the object itself or else its (active) children;
    /// [Inject(true)] searches the whole scene instead. Private setters are filled too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class InjectAttribute : Attribute
    {
        static private MethodInfo getComponent;
        static private MethodInfo getComponentInChildren;
        static private MethodInfo findObjectOfType;

        public readonly bool sceneWide;

        public InjectAttribute()
            : this(false)
        {
        }

        public InjectAttribute(bool sceneWide)
        {
            this.sceneWide = sceneWide;
        }

        /// <summary>
        /// Fills every [Inject] property of the behaviour, declared on its type or any base type.
        /// A property with nothing to find is set to null.
        /// </summary>
        public static void Inject(MonoBehaviour behaviour)
        {
            if (behaviour == null)
            {
                return;
            }

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (PropertyInfo property in type.GetProperties(flags))
                {
                    InjectAttribute inject = Attribute.GetCustomAttribute(property, typeof(InjectAttribute)) as InjectAttribute;
                    if (inject == null)
                    {
                        continue;
                    }

                    MethodInfo setter = property.GetSetMethod(true);
                    if (setter == null || property.GetIndexParameters().Length > 0)
                    {
                        Debug.LogError(behaviour + ": [Inject] property " + property.Name + " has no setter");
                        continue;
                    }

                    setter.Invoke(behaviour, new object[] { inject.Find(behaviour, property.PropertyType) });
                }
            }
        }

        private object Find(Component owner, Type type)
        {
            if (getComponent == null)
            {
                getComponent = GenericMethod(typeof(Component), "GetComponent", BindingFlags.Instance | BindingFlags.Public);
                getComponentInChildren = GenericMethod(typeof(Component), "GetComponentInChildren", BindingFlags.Instance | BindingFlags.Public);
                findObjectOfType = GenericMethod(typeof(MonoBehaviour), "FindObjectOfType", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            }

            if (sceneWide)
            {
                return Call(findObjectOfType, type, null);
            }

            object found = Call(getComponent, type, owner);
            if (found == null)
            {
                found = Call(getComponentInChildren, type, owner);
            }
            return found;
        }

        private static MethodInfo GenericMethod(Type owner, string name, BindingFlags flags)
        {
            foreach (MethodInfo method in owner.GetMethods(flags))
            {
                if (method.Name == name && method.IsGenericMethodDefinition && method.GetParameters().Length == 0)
                {
                    return method;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the engine's generic lookup for the given type. Types the lookup does not accept
        /// (its constraint) find nothing. A destroyed object counts as nothing.
        /// </summary>
        private static object Call(MethodInfo method, Type type, object target)
        {
            if (method == null)
            {
                return null;
            }

            MethodInfo typed;
            try
            {
                typed = method.MakeGenericMethod(type);
            }
            catch (ArgumentException)
            {
                return null;
            }

            object found = typed.Invoke(target, null);
            UnityEngine.Object unityObject = found as UnityEngine.Object;
            if (found is UnityEngine.Object && unityObject == null)
            {
                return null;
            }
            return found;
        }
    }
}
