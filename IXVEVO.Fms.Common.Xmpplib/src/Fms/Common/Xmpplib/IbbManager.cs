/*
 * Plain holders for in-band transfer state: IbbTransferEventArgs carries counters, addressing and
 * buffered data, and ResponseSubscription pairs a wait handle with such an args object; neither
 * does work or locking itself.
 */
using System;
using System.IO.Compression;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using IXVEVO.Fms.Common.Diagnostic;
using Matrix;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;


namespace IXVEVO.Fms.Common.Xmpplib
{
    internal class IbbTransferEventArgs : System.EventArgs
    {
        public IbbTransferEventArgs()
        {
            // Starts unsignaled, so a thread waiting on OpenFinished blocks until Set is called;
            // being auto-reset, it then releases one waiter and resets.
            OpenFinished = new AutoResetEvent(false);
            isError = false;
        }

        public long BytesTransmitted { get; set; }
        public long BlockSize { get; set; }
        public long DataSize { get; set; }
        public Jid Jid { get; set; }
        public string Sid { get; set; }
        public int Sequence { get; set; }
        public MemoryStream DataStream { get; set; }
        public AutoResetEvent OpenFinished { get; set; }
        public bool isError { get; set; }
    }

    internal class ResponseSubscription
    {
        public AutoResetEvent ResponseEvent { get; set; }
        public IbbTransferEventArgs ResponseEventArgs { get; set; }        
    }           
}
