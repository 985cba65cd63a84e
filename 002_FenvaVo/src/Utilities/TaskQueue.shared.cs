/*
 * Holds created but unstarted tasks in FIFO order. Enqueue wraps an action with a fresh
 * TaskParameter as its state. The parameter overloads of Dequeue and DequeueAndStart set that
 * parameter's Value before the task runs. The action then receives the TaskParameter object
 * itself, not the bare value. A single lock guards enqueue and dequeue. Every dequeue on an empty
 * queue throws InvalidOperationException from Queue.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenvaVo.Utilities
{
	public class TaskQueue
	{
		private Queue<Task> _queue = new Queue<Task>();
		private object _lock = new object();

		public bool IsEmpty
		{
			get { return _queue.Count == 0; }
		}

		public int Count
		{
			get { return _queue.Count; }
		}

		public Task Enqueue(Action<object> action)
		{
			// The task is created but not started; it runs only when a caller or DequeueAndStart
			// calls Start.
			var task = new Task(action, new TaskParameter() { Value = null });
			lock (_lock)
			{
				_queue.Enqueue(task);
			}

			return task;
		}

		public Task Dequeue()
		{
			Task task;
			lock (_lock)
			{
				task = _queue.Dequeue();
			}

			return task;
		}

		public Task Dequeue(object parameter)
		{
			Task task;
			lock (_lock)
			{
				task = _queue.Dequeue();
			}

			// Value is set before the caller starts the task, so the action reads it from its
			// TaskParameter argument.
			var taskParameter = (TaskParameter)task.AsyncState;
			taskParameter.Value = parameter;
			return task;
		}

		public Task DequeueAndStart()
		{
			Task task;
			lock (_lock)
			{
				task = _queue.Dequeue();
			}

			task.Start();
			return task;
		}

		public Task DequeueAndStart(object parameter)
		{
			Task task;
			lock (_lock)
			{
				task = _queue.Dequeue();
			}

			var taskParameter = (TaskParameter)task.AsyncState;
			// Value is assigned before Start, so the running action always sees the new parameter.
			taskParameter.Value = parameter;
			task.Start();
			return task;
		}
	}

	public class TaskParameter
	{
		public object Value { get; set; }
	}
}
