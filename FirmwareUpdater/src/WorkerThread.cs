using System;
using System.Threading;

namespace FirmwareUpdater
{
	/// <summary>
	/// Abstract Base Class for worker threads.
	/// </summary>
	public abstract class WorkerThread : IDisposable
	{
		//Figure out when the startes work...
		protected DateTime WorkStartDt;
        private static readonly ManualResetEvent s_startWorkersEvent = new ManualResetEvent(false);
        private readonly AutoResetEvent _evResume = new AutoResetEvent(false);

		/// <summary>
		/// Threads, waiting to go.
		/// </summary>
		public static void GoWorkerThreads()
		{
			s_startWorkersEvent.Set();
		}



		//Thread sync, when objects are shared between the main GUI thread and the worker thread.
		protected readonly object SyncLock = new Object();
		//Tells if the object has been disposed yet.
		protected bool Disposed;
		//The Worker thread.
		private Thread _worker;

        #region Constructors & Destructor.

		/// <summary>
		/// Constructor ... NOT worker thread is created!
		/// </summary>
		protected WorkerThread()
		{
			_worker = null;
		}

		/// <summary>
		/// Constructor with thread name as parameter.
		/// </summary>
		/// <param name="workerName"></param>
		protected WorkerThread(string workerName):this(workerName, ThreadPriority.Normal)
		{
		}

		/// <summary>
		/// Constructor with thread name and priority as parameter.
		/// </summary>
		/// <param name="workerName"></param>
		/// <param name="priority"></param>
		protected WorkerThread(string workerName, ThreadPriority priority)
		{
            CreateWorker(workerName, priority);
		}

		~WorkerThread()
		{
			Dispose(false);
		}

		#endregion

		#region Clean-up. Dispose().

		public virtual void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		//Clean-up code could also be in here. But this implementation will
		//stop the worker thread as soon as it is safe.
		protected virtual void Dispose(bool disposing)
		{
			lock (SyncLock)
			{
				if (!Disposed)
				{
					if (disposing && _worker != null)
					{
						//Concurrency issue may happen here between main thread and worker thread.
						//Besides sleeping interval, maybe the work done by the thread is not
						//completed yet. According to this Abort() or Join() or Interrupt() cannot be
						//used.
						_worker.Abort();
						if (_worker.IsAlive)
							_worker.Join();
					}//if

					Disposed = true;
				}//if
			}//lock
		}
		#endregion
        
		#region Worker Thread Control.

        protected void CreateWorker( string workerName)
        {
            CreateWorker(workerName, ThreadPriority.Normal);
        }

        protected void CreateWorker (string  workerName, ThreadPriority priority)
        {
            _worker = new Thread(Worker)
                {
                    Name = workerName,
                    IsBackground = true,
                    Priority = priority
                };
        }
		
		//Only starts the worker thread.
		protected void StartWorker()
		{
            if (_worker != null)
			    _worker.Start();
		}

		//Abortion of worker thread.
		public void StopWorker()
		{
            if (_worker == null) return;
            _worker.Abort();
            _worker.Join();
            _worker = null;
		}

		//Worker replacement
		private void Worker()
		{
			//Wait until activation
			s_startWorkersEvent.WaitOne();

			try
			{   
                //The work ...
				WorkerThreadMain();
			}
			catch (ThreadAbortException )
			{
                //no harm, leave quietly.
			}

		}

        /// <summary>
        /// The work itself.
        /// </summary>
        protected abstract void WorkerThreadMain();

        public string Name
        {
            get
            {
                return _worker != null ? _worker.Name : "No Name";
            }
        }


        public void Resume()
        {
            _evResume.Set();
        }

		#endregion

	}
}
