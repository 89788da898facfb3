/*
 * Checks how AsyncTaskChain and AsyncTaskGroup order and report their subtasks, and how
 * DelayedCallController fires, repeats and cancels calls. All of them are stepped by Host.Frame or
 * Host.Advance. FailingTask fails inside StartTask itself, which gives the chain and the groups a
 * subtask that errors at once.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.AsyncTasks;
using Talrora.AsyncTasks;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Framework
{
	public class AsyncTaskTests : EngineTest
	{
		class FailingTask : AsyncTask
		{
			public override void StartTask()
			{
				// Set before Error() is called, so the error is already in place when it is
				// reported.
				AsyncTaskError = new AsyncTaskError("no luck", 7);
				Error();
			}
		}

		[Fact]
		public void AChainRunsItsTasksInTurnOverTheFrames()
		{
			var first = new WaitForEndOfNFramesAsyncTask(2);
			var second = new WaitForEndOfNFramesAsyncTask(3);
			var chain = new AsyncTaskChain(first, second);
			var done = new List<IAsyncTask>();
			first.TaskCompleted += t => done.Add(t);
			chain.TaskCompleted += t => done.Add(t);

			chain.StartTask();
			Host.Frame();
			Host.Frame();
			// After two frames only the two-frame first task is done. The second task needs three
			// more frames, so the chain completes on frame five.
			Assert.Equal(new IAsyncTask[] { first }, done);

			for (int i = 0; i < 3; i++) Host.Frame();
			Assert.Equal(new IAsyncTask[] { first, chain }, done);
		}

		[Fact]
		public void AChainStopsAtItsFirstFailedTask()
		{
			var failing = new FailingTask();
			var never = new WaitForEndOfNFramesAsyncTask(1);
			var chain = new AsyncTaskChain(failing, never);
			bool failed = false, completed = false, neverRan = true;
			chain.TaskError += t => failed = true;
			chain.TaskCompleted += t => completed = true;
			never.TaskCompleted += t => neverRan = false;

			chain.StartTask();
			Host.Advance(0.5f);

			Assert.True(failed);
			Assert.False(completed);
			Assert.True(neverRan);
			Assert.Same(failing, chain.FirstFailedTask);
		}

		[Fact]
		public void AGroupCompletesWhenAllItsTasksDoAndFailsOnAnyByDefault()
		{
			var ok = new AsyncTaskGroup(new WaitForEndOfNFramesAsyncTask(1), new WaitForEndOfNFramesAsyncTask(4));
			var bad = new AsyncTaskGroup(new WaitForEndOfNFramesAsyncTask(1), new FailingTask());
			var tolerant = new AsyncTaskGroup(new WaitForEndOfNFramesAsyncTask(1), new FailingTask());
			tolerant.SubtaskFailureBehavior = AsyncTaskGroup.FailureBehavior.Never;
			var results = new Dictionary<IAsyncTask, string>();
			foreach (var g in new[] { ok, bad, tolerant })
			{
				g.TaskCompleted += t => results[t] = "completed";
				g.TaskError += t => results[t] = "failed";
				g.StartTask();
			}

			// Three frames finish the one-frame tasks but not the four-frame one, so ok is still
			// pending here. The fourth frame completes it.
			for (int i = 0; i < 3; i++) Host.Frame();
			Assert.False(results.ContainsKey(ok));
			Host.Frame();

			Assert.Equal("completed", results[ok]);
			Assert.Equal("failed", results[bad]);
			// With FailureBehavior.Never, the failing subtask does not fail the group, which
			// completes once its other task does.
			Assert.Equal("completed", results[tolerant]);
		}

		[Fact]
		public void DelayedCallsFireOnTheFrameLoopAndCanBeCancelled()
		{
			int delayed = 0, repeated = 0, cancelled = 0;
			Action repeat = () => repeated++;
			Action cancel = () => cancelled++;
			DelayedCallController.DelayCall(1f, () => delayed++);
			DelayedCallController.DelayCall(0.5f, repeat, true);
			DelayedCallController.DelayCall(0.5f, cancel);
			// Cancelling with the same delegate instance removes the pending call, so cancel never
			// runs.
			DelayedCallController.CancelCall(cancel);

			// 0.9 seconds falls short of the 1-second delay. By 2.1 seconds the repeating
			// 0.5-second call has fired four times (at 0.5, 1.0, 1.5 and 2.0), and it is then
			// cancelled before the last 2 seconds.
			Host.Advance(0.9f);
			Assert.Equal(0, delayed);
			Host.Advance(1.2f);
			DelayedCallController.CancelCall(repeat);
			Host.Advance(2f);

			Assert.Equal(1, delayed);
			Assert.Equal(4, repeated);
			Assert.Equal(0, cancelled);
		}
	}
}
