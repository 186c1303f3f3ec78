/*
 * Runs queued items one at a time, in FIFO order, on a single background thread. Queue adds items
 * under the lock and signals itemQueued. Execute dequeues under the lock, runs the callback
 * outside it, and blocks on itemQueued only when the queue is empty. Exceptions from the callback
 * are passed to the debug handler and the loop keeps going. Dispose stops the loop, drops pending
 * items and waits briefly for the thread to finish.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics.CodeAnalysis;

using System.Threading;

namespace IXVEVO.Fms.Common.Xmpplib
{
	public class RequestConsolidator<T> : IRequestConsolidator<T>, IDisposable
	{
		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="e")]
		public delegate void DebugHandler(string xml, Exception e);

		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		public delegate void ExecuteCallback(T arg);

		private DebugHandler debugHandler;

		public RequestConsolidator(ExecuteCallback callback)
		{
			queue = new Queue<T>();
			syncRoot = new object();
			itemQueued = new AutoResetEvent(false);
			executeCallback = callback;

			// Being a background thread, it does not keep the process alive at exit.
			executer = new Thread(Execute);
			running = true;
			executer.Name = "RequestConsolidator.Executer";
			executer.IsBackground = true;
			executer.Start();
		}

		#region Internal Members

		private object syncRoot;
		private Queue<T> queue;
		private ExecuteCallback executeCallback;
		private AutoResetEvent itemQueued;
		private Thread executer;

		/// <summary>
		/// Only ever incremented; neither Reset nor Execute decreases it.
		/// </summary>
		private int queued;

		private bool running;

		#endregion

		#region iRequestConsolidator Interface

		/// <summary>
		/// After Dispose has cleared running, items are ignored.
		/// </summary>
		public void Queue(T item)
		{
			lock (syncRoot)
			{
				if (running)
				{
					queued++;
					queue.Enqueue(item);
					// Several Queue calls before the thread wakes collapse into one signal. No
					// item is lost, because Execute keeps dequeuing until the queue is empty.
					itemQueued.Set();
				}
			}
		}

		/// <summary>
		/// Drops pending items only; an item already being executed still finishes.
		/// </summary>
		public void Reset()
		{
			lock (syncRoot)
			{
				if (running)
				{
					queue.Clear();
				}
			}
		}

		#endregion

		#region Internal Methods

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void Execute()
		{
			T item;

			while (running)
			{
				try
				{
					try
					{
						lock (syncRoot)
						{
							// Dequeue throws InvalidOperationException on an empty queue; the
							// catch below turns that into a wait.
							item = queue.Dequeue();
						}

						// Checked again so that an item dequeued after Dispose began is not run.
						if (running)
						{
							try
							{
								executeCallback(item);
							}
							catch (Exception e)
							{
								Debug("Caught exception in Execute, consuming and continuing loop", e);
							}
						}
					}
					catch (InvalidOperationException)
					{
						//Collection was empty, wait for next item to be queued
						itemQueued.WaitOne();
					}
				}
				catch (Exception e)
				{
					Debug("Caught exception in Execute, consuming and continuing loop", e);
				}
			}
		}

		/// <summary>
		/// Only one handler is held; a new one replaces the previous one.
		/// </summary>
		public void AddDebugHandler(DebugHandler handler)
		{
			if (handler != null)
			{
				debugHandler = handler;
			}
			else
			{
				throw new ArgumentNullException("handler");
			}
		}

		private void Debug(string str)
		{
			if (debugHandler != null && str != null)
			{
				debugHandler("DEBUG:  " + str, null);
			}
		}

		private void Debug(string str, Exception e)
		{
			if (debugHandler != null && str != null)
			{
				debugHandler("DEBUG:  " + str, e);
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool disposed = false;

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					running = false;

					lock (syncRoot)
					{
						queue.Clear();
					}

					// Wakes the thread if it is waiting on an empty queue, so it can see that
					// running is false and leave the loop.
					itemQueued.Set();

					// Waits at most 5000 ms for the executing callback to return before the event
					// is closed.
					executer.Join(5000);
					itemQueued.Close();
				}
			}
			disposed = true;
		}

		#endregion
	}
}
