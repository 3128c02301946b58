/*
 * A test double that serves as both ServiceLocator and log. Install makes every lookup resolve to
 * a new TestLog, and any service type or key returns that same instance. As log factory it hands
 * back itself, and every log method appends its message, or an exception's Message, to the static
 * Lines list.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;

namespace FrontEnd.Tests.M2UIControl
{
    // The widgets' log, as the workspace registers it, for LogManager's ServiceLocator lookup; it keeps the lines.
    internal class TestLog : ServiceLocatorImplBase, ICommonLogsFactory, ICommonLogs
    {
        /// <summary>
        /// Lines is shared by every instance and never cleared here, so it collects lines across
        /// tests.
        /// </summary>
        public static readonly List<string> Lines = new List<string>();

        /// <summary>
        /// The provider lambda builds a new TestLog on each call; all of them write to the same
        /// Lines.
        /// </summary>
        public static void Install() => ServiceLocator.SetLocatorProvider(() => new TestLog());

        /// <summary>
        /// serviceType and key are ignored: every request gets this instance.
        /// </summary>
        protected override object DoGetInstance(Type serviceType, string key) => this;
        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => new[] { this };
        public ICommonLogs GetInstance() => this;

        public void Debug(object sender, string message) => Lines.Add(message);
        public void Debug(string message, int line = 0, string member = "", string file = "") => Lines.Add(message);
        public void Info(object sender, string message) => Lines.Add(message);
        public void Info(string message, int line = 0, string member = "", string file = "") => Lines.Add(message);
        public void Warn(object sender, string message) => Lines.Add(message);
        public void Warn(string message, int line = 0, string member = "", string file = "") => Lines.Add(message);
        /// <summary>
        /// Only the exception's Message is kept, not its type or stack trace.
        /// </summary>
        public void Error(object sender, Exception exception) => Lines.Add(exception.Message);
        public void Exception(object sender, Exception exception) => Lines.Add(exception.Message);
        public void RunAt(string message, int level) => Lines.Add(message);
        public void Error(object sender, string message) => Lines.Add(message);
        public void Error(string message, int line = 0, string member = "", string file = "") => Lines.Add(message);
        public void Fatal(object sender, string message) => Lines.Add(message);
        public void Fatal(string message, int line = 0, string member = "", string file = "") => Lines.Add(message);
    }
}
