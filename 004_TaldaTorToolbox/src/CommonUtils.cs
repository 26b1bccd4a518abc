/*
 * Gathers small helpers: Check throws when an argument is null, CommonUtils finds the folder an
 * assembly was loaded from, and a set of extension methods run a delegate on a receiver. Apply
 * returns the receiver after the action, Let returns the delegate's result or nothing, and TakeIf
 * and TakeUnless return the receiver or default(T) depending on a predicate. Each extension
 * rejects a null receiver or delegate with ArgumentNullException.
 */
using System;
using System.IO;
using System.Reflection;

namespace TaldaTor.Toolbox
{
    public static class Check
    {
        /// <summary>
        /// Unlike the overload below, this one raises NullReferenceException, since it has no
        /// parameter name to report.
        /// </summary>
        public static void NotNull(object value)
        {
            if (value == null)
            {
                throw new NullReferenceException();
            }
        }

        public static void NotNull(object value, string parameterName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }
    }

    public static class CommonUtils
    {
        public static void Noop()
        {
            // Noop
        }

        public static string GetAssemblyDirectory()
        {
            // GetCallingAssembly gives the assembly whose code called this method, not this
            // toolbox assembly.
            return GetAssemblyDirectory(Assembly.GetCallingAssembly());
        }

        public static string GetAssemblyDirectory(Assembly assembly)
        {
            Check.NotNull(assembly, nameof(assembly));
            return new FileInfo(assembly.Location).DirectoryName;
        }

        public static T Apply<T>(this T receiver, Action<T> block)
        {
            Check.NotNull(receiver, nameof(receiver));
            Check.NotNull(block, nameof(block));
            block(receiver);
            return receiver;
        }

        public static void Let<T>(this T receiver, Action<T> block)
        {
            Check.NotNull(receiver, nameof(receiver));
            Check.NotNull(block, nameof(block));
            block(receiver);
        }

        public static TOut Let<TIn, TOut>(this TIn receiver, Func<TIn, TOut> transform)
        {
            Check.NotNull(receiver, nameof(receiver));
            Check.NotNull(transform, nameof(transform));
            return transform(receiver);
        }

        public static T TakeIf<T>(this T receiver, Func<T, bool> predicate)
        {
            Check.NotNull(receiver, nameof(receiver));
            Check.NotNull(predicate, nameof(predicate));
            // For reference types a failed predicate yields null, so the result can be chained
            // with ?.; with s => s.Length > 0, an empty string yields null.
            return predicate(receiver) ? receiver : default;
        }

        public static T TakeUnless<T>(this T receiver, Func<T, bool> predicate)
        {
            Check.NotNull(receiver, nameof(receiver));
            Check.NotNull(predicate, nameof(predicate));
            return predicate(receiver) ? default : receiver;
        }
    }
}
