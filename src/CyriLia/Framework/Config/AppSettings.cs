/*
 * Keeps one process-wide store of configuration values keyed by ConfigType. Set stores any value
 * under its key and overwrites an earlier one. Get converts the stored value to bool, int or
 * string. A missing key, or any other requested type, gives default(T).
 */
using System;
using System.Collections.Generic;

namespace CyriLia.Framework.Config
{
    public class AppSettings
    {
        private static readonly Dictionary<ConfigType, object> data = new Dictionary<ConfigType, object>();

        public static T Get<T>(ConfigType type)
        {
            if (data.ContainsKey(type))
            {
                var requested = data[type];
                // Convert.ToBoolean accepts only "true"/"false" text from a string. So a stored
                // "1" throws FormatException here, while a stored int 1 gives true.
                if (typeof(T) == typeof(bool))
                {
                    return (T)(object)System.Convert.ToBoolean(requested);
                }
                if (typeof(T) == typeof(int))
                {
                    return (T)(object)System.Convert.ToInt32(requested);
                }
                if (typeof(T) == typeof(string))
                {
                    var value = System.Convert.ToString(requested);
                    // Convert.ToString gives "True" for a bool, so a stored true comes back as
                    // "true".
                    if ((requested is bool))
                    {
                        value = value.ToLower();
                    }
                    return (T)(object)value;
                }
            }

            return default(T);
        }

        public static void Set<T>(ConfigType type, T value)
        {
            data[type] = value;
        }
    }
}
