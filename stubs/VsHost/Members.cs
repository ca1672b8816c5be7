// Part of the Visual Studio stand-in (see Program.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using Castle.DynamicProxy;

namespace VsHost
{
    /// <summary>
    /// Answers the calls on a proxied Visual Studio interface from a table of member names, each
    /// with a value or a function of the call's arguments. A getter is named without get_; a member
    /// that is not in the table throws.
    /// </summary>
    internal class Members : IInterceptor
    {
        private static readonly ProxyGenerator generator = new ProxyGenerator();
        private readonly Dictionary<string, object> table = new Dictionary<string, object>();

        public static T Make<T>(params object[] namesAndValues)
        {
            return (T)Make(typeof(T), Type.EmptyTypes, namesAndValues);
        }

        public static object Make(Type type, Type[] more, params object[] namesAndValues)
        {
            Members members = new Members();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                members.table[(string)namesAndValues[i]] = namesAndValues[i + 1];
            }
            return generator.CreateInterfaceProxyWithoutTarget(type, more, members);
        }

        /// <summary>
        /// Types a lambda for the table.
        /// </summary>
        public static Func<object[], object> F(Func<object[], object> function)
        {
            return function;
        }

        /// <summary>
        /// Item of a 1-based collection, as in EnvDTE and Office.
        /// </summary>
        public static object Item(IList list, object index)
        {
            int i = Convert.ToInt32(index);
            if (i < 1 || i > list.Count)
            {
                throw new ArgumentException("No item at index " + index);
            }
            return list[i - 1];
        }

        public void Intercept(IInvocation invocation)
        {
            string name = invocation.Method.Name;
            if (name.StartsWith("get_"))
            {
                name = name.Substring(4);
            }
            object value;
            if (!table.TryGetValue(name, out value))
            {
                throw new NotImplementedException(invocation.Method.DeclaringType.Name + "." + invocation.Method.Name);
            }
            Func<object[], object> function = value as Func<object[], object>;
            invocation.ReturnValue = function != null ? function(invocation.Arguments) : value;
        }
    }
}
