/*
 * These tests check the framework message bus. Receivers registered by group with
 * Func.RegisterMessage get messages sent to that group through their OnFrameworkMessageEx.
 * Handlers registered with a delegate are given the sender. A DispatcherObject receiver is served
 * on its own dispatcher thread. Each test registers, sends, asserts on what the receiver recorded
 * and then unregisters, because the registrations sit in Func's static state across tests. The
 * "I4Framework" collection keeps these tests from running in parallel with the other classes in
 * that collection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using Xunit;

namespace FrontEnd.Tests.I4FrameworkTests
{
    [Collection("I4Framework")]
    public class MessageBusTests
    {
        // A receiver as the apps write one: registered with Func.RegisterMessage, served through its public
        // OnFrameworkMessageEx (found by name, as no interface names it).
        public class Receiver
        {
            /// <summary>
            /// Each call is kept as (sender, type, data, group) in arrival order, so a test can
            /// check both the count and the exact arguments of every delivery.
            /// </summary>
            public readonly List<Tuple<object, MessageType, object, object>> Received = new List<Tuple<object, MessageType, object, object>>();

            public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
            {
                Received.Add(Tuple.Create(sender, MsgType, MsgData, Group));
            }
        }

        // A receiver that lives on a dispatcher thread, as the apps' windows and controls do.
        public class DispatcherReceiver : DispatcherObject
        {
            /// <summary>
            /// -1 means the handler has not run yet; the handler overwrites it with the id of the
            /// thread that ran it.
            /// </summary>
            public int ThreadId = -1;

            public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
            {
                ThreadId = Thread.CurrentThread.ManagedThreadId;
            }
        }

        [Fact]
        public void ReceiverGetsMessagesOfItsGroupOnlyUntilUnregistered()
        {
            Receiver receiver = new Receiver();
            Func.RegisterMessage(receiver, "Test_ChangeSymbol");
            // This group is registered with false; the test later expects messages to this group
            // to arrive even after the other group is dropped.
            Func.RegisterMessage(receiver, "Test_ChangeAccount", false);

            Func.SendMessage(this, MessageType.Data, "TC.F.TWF.TXF.202312", "Test_ChangeSymbol");
            // The receiver never joined this group, so the assertions below expect only the first
            // message in Received.
            Func.SendMessage(this, MessageType.Data, "other", "Test_OtherGroup");

            Assert.Single(receiver.Received);
            Assert.Same(this, receiver.Received[0].Item1);
            Assert.Equal(MessageType.Data, receiver.Received[0].Item2);
            Assert.Equal("TC.F.TWF.TXF.202312", receiver.Received[0].Item3);
            Assert.Equal("Test_ChangeSymbol", receiver.Received[0].Item4);

            // Dropping one group leaves the other in place: the next Test_ChangeSymbol message is
            // ignored and Test_ChangeAccount still arrives, so the count goes from 1 to 2.
            Func.UnRegisterMessage(receiver, "Test_ChangeSymbol");
            Func.SendMessage(this, MessageType.Data, "again", "Test_ChangeSymbol");
            Func.SendMessage(this, MessageType.Command, "acc", "Test_ChangeAccount");
            Assert.Equal(2, receiver.Received.Count);
            Assert.Equal("acc", receiver.Received[1].Item3);

            // This drops every group still held for the receiver, so the next Test_ChangeAccount
            // message leaves the count at 2.
            Func.UnRegisterAllMessage(receiver);
            Func.SendMessage(this, MessageType.Command, "acc2", "Test_ChangeAccount");
            Assert.Equal(2, receiver.Received.Count);
        }

        [Fact]
        public void EveryReceiverOfTheGroupGetsItOnceAndHandlersGetTheSender()
        {
            Receiver first = new Receiver(), second = new Receiver();
            object handlerSender = null;
            object owner = new object();
            Func.RegisterMessage(first, "Test_Broadcast");
            // The same receiver is registered twice for one group; the Single assertion below
            // expects one delivery, not two.
            Func.RegisterMessage(first, "Test_Broadcast");
            Func.RegisterMessage(second, "Test_Broadcast");
            // In the delegate overload, owner is the object the registration is held under. The
            // handler reads e.Sender, which the test expects to be the object passed to
            // SendMessage.
            Func.RegisterMessage(owner, "Test_Broadcast", new Func.MsgEventHandler(e => handlerSender = e.Sender));

            Func.SendMessage(this, MessageType.Update, null, "Test_Broadcast");

            Assert.Single(first.Received);
            Assert.Single(second.Received);
            Assert.Same(this, handlerSender);
            // Clean-up is needed because the registrations outlive the test in the bus's static
            // state.
            Func.UnRegisterAllMessage(first);
            Func.UnRegisterAllMessage(second);
            Func.UnRegisterAllMessage(owner);
        }

        [Fact]
        public void MessageRunsOnTheReceiversDispatcher()
        {
            DispatcherReceiver receiver = null;
            Dispatcher dispatcher = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            // The receiver is created on this thread so that the DispatcherObject belongs to it.
            // ready is set only after receiver and dispatcher are assigned and before
            // Dispatcher.Run blocks to pump the queue.
            Thread uiThread = new Thread(() =>
            {
                receiver = new DispatcherReceiver();
                dispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                Dispatcher.Run();
            });
            // As a background thread, a dispatcher that is never shut down cannot keep the test
            // process alive.
            uiThread.IsBackground = true;
            uiThread.Start();
            Assert.True(ready.WaitOne(5000));
            try
            {
                Func.RegisterMessage(receiver, "Test_UI");
                Func.SendMessage(this, MessageType.General, null, "Test_UI");
                // This is checked as soon as SendMessage returns, so the test expects the default
                // overload to have run the handler on the UI thread by then.
                Assert.Equal(uiThread.ManagedThreadId, receiver.ThreadId);

                receiver.ThreadId = -1;
                ManualResetEvent delivered = new ManualResetEvent(false);
                Func.RegisterMessage(receiver, "Test_UI_Queued", new Func.MsgEventHandler(e => delivered.Set()));
                // With a DispatcherPriority the test does not assume the delivery is finished when
                // the call returns: it waits up to 5 s for the handler to set delivered.
                Func.SendMessage(this, MessageType.General, null, DispatcherPriority.Background, "Test_UI_Queued");
                Assert.True(delivered.WaitOne(5000));
            }
            finally
            {
                Func.UnRegisterAllMessage(receiver);
                // InvokeShutdown ends Dispatcher.Run so the UI thread can exit; it runs in finally
                // so this also happens when an assertion fails.
                dispatcher.InvokeShutdown();
            }
        }
    }
}
