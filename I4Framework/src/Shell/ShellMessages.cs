using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace I4Framework
{
    /// <summary>
    /// The message groups that ask the shell, not another app, for something. Each app runs in its own shell process,
    /// and the app manager (the shell process hosting it) is the one that runs apps and shows the main window, so
    /// these requests go to it over a named pipe: "I4_ExecApp" ("appId?param") and "I4_ShowMainWindow" ("page x,y")
    /// reach its "I4_APP_RUN" group as {"run", appId} and {"ShowMainWindow", page, ...}, the form it reads;
    /// "I4_ShowSettlement" ("broker-account") calls its ShowSettlementWindow.
    /// </summary>
    internal static class ShellMessages
    {
        private static readonly string pipeName = "I4Framework.AppManager." + Environment.UserName;
        private static object appManager;

        /// <summary>The request the group makes of the app manager, or null for an app's own group.</summary>
        internal static string[] Request(string group, object data)
        {
            string text = Convert.ToString(data) ?? "";
            switch (group)
            {
                case "I4_ExecApp":
                    return new[] { "run", text.Split('?')[0] };
                case "I4_ShowMainWindow":
                    return new[] { "ShowMainWindow" }.Concat(text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
                case "I4_ShowSettlement":
                    return new[] { "ShowSettlement", text };
            }
            return null;
        }

        /// <summary>Hands the request on to the app manager's process (logged when no app manager is running).</summary>
        internal static void Send(string[] request)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    pipe.Connect(2000);
                    StreamWriter writer = new StreamWriter(pipe);
                    writer.WriteLine(string.Join("\t", request));
                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, "No app manager for " + string.Join(" ", request) + ": " + ex.Message);
            }
        }

        /// <summary>Whether the app manager's process, the server of the apps' shells, answers.</summary>
        internal static bool ServerIsConnect()
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                    pipe.Connect(500);
                return true;
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                return false;
            }
        }

        /// <summary>Called by the shell that hosts the app manager: serves the other processes' requests.</summary>
        internal static void Listen(object manager)
        {
            appManager = manager;
            NamedPipeServerStream pipe = NewPipe();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    pipe.WaitForConnection();
                    string line = new StreamReader(pipe).ReadLine();
                    pipe.Dispose();
                    // The next request's pipe is open before this one is carried out.
                    pipe = NewPipe();
                    if (line != null)
                        Run(line.Split('\t'));
                }
            }) { IsBackground = true, Name = "I4Framework.AppManager" };
            thread.Start();
        }

        private static NamedPipeServerStream NewPipe()
        {
            return new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
        }

        private static void Run(string[] request)
        {
            if (request[0] != "ShowSettlement")
            {
                Func.SendMessage(null, Define.MessageType.Command, request, "I4_APP_RUN");
                return;
            }
            MethodInfo show = appManager == null ? null : appManager.GetType().GetMethod("ShowSettlementWindow", new[] { typeof(string) });
            if (show == null)
                return;
            Action call = () => show.Invoke(appManager, new object[] { request[1] });
            DispatcherObject owner = appManager as DispatcherObject;
            if (owner != null)
                owner.Dispatcher.BeginInvoke(call);
            else
                call();
        }
    }
}
