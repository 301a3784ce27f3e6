// Stand-in for UniTask (Cysharp.Threading.Tasks): UniTask and UniTask<T> as async return types
// and awaitables, built over Task. Not UniTask.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
	/// <summary>
	/// Unlike real UniTask, which allows a value to be awaited only once, these wrap a Task, so one
	/// value can be awaited any number of times.
	/// </summary>
	[AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
	public readonly struct UniTask
	{
		private readonly Task _task;

		public UniTask(Task task)
		{
			_task = task;
		}

		public TaskAwaiter GetAwaiter() => (_task ?? Task.CompletedTask).GetAwaiter();
	}

	[AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
	public readonly struct UniTask<T>
	{
		private readonly Task<T> _task;

		public UniTask(Task<T> task)
		{
			_task = task;
		}

		/// <summary>
		/// A default UniTask&lt;T&gt; has no task here, so awaiting it throws a
		/// NullReferenceException, where a default UniTask&lt;T&gt; in UniTask completes at once
		/// with default(T).
		/// </summary>
		public TaskAwaiter<T> GetAwaiter() => _task.GetAwaiter();
	}

	public static class UniTaskExtensions
	{
		public static UniTask<T> AsUniTask<T>(this Task<T> task) => new UniTask<T>(task);
	}
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
	public struct AsyncUniTaskMethodBuilder
	{
		private AsyncTaskMethodBuilder _builder;

		public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { _builder = AsyncTaskMethodBuilder.Create() };

		public UniTask Task => new UniTask(_builder.Task);

		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

		public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

		public void SetResult() => _builder.SetResult();

		public void SetException(Exception exception) => _builder.SetException(exception);

		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
	}

	public struct AsyncUniTaskMethodBuilder<T>
	{
		private AsyncTaskMethodBuilder<T> _builder;

		public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { _builder = AsyncTaskMethodBuilder<T>.Create() };

		public UniTask<T> Task => new UniTask<T>(_builder.Task);

		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

		public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

		public void SetResult(T result) => _builder.SetResult(result);

		public void SetException(Exception exception) => _builder.SetException(exception);

		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
	}
}
