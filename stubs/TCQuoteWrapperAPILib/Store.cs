// Stand-in for the trading core's COM API (all its interop libraries, each of which compiles this file): the memory
// behind the stand-in's members.
// What the program sets through a Set/Add call is kept per object and given back by the matching Get call;
// nothing is given back that the program (or a test) did not put in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

internal static class Store
{
    private static readonly ConditionalWeakTable<object, Dictionary<string, object>> _values = new ConditionalWeakTable<object, Dictionary<string, object>>();

    private static string Subject(string name)
    {
        foreach (string prefix in new[] { "Set", "Get", "Add", "Query", "Remove" })
        {
            if (name.StartsWith(prefix, StringComparison.Ordinal) && name.Length > prefix.Length)
            {
                return name.Substring(prefix.Length);
            }
        }
        return name;
    }

    private static string Key(string name, object[] args, int count)
    {
        string key = Subject(name);
        for (int i = 0; i < count; i++)
        {
            key += "|" + Convert.ToString(args[i], CultureInfo.InvariantCulture);
        }
        return key;
    }

    internal static Dictionary<string, object> Of(object owner)
    {
        return _values.GetOrCreateValue(owner);
    }

    internal static void Put(object owner, string name, object value, params object[] args)
    {
        lock (_values) { Of(owner)[Key(name, args, args.Length)] = value; }
    }

    internal static void Call(object owner, string name, params object[] args)
    {
        lock (_values)
        {
            if (name.StartsWith("Set", StringComparison.Ordinal) || name.StartsWith("Add", StringComparison.Ordinal))
            {
                if (args.Length > 0)
                {
                    Of(owner)[Key(name, args, args.Length - 1)] = args[args.Length - 1];
                    return;
                }
            }
            if (name.StartsWith("Remove", StringComparison.Ordinal))
            {
                Of(owner).Remove(Key("Add" + Subject(name), args, args.Length));
            }
            // The last call of each kind is kept with its arguments.
            Of(owner)["Sent|" + name] = args;
        }
    }

    /// <summary>Copies an item the stand-in keeps into the object the program passed in to be filled.</summary>
    internal static void CopyTo(object source, object target)
    {
        if (source == null || target == null || source.GetType() != target.GetType()) return;
        foreach (System.Reflection.PropertyInfo property in source.GetType().GetProperties())
        {
            if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
            {
                property.SetValue(target, property.GetValue(source, null), null);
            }
        }
        lock (_values)
        {
            Dictionary<string, object> into = Of(target);
            into.Clear();
            foreach (KeyValuePair<string, object> value in Of(source)) into[value.Key] = value.Value;
        }
    }

    internal static T Get<T>(object owner, string name, params object[] args)
    {
        object value;
        lock (_values)
        {
            if (args.Length == 1 && "ClearAllData".Equals(args[0]))
            {
                // The program empties a reused item before it is filled again.
                Of(owner).Clear();
                return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
            }
            if (!Of(owner).TryGetValue(Key(name, args, args.Length), out value)) value = null;
        }
        if (value == null)
        {
            if (typeof(T) == typeof(string)) return (T)(object)"";
            return default(T);
        }
        if (value is T t) return t;
        if (typeof(T) == typeof(object)) return (T)value;
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
