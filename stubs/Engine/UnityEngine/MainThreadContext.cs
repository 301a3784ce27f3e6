// Stand-in for Unity's main-thread SynchronizationContext: posted work is queued and run on the
// thread that pumps it, as Unity runs it on the main thread. Not Unity.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
	public sealed class MainThreadContext : SynchronizationContext
	{
		private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
		private int _runningHandlers;

		public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

		public override void Send(SendOrPostCallback d, object state) => d(state);

		// async void methods report their start and end here.
		public override void OperationStarted() => Interlocked.Increment(ref _runningHandlers);

		public override void OperationCompleted()
		{
			Interlocked.Decrement(ref _runningHandlers);
			_queue.Add(() => { });
		}

		/// <summary>
		/// Runs the input on this thread, then the queued work until every async handler has ended.
		/// An exception of any step is handed to report and the rest goes on.
		/// </summary>
		public void Run(Action input, Action<Exception> report)
		{
			SynchronizationContext previous = Current;
			SetSynchronizationContext(this);
			try
			{
				Execute(input, report);
				while (Volatile.Read(ref _runningHandlers) > 0 || _queue.Count > 0)
				{
					Execute(_queue.Take(), report);
				}
			}
			finally
			{
				SetSynchronizationContext(previous);
			}
		}

		private static void Execute(Action work, Action<Exception> report)
		{
			try
			{
				work();
			}
			catch (Exception e)
			{
				report(e);
			}
		}
	}
}
