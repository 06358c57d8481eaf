using System;
using System.Threading;

namespace Galvirel.Applications
{
	/// <summary>
	/// Runs a piece of work on a background thread; callers poll Thread.IsAlive.
	/// </summary>
	public class AsyncCaller
	{
		private Thread thread;

		/// <summary>
		/// Starts the work on a new background thread.
		/// </summary>
		public AsyncCaller(ThreadStart work)
		{
			thread = new Thread(work);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// The thread running the work.
		/// </summary>
		public Thread Thread
		{
			get { return thread; }
		}
	}
}
