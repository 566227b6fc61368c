/*
 * Keeps one shared instance per class type, created lazily with the parameterless constructor. Set
 * replaces it and Clear drops all instances.
 */
using System;
using System.Collections.Generic;

namespace selvaRex.Mobile.Lib.Helpers
{
    public static class StateContainer
    {
        static readonly Dictionary<Type, object> container = new Dictionary<Type, object>();
        public static void Clear() => container.Clear();

        public static void Set<T>(T state) where T: class, new()
        {
            if (state is null)
            {
                // A null state does not remove the entry. It keeps the existing instance, or
                // creates a fresh one if none exists.
                Of<T>();
                return;
            }
            // The key is the generic T, not the object's runtime type.
            container[typeof(T)] = state;
        }

        public static T Of<T>() where T : class, new()
        {
            if (!container.ContainsKey(typeof(T)))
            {
                container[typeof(T)] = new T();
            }
            return container[typeof(T)] as T;
        }
    }
}
