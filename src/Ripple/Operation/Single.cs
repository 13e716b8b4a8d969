// Ripple.Operation: one shared instance per type.
using System;

namespace Ripple.Operation
{
    public static class Single<T> where T : new()
    {
        static readonly Lazy<T> value = new Lazy<T>(() => new T());

        public static T instance()
        {
            return value.Value;
        }
    }
}
