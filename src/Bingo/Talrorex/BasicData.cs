using System;
using System.Collections.Generic;

namespace Bingo.Talrorex
{
    /// <summary>
    /// A named data record. DataHandler saves its public fields under its name.
    /// </summary>
    [Serializable]
    public class BasicData
    {
        /// <summary>
        /// Records handed out by Get, by name.
        /// </summary>
        static private Dictionary<string, BasicData> records = new Dictionary<string, BasicData>();

        public string name;

        /// <summary>
        /// The record registered under the name, or a new T with that name, registered for later
        /// calls. A record of another type under that name is replaced.
        /// </summary>
        public static T Get<T>(string name) where T : BasicData, new()
        {
            BasicData record;
            if (records.TryGetValue(name, out record) && record is T)
            {
                return (T)record;
            }

            T created = new T();
            created.name = name;
            records[name] = created;
            return created;
        }
    }
}
