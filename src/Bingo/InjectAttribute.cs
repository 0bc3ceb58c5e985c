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
        static private MethodInfo getComponent = GenericMethod(typeof(Component), "GetComponent", BindingFlags.Instance | BindingFlags.Public);
        static private MethodInfo getComponentInChildren = GenericMethod(typeof(Component), "GetComponentInChildren", BindingFlags.Instance | BindingFlags.Public);
        static private MethodInfo findObjectOfType = GenericMethod(typeof(MonoBehaviour), "FindObjectOfType", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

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
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (PropertyInfo property in type.GetProperties(flags))
                {
                    InjectAttribute inject = Attribute.GetCustomAttribute(property, typeof(InjectAttribute)) as InjectAttribute;
                    if (inject != null)
                    {
                        property.SetValue(behaviour, inject.Find(behaviour, property.PropertyType));
                    }
                }
            }
        }

        private object Find(Component owner, Type type)
        {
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
        /// Runs the engine's generic lookup for the given type.
        /// </summary>
        private static object Call(MethodInfo method, Type type, object target)
        {
            return method.MakeGenericMethod(type).Invoke(target, null);
        }
    }
}
