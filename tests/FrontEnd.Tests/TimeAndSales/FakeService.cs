using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace FrontEnd.Tests.TimeAndSales
{
    /// <summary>
    /// Test fake for a service interface whose real implementation the widget can't be handed here (the
    /// workspace's quote service needs a connected trading core): records each call, answers the ones a test
    /// sets in Answers (others return the default value), and raises the events the widget subscribed to.
    /// </summary>
    public class FakeService<T> : RealProxy where T : class
    {
        public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
        public readonly List<string> Calls = new List<string>();
        private readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();

        public FakeService() : base(typeof(T)) { }

        public T Service => (T)GetTransparentProxy();

        public void Raise(string eventName, params object[] args)
        {
            Delegate handler;
            lock (handlers) handlers.TryGetValue(eventName, out handler);
            handler?.DynamicInvoke(args);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            object result = null;
            if (method.Name.StartsWith("add_") || method.Name.StartsWith("remove_"))
            {
                string name = method.Name.Substring(method.Name.IndexOf('_') + 1);
                lock (handlers)
                {
                    handlers.TryGetValue(name, out Delegate current);
                    handlers[name] = method.Name.StartsWith("add_") ? Delegate.Combine(current, (Delegate)call.Args[0]) : Delegate.Remove(current, (Delegate)call.Args[0]);
                }
            }
            else
            {
                lock (Calls) Calls.Add(method.Name + "(" + string.Join(",", call.Args) + ")");
                if (Answers.TryGetValue(method.Name, out Func<object[], object> answer)) result = answer(call.Args);
                else if (method.ReturnType.IsValueType && method.ReturnType != typeof(void)) result = Activator.CreateInstance(method.ReturnType);
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
