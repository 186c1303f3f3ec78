/*
 * Keeps one process-wide EasyNetQ bus and hands out protocol clients over it. Instance creates the
 * single connection lazily with double-checked locking and a BusFactory. Connect builds a bus
 * through the factory when none exists or the current one reports disconnected, then returns
 * Client, which wraps the live bus in a new RabbitMQProtocol or yields null. Dispose releases the
 * bus and clears the field, so a later Connect creates a fresh one.
 */
using System;
using IXVEVO.Fms.Common.Queue;

namespace IXVEVO.Fms.Common.RabbitMQ
{
    public class RabbitMQConnection : IQueueConnection, IDisposable
    {
        /// <summary>
        /// Volatile so that the unlocked first null check in Instance sees a fully constructed
        /// connection once another thread has assigned it.
        /// </summary>
        private static volatile RabbitMQConnection instance;
        private static readonly object syncRoot = new Object();
        private readonly IBusFactory busFactory;
        private EasyNetQ.IBus internalBus;

        public static RabbitMQConnection Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new RabbitMQConnection(new BusFactory());
                        }
                    }
                }
                return instance;
            }
        }

        internal RabbitMQConnection(IBusFactory busFactory)
        {
            this.busFactory = busFactory;
        }

        public bool IsConnected
        {
            get { return internalBus != null && internalBus.IsConnected; }
        }

        public IQueueProtocol Client
        {
            get
            {
                if (internalBus != null && IsConnected)
                {
                    return new RabbitMQProtocol(internalBus);
                }
                return null;
            }
        }

        public IQueueProtocol Connect()
        {
            if (internalBus == null || !IsConnected)
            {
                // A bus that exists but reports disconnected is disposed before the field is
                // overwritten with a new one.
                if (internalBus != null)
                {
                    internalBus.Dispose();
                }
                internalBus = busFactory.Create();
            }

            // This can still return null if the newly created bus does not yet report IsConnected.
            return Client;
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && internalBus != null)
            {
                internalBus.Dispose();
                internalBus = null;
            }
        }
    }
}
