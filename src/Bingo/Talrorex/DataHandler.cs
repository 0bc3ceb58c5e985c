using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using MiniJSON;

namespace Bingo.Talrorex
{
    /// <summary>
    /// Saves data records in PlayerPrefs, one JSON object per record under the record's name. The
    /// fields saved are the record's plain values (numbers, strings, bools, enums as numbers) that
    /// JsonUtility would save: public instance fields and [SerializeField] private ones, minus
    /// [NonSerialized] and readonly.
    /// </summary>
    public static class DataHandler
    {
        public static void Save<T>(T data) where T : BasicData
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (FieldInfo field in SavedFields(data.GetType()))
            {
                object value = field.GetValue(data);
                values[field.Name] = value is Enum ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : value;
            }

            PlayerPrefs.SetString(data.name, Json.Serialize(values));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Overwrites the object's saved fields with the values stored under the key. Fields the
        /// stored value lacks keep theirs. Returns false, changing nothing, when nothing is stored.
        /// </summary>
        public static bool Load<T>(T data, string key) where T : class
        {
            Dictionary<string, object> values = Json.Deserialize(PlayerPrefs.GetString(key, string.Empty)) as Dictionary<string, object>;
            if (values == null)
            {
                return false;
            }

            foreach (FieldInfo field in SavedFields(data.GetType()))
            {
                object stored;
                if (values.TryGetValue(field.Name, out stored))
                {
                    field.SetValue(data, ConvertValue(stored, field.FieldType));
                }
            }
            return true;
        }

        private static List<FieldInfo> SavedFields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(flags))
                {
                    bool plain = field.FieldType.IsPrimitive || field.FieldType.IsEnum || field.FieldType == typeof(string);
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), true);
                    if (plain && serialized && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Turns a JSON value or a CSV cell string into a value of the field's type.
        /// </summary>
        internal static object ConvertValue(object value, Type type)
        {
            string text = value as string;
            if (type.IsEnum)
            {
                return text != null ? Enum.Parse(type, text.Trim(), true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(bool) && text != null)
            {
                return text.Trim() == "1" || string.Equals(text.Trim(), "true", StringComparison.OrdinalIgnoreCase);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
