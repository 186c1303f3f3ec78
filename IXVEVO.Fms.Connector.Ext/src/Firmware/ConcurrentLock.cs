using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    /// <summary>
    /// Wrapper around SemaphoreSlim for concurrency limits that will
    /// avoid throwing exceptions.
    /// </summary>
    public class ConcurrentLock : IConcurrentFirmwareLock
    {
        /// <summary>
        /// The semaphore used for concurrency limits.
        /// </summary>
        private readonly SemaphoreSlim semaphore;

        /// <summary>
        /// Flag to mark if the lock was successfully acquired.
        /// No reason to release the lock if it is not acquired.
        /// </summary>
        private bool lockAcquired;

        /// <summary>
        /// This constructor initializes the class with the accompanying values.
        /// </summary>
        /// <param name="semaphore">Semaphore to use to acquire and release locks.</param>
        public ConcurrentLock(SemaphoreSlim semaphore)
        {
            // The semaphore is shared, so its count bounds the firmware operations running at once
            // across all locks built on it.
            Guard.ArgumentNotNull(semaphore, nameof(semaphore));
            this.semaphore = semaphore;
            lockAcquired = false;
        }

        /// <summary>
        /// Asynchronously attempt to acquire the lock, does not throw an exception
        /// other than for cancellation.
        /// </summary>
        /// <param name="cancelToken">Token used to attempt to cancel the lock acquisition.</param>
        public async Task AcquireAsync(CancellationToken cancelToken)
        {
            try
            {
                await this.semaphore.WaitAsync(cancelToken);
                // Set only after the wait completes, so a failed or cancelled wait leaves nothing
                // to release.
                this.lockAcquired = true;
            }
            catch (TaskCanceledException)
            {
                // Rethrow task cancellation so the cancel is processed.
                this.lockAcquired = false;
                // Only TaskCanceledException is rethrown. WaitAsync on an already-cancelled token
                // reports an OperationCanceledException, which is caught below, logged and treated
                // as not acquired.
                throw;
            }
            catch (Exception e)
            {
                // Log the exception and then ignore.
                Tracer.DebugMsg("Exception while attempting to acquire concurrent lock.", e);
                // The caller gets no signal that the wait failed and carries on without holding a
                // slot.
                this.lockAcquired = false;
            }
        }

        /// <summary>
        /// Attempt to release the concurrency lock, does not throw an exception.
        /// This method is designed to be used in a finally block to attempt to
        /// release the lock, but log if it is not successful.
        /// </summary>
        public void Release()
        {
            // Skipping the release when no slot was taken keeps the shared count from rising above
            // its limit, since SemaphoreSlim.Release adds a slot even if none was taken.
            if (this.lockAcquired)
            {
                try
                {
                    this.semaphore.Release();
                }
                catch (Exception e)
                {
                    // Log the exception and continue.
                    Tracer.DebugMsg("Exception while attempting to release concurrent lock.", e);
                }
                finally
                {
                    // Cleared even when Release throws, so a second Release call never frees a
                    // slot this instance holds only once.
                    this.lockAcquired = false;
                }
            }
        }

        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(ConcurrentLock));
    }
}
