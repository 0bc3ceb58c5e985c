using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using MiniJSON;

namespace Bingo.Talrorex
{
    /// <summary>
    /// Saves data records in PlayerPrefs, one JSON object per record under the record's name. The
    /// fields saved are those JsonUtility would save: public instance fields and [SerializeField]
    /// private ones, minus [NonSerialized] and readonly. Numbers, strings, bools and enums (as
    /// numbers) are written as they are, arrays and lists as JSON arrays, other classes and structs
    /// as nested objects; UnityEngine.Object references are not saved.
    /// </summary>
    public static class DataHandler
    {
        public static void Save<T>(T data) where T : BasicData
        {
            if (data == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(data.name))
            {
                Debug.LogError("DataHandler: cannot save a " + typeof(T).Name + " without a name");
                return;
            }

            PlayerPrefs.SetString(data.name, Json.Serialize(ToJson(data)));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Overwrites the object's saved fields with the values stored under the key. Fields the
        /// stored value lacks keep theirs. Returns false, changing nothing, when nothing is stored.
        /// </summary>
        public static bool Load<T>(T data, string key) where T : class
        {
            if (data == null || string.IsNullOrEmpty(key))
            {
                return false;
            }

            string json = PlayerPrefs.GetString(key, string.Empty);
            if (string.IsNullOrEmpty(json))
            {
                return false;
            }

            Dictionary<string, object> values = Json.Deserialize(json) as Dictionary<string, object>;
            if (values == null)
            {
                return false;
            }

            Fill(data, values);
            return true;
        }

        #region JSON values

        private static List<FieldInfo> SavedFields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type current = type; current != null && current != typeof(object) && current != typeof(ValueType); current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(flags))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        private static Dictionary<string, object> ToJson(object target)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (FieldInfo field in SavedFields(target.GetType()))
            {
                if (typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                {
                    continue;
                }
                if (!values.ContainsKey(field.Name))
                {
                    values.Add(field.Name, ToJsonValue(field.GetValue(target)));
                }
            }
            return values;
        }

        private static object ToJsonValue(object value)
        {
            if (value == null || value is string || value is bool)
            {
                return value;
            }
            if (value is Enum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            if (value is float || value is double || value is decimal)
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            if (value.GetType().IsPrimitive)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            if (value is IDictionary)
            {
                Dictionary<string, object> entries = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    entries[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToJsonValue(entry.Value);
                }
                return entries;
            }
            if (value is IEnumerable)
            {
                List<object> items = new List<object>();
                foreach (object item in (IEnumerable)value)
                {
                    items.Add(ToJsonValue(item));
                }
                return items;
            }
            return ToJson(value);
        }

        private static void Fill(object target, Dictionary<string, object> values)
        {
            foreach (FieldInfo field in SavedFields(target.GetType()))
            {
                object stored;
                if (!values.TryGetValue(field.Name, out stored))
                {
                    continue;
                }

                try
                {
                    field.SetValue(target, ConvertValue(stored, field.FieldType, field.GetValue(target)));
                }
                catch (Exception e)
                {
                    if (!(e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException))
                    {
                        throw;
                    }
                    // A stored value that no longer fits the field's type leaves the field as it is.
                }
            }
        }

        /// <summary>
        /// Turns a JSON value (or a CSV cell string) into a value of the given type. existing is
        /// the current value, reused for nested objects.
        /// </summary>
        internal static object ConvertValue(object value, Type type, object existing)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                string name = value as string;
                if (name != null)
                {
                    return Enum.Parse(type, name.Trim(), true);
                }
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(bool))
            {
                string text = value as string;
                if (text != null)
                {
                    text = text.Trim();
                    return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                }
                return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray)
            {
                IList items = (IList)value;
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(ConvertValue(items[i], elementType, null), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList items = (IList)value;
                Type elementType = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    list.Add(ConvertValue(items[i], elementType, null));
                }
                return list;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                Dictionary<string, object> entries = (Dictionary<string, object>)value;
                Type[] arguments = type.GetGenericArguments();
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (KeyValuePair<string, object> entry in entries)
                {
                    dictionary[ConvertValue(entry.Key, arguments[0], null)] = ConvertValue(entry.Value, arguments[1], null);
                }
                return dictionary;
            }

            Dictionary<string, object> fields = value as Dictionary<string, object>;
            if (fields == null)
            {
                throw new InvalidCastException("Cannot read a " + type.Name + " from " + value);
            }
            object nested = existing ?? Activator.CreateInstance(type);
            Fill(nested, fields);
            return nested;
        }

        #endregion
    }
}
