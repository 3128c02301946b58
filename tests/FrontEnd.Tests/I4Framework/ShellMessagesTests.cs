using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using I4Framework;
using static I4Framework.Define;
using Xunit;

namespace FrontEnd.Tests.I4FrameworkTests
{
    [Collection("I4Framework")]
    public class ShellMessagesTests
    {
        // Stands where the app manager's MainContent stands: it registers "I4_APP_RUN" and shows settlements.
        public class AppManager
        {
            public readonly List<string[]> Runs = new List<string[]>();
            public readonly List<string> Settlements = new List<string>();

            public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
            {
                // Deliveries arrive on another thread while the test polls, so both lists are
                // guarded by the one lock on Runs.
                lock (Runs)
                    Runs.Add((string[])MsgData);
            }

            public void ShowSettlementWindow(string broker_account)
            {
                lock (Runs)
                    Settlements.Add(broker_account);
            }
        }

        [Fact]
        public void AppRequestsReachTheAppManagerOverItsPipe()
        {
            AppManager manager = new AppManager();
            // Registered from a thread with no dispatcher, so that the pipe's thread serves it at once.
            Thread register = new Thread(() => Func.RegisterMessage(manager, "I4_APP_RUN", false));
            register.Start();
            register.Join();
            // What the shell does when it hosts the app manager.
            typeof(Func).Assembly.GetType("I4Framework.ShellMessages")
                .GetMethod("Listen", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { manager });

            // "A00026?TC.F.TWF.TXF.202312" is expected to arrive as { "run", "A00026" }; the part
            // after '?' is not in the array.
            Func.SendMessage(this, MessageType.Transmit, "A00026?TC.F.TWF.TXF.202312", "I4_ExecApp");
            // SpinUntil polls for up to 5 s, because the request reaches the manager on another
            // thread.
            Assert.True(SpinWait.SpinUntil(() => { lock (manager.Runs) return manager.Runs.Count == 1; }, 5000));
            // "3 960,540" is expected to arrive split on the space, after a leading
            // "ShowMainWindow": { "ShowMainWindow", "3", "960,540" }.
            Func.SendMessage(this, MessageType.I3, "3 960,540", "I4_ShowMainWindow");
            Assert.True(SpinWait.SpinUntil(() => { lock (manager.Runs) return manager.Runs.Count == 2; }, 5000));
            Func.SendMessage(this, MessageType.Local, "F001-1234567", "I4_ShowSettlement");
            Assert.True(SpinWait.SpinUntil(() => { lock (manager.Runs) return manager.Settlements.Count == 1; }, 5000));

            Assert.Equal(new[] { "run", "A00026" }, manager.Runs[0]);
            Assert.Equal(new[] { "ShowMainWindow", "3", "960,540" }, manager.Runs[1]);
            Assert.Equal("F001-1234567", manager.Settlements.Single());
            Func.UnRegisterAllMessage(manager);
        }
    }
}
