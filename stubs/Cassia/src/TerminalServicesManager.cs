// Stand-in for Cassia (terminal-services session list), which no package registry serves. It reports one
// session: this machine's current user (domain\user) with the session id of this process.
namespace Cassia
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Security.Principal;

    public interface ITerminalServicesSession
    {
        NTAccount UserAccount { get; }

        int SessionId { get; }
    }

    public interface ITerminalServer : IDisposable
    {
        void Open();

        IList<ITerminalServicesSession> GetSessions();
    }

    public interface ITerminalServicesManager
    {
        ITerminalServicesSession CurrentSession { get; }

        ITerminalServer GetLocalServer();
    }

    public class TerminalServicesManager : ITerminalServicesManager
    {
        public ITerminalServicesSession CurrentSession
        {
            get { return new LocalSession(); }
        }

        public ITerminalServer GetLocalServer()
        {
            return new LocalServer();
        }

        private sealed class LocalServer : ITerminalServer
        {
            public void Open()
            {
            }

            public IList<ITerminalServicesSession> GetSessions()
            {
                // This stub lists only the calling process's own session, unlike Cassia, which
                // lists every session on the server.
                return new List<ITerminalServicesSession> { new LocalSession() };
            }

            public void Dispose()
            {
            }
        }

        private sealed class LocalSession : ITerminalServicesSession
        {
            public NTAccount UserAccount
            {
                get { return new NTAccount(Environment.UserDomainName, Environment.UserName); }
            }

            public int SessionId
            {
                get
                {
                    using (var process = Process.GetCurrentProcess())
                    {
                        return process.SessionId;
                    }
                }
            }
        }
    }
}
