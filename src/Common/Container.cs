/*
 * Keeps one shared instance per type behind the single Factory object. Register calls the supplied
 * function right away and stores its result, so later Resolve calls for that type all get the same
 * object. The first registration for a type wins, and Resolve gives default(T) for a type that was
 * never registered.
 */
using System;
using System.Collections.Concurrent;
namespace ZALDETIX.LyncFEService.Common
{
    public class Container
    {
        private static readonly ConcurrentDictionary<Type, object> Dictionary = new ConcurrentDictionary<Type, object>();
        private static readonly Container Instance = new Container();
        public static Container Factory => Instance;

        private Container()
        {
        }

        public void Register<T>(Func<T> service)
        {
            var key = typeof(T);

            // The function is invoked only when the type is absent, so registering again leaves
            // the earlier instance in place.
            if (!Dictionary.ContainsKey(key))
                Dictionary.TryAdd(key, service.Invoke());
        }

        public void Unregister<T>()
        {
            object obj;
            Dictionary.TryRemove(typeof(T), out obj);
        }

        public T Resolve<T>()
        {
            object obj;
            Dictionary.TryGetValue(typeof(T), out obj);
            return !(obj is T) ? default(T) : (T) obj;
        }
    }
}
