/*
 * Checks that log calls reach a registered ILogListener with the right tags and scope, and that
 * the logger filters by tag and priority and can deliver entries on another thread. The Listener
 * keeps only lines starting with core1, so output from other code sharing the static Log.Logger
 * does not disturb the assertions. Each test unregisters it in finally, so it cannot collect lines
 * for later tests.
 */
using System;
using System.Threading;
using Teltania.Logging;
using Xunit;

namespace Teltania.Tests.Core
{
    public class LogTests
    {
        private sealed class Listener : ILogListener
        {
            public readonly System.Collections.Generic.List<string> Lines = new System.Collections.Generic.List<string>();

            /// <summary>
            /// Id of the last core1 scope begun, -1 until then; writes carrying this id get the
            /// in-scope suffix, and EndScope compares against it.
            /// </summary>
            private int scope = -1;

            public void BeginScope(ILogScope scope, int scopeLevel)
            {
                if (scope.Name.StartsWith("core1"))
                {
                    this.scope = scope.Id;
                    Add("begin " + scope.Name);
                }
            }
            public void EndScope(int scopeId, int scopeLevel)
            {
                if (scopeId == scope)
                {
                    Add("end");
                }
            }
            public void Write(ILogEntry entry, int scopeId, int scopeLevel)
            {
                if (entry.Message.StartsWith("core1"))
                {
                    // A line is the joined tags, a space and the message, for example "Debug core1
                    // 1 in scope".
                    Add(string.Join(",", entry.Tags) + " " + entry.Message + (scopeId == scope ? " in scope" : ""));
                }
            }
            public void Write(ILogEntryCollection entries, int scopeId, int scopeLevel) { }
            public void Shutdown() { }

            private void Add(string line)
            {
                // Locked because in asynchronous mode the logger may call in from another thread.
                lock (Lines) Lines.Add(line);
            }
        }

        [Fact]
        public void Log_ReachesListenersByType()
        {
            var listener = new Listener();
            Log.Logger.RegisterListener(listener);
            try
            {
                // Synchronous mode delivers each call before it returns, so the lines can be
                // asserted right away.
                Log.Logger.Mode = LogMode.Synchronous;
                object scope = Log.Start("core1 work");
                // {0} is filled with 1, while {x} in the Warning has no argument and is expected
                // to appear unchanged.
                Log.Debug("core1 {0}", 1);
                Log.Warning("core1 {x}");
                Log.End(scope);
                // Logged after the scope ended, so neither this line nor the next gets the
                // in-scope suffix.
                Log.Error(new Exception("core1 error"));
                Log.Trace(this, LogType.Information, null, "core1 info");

                Assert.Equal(new[] { "begin core1 work", "Debug core1 1 in scope", "Warning core1 {x} in scope", "end", "Error core1 error", "Information core1 info" }, listener.Lines);
            }
            finally
            {
                Log.Logger.UnregisterListener(listener);
            }
        }

        [Fact]
        public void Logger_FiltersByTagAndPriorityAndDeliversAsynchronously()
        {
            var listener = new Listener();
            ILogger logger = Log.Logger;
            logger.RegisterListener(listener);
            try
            {
                // With the tag filter set to Error, an entry tagged Debug is refused and one
                // tagged Error is accepted at the same priority.
                logger.SetTagFilter("Error");
                Assert.False(logger.ShouldLog(Entry("core1 dropped", "Debug", LogPriority.Release)));
                Assert.True(logger.ShouldLog(Entry("core1 kept", "Error", LogPriority.Release)));
                // With no tags the filter is cleared, yet a priority one below Release is still
                // refused.
                logger.SetTagFilter();
                Assert.False(logger.ShouldLog(LogPriority.Release - 1));

                logger.Mode = LogMode.Asynchronous;
                logger.Write(Entry("core1 later", "Debug", LogPriority.Release));
                // Polls up to 200 times at 10 ms, about two seconds, for the background delivery.
                for (int i = 0; i < 200 && listener.Lines.Count == 0; i++)
                {
                    Thread.Sleep(10);
                }
                Assert.Equal(new[] { "Debug core1 later" }, listener.Lines);
            }
            finally
            {
                // Log.Logger is shared, so synchronous mode is restored for other tests.
                logger.Mode = LogMode.Synchronous;
                logger.UnregisterListener(listener);
            }
        }

        private static LogEntry Entry(string message, string tag, int priority)
        {
            var entry = new LogEntry { Message = message, Priority = priority };
            entry.SetTag(tag);
            return entry;
        }
    }
}
