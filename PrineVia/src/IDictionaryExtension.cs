/*
 * Typed readers over an IDictionary: they fetch a value with GetItemFromDictionary and map null to
 * empty string, null, or 0.
 */
using System;
using System.Collections.Generic;

using Scripting.CCS;


namespace PrineVia
{
    static partial class IDictionaryExtension
    {
        internal static string GetStringFromDictionary(this IDictionary dict, string key)
        {
            object val =  GetItemFromDictionary(dict, key);
            if (val == null)
                return String.Empty;
            else
                return val.ToString();
        }

        internal static DateTime? GetDateTimeFromDictionary(this IDictionary dict, string key)
        {
            object val =  GetItemFromDictionary(dict, key);
            if (val == null)
                return null;
            else
                return (DateTime)val;
        }

        internal static int GetIntFromDictionary(this IDictionary dict, string key)
        {
            object val = GetItemFromDictionary(dict, key);
            if (val == null)
                return 0;
            else
                return Convert.ToInt32(val);
        }
    }
}
