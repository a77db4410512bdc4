/*
 * Extension helpers: delegate calls that do nothing on null, a lookup that falls back to a
 * default, and small collection, array and enum helpers.
 */
using System;
using System.Collections.Generic;

public static class Extensions
{
    public static void SafeInvoke(this Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    public static void SafeInvoke<T>(this Action<T> action, T arg)
    {
        if (action != null)
        {
            action(arg);
        }
    }

    public static TResult SafeInvoke<TResult>(this Func<TResult> func)
    {
        // A null func gives default(TResult): null for references, 0 or false for value types.
        return func != null ? func() : default(TResult);
    }

    public static TResult SafeInvoke<T, TResult>(this Func<T, TResult> func, T arg)
    {
        return func != null ? func(arg) : default(TResult);
    }

    public static TValue TryGetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
    {
        TValue value;
        // A missing key gives default(TValue) instead of throwing; a null key still throws from
        // TryGetValue.
        return dictionary.TryGetValue(key, out value) ? value : default(TValue);
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
        {
            action(item);
        }
    }

    public static T Find<T>(this T[] array, Predicate<T> match)
    {
        return Array.Find(array, match);
    }

    /// <summary>
    /// The enum member named by the text (any case), else the fallback.
    /// </summary>
    public static T ParseAsEnum<T>(this string text, T fallback) where T : struct
    {
        T value;
        // Enum.TryParse also takes numeric text, so "7" gives (T)7 even when no member has that
        // value.
        return Enum.TryParse(text, true, out value) ? value : fallback;
    }
}
