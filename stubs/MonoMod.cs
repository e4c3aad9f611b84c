// Stand-in for MonoMod.RuntimeDetour: hooks on methods, with the detours themselves made by the
// Lib.Harmony package. While a hook is on, every call of the method goes to the hook delegate,
// which gets an orig delegate (the method as it was, or the hook added before), the instance
// and the call's arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    /// <summary>
    /// This stub's Hook has no Undo or Dispose, unlike MonoMod's Hook, so a hook made here cannot
    /// be taken off through it.
    /// </summary>
    public class Hook
    {
        private readonly MethodBase from;
        private readonly Delegate to;

        /// <summary>
        /// This stub's constructor only stores the method and delegate, and the detour starts only
        /// when Apply is called, unlike MonoMod's Hook, whose constructor applies the detour at
        /// once by default.
        /// </summary>
        public Hook(MethodBase from, Delegate to)
        {
            this.from = from;
            this.to = to;
        }

        public void Apply() => HookGen.HookEndpointManager.Add(from, to);
    }
}

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private const BindingFlags Own = BindingFlags.NonPublic | BindingFlags.Static;
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        // The method whose next call runs its own body, as an orig delegate asked.
        [ThreadStatic]
        private static MethodBase passThrough;

        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (!hooks.TryGetValue(method, out List<Delegate> chain))
            {
                hooks[method] = chain = new List<Delegate>();
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), Own)));
            }
            chain.Add(hookDelegate);
        }

        public static void Remove(MethodBase method, Delegate hookDelegate)
        {
            if (hooks.TryGetValue(method, out List<Delegate> chain)) chain.Remove(hookDelegate);
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            Delegate[] chain = hooks[__originalMethod].ToArray();
            if (passThrough == __originalMethod || chain.Length == 0)
            {
                passThrough = null;
                return true;
            }
            Call(__originalMethod, chain, chain.Length - 1, __instance, __args);
            return false;
        }

        private static void Call(MethodBase method, Delegate[] chain, int level, object instance, object[] args)
        {
            if (level < 0)
            {
                passThrough = method;
                method.Invoke(instance, BindingFlags.DoNotWrapExceptions, null, args, null);
                return;
            }
            Delegate hook = chain[level];
            Type origType = hook.Method.GetParameters()[0].ParameterType;
            ParameterExpression[] parameters = origType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Expression call = Expression.Call(typeof(HookEndpointManager).GetMethod(nameof(Call), Own),
                Expression.Constant(method, typeof(MethodBase)), Expression.Constant(chain), Expression.Constant(level - 1),
                Expression.Convert(parameters[0], typeof(object)),
                Expression.NewArrayInit(typeof(object), parameters.Skip(1).Select(p => Expression.Convert(p, typeof(object)))));
            Delegate orig = Expression.Lambda(origType, call, parameters).Compile();
            hook.Method.Invoke(hook.Target, BindingFlags.DoNotWrapExceptions, null, new[] { orig, instance }.Concat(args).ToArray(), null);
        }
    }
}
