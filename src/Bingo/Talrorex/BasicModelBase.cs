using UnityEngine;
using System;
using System.Reflection;

namespace Bingo.Talrorex
{
    /// <summary>
    /// Non-generic base of BasicModel&lt;T&gt; and BasicUIModel: a model whose values may come from
    /// a CSV listing row and from saved data, both keyed by the GameObject name.
    /// </summary>
    public abstract class BasicModel : Model
    {
        public BasicData data { get; protected set; }

        public virtual bool dataIncluded { get { return false; } }

        public virtual bool csvIncluded { get { return false; } }

        public virtual string csvFileName { get { return string.Empty; } }

        /// <summary>
        /// The CSV row is read first and the saved data second, so saved values win over the
        /// listing's defaults.
        /// </summary>
        public virtual void Awake()
        {
            if (csvIncluded)
            {
                LoadCSV();
            }
            if (dataIncluded)
            {
                LoadData();
            }
        }

        protected virtual bool LoadData()
        {
            return false;
        }

        protected virtual bool LoadCSV()
        {
            return false;
        }

        /// <summary>
        /// Copies each public field of data into the field or writable property of the same name
        /// and a compatible type declared by the model's own classes (those below BasicModel).
        /// Nothing happens while data is null.
        /// </summary>
        protected void CopyLoadedDataProperties()
        {
            if (data == null)
            {
                return;
            }

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (FieldInfo source in data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object value = source.GetValue(data);
                for (Type type = GetType(); type != null && type != typeof(BasicModel); type = type.BaseType)
                {
                    FieldInfo field = type.GetField(source.Name, flags);
                    if (field != null && !field.IsInitOnly && field.FieldType.IsAssignableFrom(source.FieldType))
                    {
                        field.SetValue(this, value);
                        break;
                    }

                    PropertyInfo property = FindProperty(type, source.Name, flags);
                    if (property != null && property.GetSetMethod(true) != null && property.PropertyType.IsAssignableFrom(source.FieldType))
                    {
                        property.SetValue(this, value, null);
                        break;
                    }
                }
            }
        }

        private static PropertyInfo FindProperty(Type type, string name, BindingFlags flags)
        {
            foreach (PropertyInfo property in type.GetProperties(flags))
            {
                if (property.Name == name && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return null;
        }
    }
}
