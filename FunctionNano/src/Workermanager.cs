/*
 * Runs a sequence of work items on a bounded set of BackgroundWorkers. StartExecution fills the
 * shared queue, then polls every 500 ms, adding at most one worker per poll while items remain and
 * fewer than maxWorkers are running. Each worker dequeues one item under a lock on the queue, runs
 * it, and removes itself from Workers when it completes. A non-immediate stop empties the queue,
 * so running items finish but no new ones start.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace FunctionNano
{
	internal class Workermanager
	{
		/// <summary>
		/// Locked on every add and remove, because completed workers remove themselves from it.
		/// </summary>
		private static readonly List<BackgroundWorker> Workers = new List<BackgroundWorker>();

		/// <summary>
		/// Replaced on each StartExecution call.
		/// </summary>
		private static Queue<IWorkerItem> WorkItems;

		private static void AddWorker()
		{
			var bw = new BackgroundWorker();

			// what to do in the background thread
			bw.DoWork += Worker_DoWork;
			// worker finished, remove it from the list
			bw.RunWorkerCompleted += Worker_RunWorkerCompleted;

			bw.WorkerSupportsCancellation = true;
			// The worker is added to the list before it starts, so the polling loop already counts
			// it.
			lock (Workers) Workers.Add(bw);
			bw.RunWorkerAsync();
		}

		//this event handler deals with the results of the
		//background operation.
		private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			ServiceInterface.WriteToLog("Worker finished");
			if (e.Cancelled)
				ServiceInterface.WriteToLog("It was cancelled.");

			if (e.Error != null)
				ServiceInterface.WriteToLog("An exception occurred.");

			lock (Workers) Workers.Remove((BackgroundWorker)sender);
		}

		internal static void StartExecution(int maxWorkers, IEnumerable<IWorkerItem> workToDo)
		{
			ServiceInterface.WriteToLog("Queueing WorkItems...");

			WorkItems = new Queue<IWorkerItem>();
			foreach (var item in workToDo)
			{
				WorkItems.Enqueue(item);
			}

			while (true)
			{
				if (MessageChannel.StopProcessingRequested && !MessageChannel.ImmediateStopRequested)
				{
					lock (WorkItems)
					{
						WorkItems.Clear();
					}
				}

				// One worker per pass means that with maxWorkers 4 the fourth worker starts about
				// 1.5 s after the first.
				if (WorkItems.Count > 0 && Workers.Count < maxWorkers)
				{
					AddWorker();
				}

				if (WorkItems.Count == 0 && Workers.Count == 0)
				{
					ServiceInterface.WriteToLog("All items done!");
					return;
				}
				Thread.Sleep(500);
			}
		}

		/// <summary>
		/// Each worker handles at most one item. It may find the queue already empty after a stop
		/// and end without doing anything.
		/// </summary>
		private static void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			//get next one...
			IWorkerItem todo = null;
			lock (WorkItems)
			{
				if (WorkItems.Count > 0)
				{
					todo = WorkItems.Dequeue();
					ServiceInterface.WriteToLog("Dequeued work item: " + todo);
				}
				if (WorkItems.Count == 0)
					ServiceInterface.WriteToLog("No more work available, wait.");
			}

			if (todo != null)
			{
				ServiceInterface.WriteToLog("Starting work.");
				try
				{
					todo.Start();
				}
				// ReSharper disable once CatchAllClause
				catch (System.Exception ex)
				{
					ServiceInterface.WriteToLog(ex.Message);
					// Rethrowing makes e.Error non-null, which the completed handler logs.
					throw;
				}
			}
		}
	}
}
