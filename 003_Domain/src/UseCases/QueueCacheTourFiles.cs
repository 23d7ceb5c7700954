/*
 * Runs tour caching jobs one at a time, in arrival order, and keeps a report per tour so callers
 * can watch progress or cancel. Enqueue returns the existing report for a tour that is already
 * queued or running. It starts the worker loop only when the queue was empty.
 */
namespace Domain.UseCases
{
	using UniRx.Async;
	using Entities;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using UniRx;

	public class QueueCacheTourFiles
	{
		private readonly CacheTourFiles cacheTourFiles;
		private readonly Queue<(CacheTourFilesParams, CachingReport)> queue = new Queue<(CacheTourFilesParams, CachingReport)>();
		private readonly Dictionary<int, CachingReport> reports = new Dictionary<int, CachingReport>();

		public QueueCacheTourFiles(CacheTourFiles cacheTourFiles)
		{
			this.cacheTourFiles = cacheTourFiles;
		}

		private static CachingReport CreatePendingReport()
		{
			return new CachingReport
			{
				Progress = new ReactiveProperty<int>(0),
				Cancellation = new CancellationTokenSource(),
				Status = new ReactiveProperty<CachingReport.CachingReportStatus>(CachingReport.CachingReportStatus.Pending)
			};
		}

		public CachingReport Enqueue(CacheTourFilesParams args)
		{
			var report = Get(args.TourId);

			if (report != null)
				return report;

			var pendingReport = CreatePendingReport();

			queue.Enqueue((args, pendingReport));
			reports.Add(args.TourId, pendingReport);

			// A count of one means this job was just added to an idle queue; otherwise the running
			// loop will reach it.
			if (queue.Count == 1)
				Start();

			return pendingReport;
		}

		public CachingReport Get(int tourId)
		{
			if (reports.ContainsKey(tourId))
				return reports[tourId];

			return null;
		}

		private async void Start()
		{
			while(queue.Any()) 
			{
				var head = queue.Peek();
				var args = head.Item1;
				var report = head.Item2;

				// A cancelled job is dropped without running. The head stays queued while its job
				// runs, which keeps Count above zero, so Enqueue never starts a second loop.
				if (report.Cancellation.IsCancellationRequested)
					reports.Remove(queue.Dequeue().Item1.TourId);
				else
				{
					await cacheTourFiles.Execute(args, report);
					// Removing the report after completion means a later Enqueue for the same tour
					// starts a fresh job.
					reports.Remove(queue.Dequeue().Item1.TourId);
				}
			}
		}
	}
}
