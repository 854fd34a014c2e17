// Stand-in for MonoMod's HookGen: it patches no machine code. It keeps the hooks added to each
// method, and the stand-in methods that can be hooked run through them with Invoke.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (!hooks.TryGetValue(method, out var methodHooks))
            {
                hooks[method] = methodHooks = new List<Delegate>();
            }
            methodHooks.Add(hookDelegate);
        }

        public static void Remove(MethodBase method, Delegate hookDelegate)
        {
            if (hooks.TryGetValue(method, out var methodHooks))
            {
                methodHooks.Remove(hookDelegate);
            }
        }

        /// <summary>
        /// Runs orig on self through the hooks of method, the last added outermost.
        /// </summary>
        internal static void Invoke<T>(MethodBase method, Action<T> orig, T self)
        {
            var call = orig;
            if (hooks.TryGetValue(method, out var methodHooks))
            {
                foreach (Action<Action<T>, T> hook in methodHooks.ToArray())
                {
                    var next = call;
                    call = target => hook(next, target);
                }
            }
            call(self);
        }
    }
}
