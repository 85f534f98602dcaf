/*
 * Runs queued delegate calls one at a time, in FIFO order, on a single background thread.
 * AddWorkerTask appends to a singly linked list under a lock on the thread object, and pulses the
 * thread when the list was empty. ThreadProc waits on the same lock, dequeues through GetNextTask
 * and invokes outside the lock. The duplicate policy decides what happens when the new task
 * matches a queued one: both are kept, the queued one is removed, or the new one is dropped.
 */
using System;
using System.Threading;

namespace SharpReader.Util {
	/// <summary>
	/// How tasks that duplicate an already queued task are handled.
	/// </summary>
	public enum DuplicateTaskHandling {
		All = 0,
		LatestOnly = 1,
		NewestOnly = 2
	}

	/// <summary>
	/// Summary description for Worker.
	/// </summary>
	public class Worker	{
		private WorkerTaskListElem _firstTask = null;
		private WorkerTaskListElem _lastTask = null;
		public DuplicateTaskHandling _duplicateTaskHandling;
		private Thread _workerThread;

		public Worker(DuplicateTaskHandling duplicateTaskHandling, ThreadPriority threadPriority) {
			_duplicateTaskHandling = duplicateTaskHandling;
			_workerThread = new Thread(new ThreadStart(ThreadProc));
			_workerThread.IsBackground = true;
			_workerThread.Priority = threadPriority;
			_workerThread.Start();
		}

		private void ThreadProc() {
			WorkerTaskListElem task;
			while (true) {
				lock (_workerThread) {
					// Re-checks after every wake. GetNextTask runs under the lock because it
					// changes the list that AddWorkerTask also changes.
					while ((task = GetNextTask()) == null)
						Monitor.Wait(_workerThread);
				}
				
				// Invoked outside the lock, so AddWorkerTask can queue more work while this task
				// runs.
				InvokeDelegate(task.Delegate, task.Arguments);
			}
		}
		
		public ThreadPriority ThreadPriority {
			get {return _workerThread.Priority;}
			set {_workerThread.Priority = value;}
		}
		
		protected virtual void InvokeDelegate(Delegate aDelegate, object[] args) {
			aDelegate.DynamicInvoke(args);
		}
		
		private WorkerTaskListElem GetNextTask() {
			if (_firstTask == null)
				return null;

			WorkerTaskListElem task = _firstTask;
			_firstTask = _firstTask.Next;
			if (_firstTask == null)
				_lastTask = null;

			return task;
		}

		public void AddWorkerTask(Delegate aDelegate, params object[] args) {
			lock (_workerThread) {

				// Check for duplicate handling.
				if (_duplicateTaskHandling != DuplicateTaskHandling.All) {
					WorkerTaskListElem prev = null, cur;
					
					for (cur = _firstTask; cur != null; cur = cur.Next) {
						if (cur.Delegate == aDelegate && args.Length == cur.Arguments.Length)	{
						
							bool equal = true;
															
							// The arguments are compared as object references, so two separately
							// boxed 5s count as different and the tasks are not duplicates. The
							// delegates above are compared by Delegate equality, meaning the same
							// method and target.
							for (int i = 0; i < args.Length; i++)
								if (args[i] != cur.Arguments[i])
									equal = false;
							
							if (equal) {
								// LatestOnly unlinks the matching queued task, adjusting head and
								// tail, and then falls through to append the new one; for example,
								// queue A,B plus a new A becomes B,A.
								if (_duplicateTaskHandling == DuplicateTaskHandling.LatestOnly) {
									if (prev == null) {
										_firstTask = cur.Next;
										if (_firstTask == null)
											_lastTask = null;
									} else {
										prev.Next = cur.Next;
										if (cur == _lastTask)
											_lastTask = prev;
									}
								} else if (_duplicateTaskHandling == DuplicateTaskHandling.NewestOnly) {
									// NewestOnly keeps the queued copy and discards the new call
									// entirely.
									return;
								}
							}
						}

						prev = cur;
					}
				}
			
				// Pulses only when the list was empty, because a non-empty list means the thread
				// is running a task or will find this one on its next check.
				bool wasIdle = (_firstTask == null);
				WorkerTaskListElem newTask = new WorkerTaskListElem(aDelegate, args);
				if (_firstTask == null)
					_firstTask = _lastTask = newTask;
				else {
					_lastTask.Next = newTask;
					_lastTask = newTask;
				}

				if (wasIdle)
					Monitor.Pulse(_workerThread);				
			}
		}
	}

	/// <summary>
	/// One queue node. Next is the task queued after it, and is null at the tail.
	/// </summary>
	internal class WorkerTaskListElem {
		public Delegate Delegate;
		public object[] Arguments;
		public WorkerTaskListElem Next;

		public WorkerTaskListElem(Delegate aDelegate, params object[] args) {
			Delegate = aDelegate;
			Arguments = args;
		}
	}
}
