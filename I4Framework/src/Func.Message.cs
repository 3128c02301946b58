using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace I4Framework
{
    /// <summary>
    /// The framework's static service API. This part is the message bus: a receiver registers for a group and gets
    /// every message sent to that group, through its handler or its
    /// OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group), on its dispatcher.
    /// </summary>
    public static partial class Func
    {
        public delegate void MsgEventHandler(MsgEventArgs e);

        public class MsgEventArgs : EventArgs
        {
            public MsgEventArgs(object sender)
            {
                Sender = sender;
            }

            public object Sender { get; private set; }
        }

        private class Registration
        {
            public object Receiver;
            public string Group;
            public MsgEventHandler Handler;
            public Dispatcher Dispatcher;
        }

        private static readonly object busLock = new object();
        private static readonly List<Registration> registrations = new List<Registration>();
        private static readonly Dictionary<Type, MethodInfo> receiverMethods = new Dictionary<Type, MethodInfo>();

        /// <summary>Registers the receiver's OnFrameworkMessageEx for the group. The bus is in-process (bGlobal,
        /// false to keep a group to this process, changes nothing here); the groups that ask the shell for something
        /// go to the app manager's process (ShellMessages).</summary>
        public static void RegisterMessage(object receiver, string group, bool bGlobal = true)
        {
            Register(receiver, group, null);
        }

        public static void RegisterMessage(object receiver, string group, MsgEventHandler handler)
        {
            Register(receiver, group, handler);
        }

        private static void Register(object receiver, string group, MsgEventHandler handler)
        {
            if (receiver == null || group == null)
                return;
            // A DispatcherObject is served on its own dispatcher; any other receiver on the dispatcher of the
            // thread that registered it, if that thread has one.
            DispatcherObject dispatcherObject = receiver as DispatcherObject;
            Dispatcher dispatcher = dispatcherObject != null ? dispatcherObject.Dispatcher : Dispatcher.FromThread(Thread.CurrentThread);
            lock (busLock)
            {
                if (handler == null && registrations.Any(r => r.Handler == null && r.Receiver == receiver && r.Group == group))
                    return;
                registrations.Add(new Registration { Receiver = receiver, Group = group, Handler = handler, Dispatcher = dispatcher });
            }
        }

        public static void UnRegisterMessage(object receiver, string group)
        {
            lock (busLock)
                registrations.RemoveAll(r => r.Receiver == receiver && r.Group == group);
        }

        public static void UnRegisterAllMessage(object receiver)
        {
            lock (busLock)
                registrations.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>Delivers at once on the receiver's own thread, else waits for its dispatcher to run it.</summary>
        public static void SendMessage(object sender, Define.MessageType msgType, object data, string group)
        {
            Deliver(sender, msgType, data, null, group);
        }

        /// <summary>Queues the delivery on the receiver's dispatcher at the given priority.</summary>
        public static void SendMessage(object sender, Define.MessageType msgType, object data, DispatcherPriority priority, string group)
        {
            Deliver(sender, msgType, data, priority, group);
        }

        private static void Deliver(object sender, Define.MessageType msgType, object data, DispatcherPriority? priority, string group)
        {
            string[] request = ShellMessages.Request(group, data);
            if (request != null)
            {
                new Thread(() => ShellMessages.Send(request)) { IsBackground = true }.Start();
                return;
            }
            List<Registration> targets;
            lock (busLock)
                targets = registrations.Where(r => r.Group == group).ToList();
            foreach (Registration target in targets)
            {
                Registration registration = target;
                Action call = () => Invoke(registration, sender, msgType, data);
                if (registration.Dispatcher == null)
                    call();
                else if (registration.Dispatcher.HasShutdownStarted)
                    continue;
                else if (priority.HasValue)
                    registration.Dispatcher.BeginInvoke(priority.Value, call);
                else if (registration.Dispatcher.CheckAccess())
                    call();
                else
                    SendTo(registration.Dispatcher, call);
            }
        }

        /// <summary>Runs the call on the dispatcher's thread and waits for it, as Dispatcher.Invoke does; written over
        /// BeginInvoke so that it also returns where Invoke's cross-thread wait does not (Mono).</summary>
        private static void SendTo(Dispatcher dispatcher, Action call)
        {
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        call();
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                while (!done.WaitOne(100))
                {
                    if (dispatcher.HasShutdownFinished)
                        return;
                }
            }
        }

        private static void Invoke(Registration registration, object sender, Define.MessageType msgType, object data)
        {
            lock (busLock)
            {
                // Unregistered while the message waited on the dispatcher.
                if (!registrations.Contains(registration))
                    return;
            }
            try
            {
                if (registration.Handler != null)
                {
                    registration.Handler(new MsgEventArgs(sender));
                    return;
                }
                MethodInfo method = ReceiverMethod(registration.Receiver.GetType());
                if (method == null)
                {
                    SystemLogger(Define.LogStatus.ERROR, registration.Receiver, "OnFrameworkMessageEx not found, group " + registration.Group);
                    return;
                }
                method.Invoke(registration.Receiver, new object[] { sender, msgType, data, registration.Group });
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                SystemLogger(Define.LogStatus.EXCEPTION, registration.Receiver, "Message " + registration.Group + ": " + inner);
            }
        }

        private static MethodInfo ReceiverMethod(Type type)
        {
            lock (busLock)
            {
                MethodInfo method;
                if (!receiverMethods.TryGetValue(type, out method))
                {
                    method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m.Name == "OnFrameworkMessageEx" && m.GetParameters().Length == 4
                            && m.GetParameters()[1].ParameterType == typeof(Define.MessageType));
                    receiverMethods[type] = method;
                }
                return method;
            }
        }
    }
}
