/*
 * Checks IdleTimer and CustomTimer against real X input and wall-clock sleeps. xUnit builds a
 * fresh instance for each test, so the constructor's input and event counters start clean and
 * Dispose stops that test's timer. Each test sleeps in steps sized against the 300 ms interval,
 * then asserts event counts or idle-time ranges. Counters use Interlocked because the Ticker tests
 * show events arrive on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Xunit;

// The X server's idle time is one for the whole display, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalraRio
{
	/// <summary>
	/// Each test starts just after input, with an IdleTimer of SystemInterval 300 ms that counts
	/// its SystemIdle and SystemResume events.
	/// </summary>
	public class IdleTimerTests : IDisposable
	{
		IdleTimer m_Timer = new IdleTimer(300);
		int m_Idle;
		int m_Resume;

		public IdleTimerTests()
		{
			// Input comes first so display idle time starts near zero;
			// SystemIdleTimeRestartsOnInputAndGrows asserts 0 to 100 ms right away.
			Input();
			m_Timer.SystemIdle += delegate { Interlocked.Increment(ref m_Idle); };
			m_Timer.SystemResume += delegate { Interlocked.Increment(ref m_Resume); };
		}

		public void Dispose()
		{
			m_Timer.Dispose();
		}

		static void Input()
		{
			// A one-pixel pointer move counts as input, and WaitForExit makes sure it has happened
			// before the test goes on.
			using (Process xdotool = Process.Start("xdotool", "mousemove_relative 1 1"))
				xdotool.WaitForExit();
		}

		[Fact]
		public void SystemIdleFiresOnceAfterSystemInterval()
		{
			m_Timer.Enabled = true;
			Thread.Sleep(200);
			Assert.Equal(0, m_Idle);
			// By now 1000 ms have passed, more than three intervals, yet the count must stay 1:
			// one idle stretch gives one SystemIdle.
			Thread.Sleep(800);
			Assert.Equal(1, m_Idle);
		}

		[Fact]
		public void FirstInputAfterSystemIdleRaisesSystemResumeOnce()
		{
			m_Timer.Enabled = true;
			Thread.Sleep(600);
			Assert.Equal(0, m_Resume);
			Input();
			Thread.Sleep(100);
			// This second input, 100 ms after the first, must not raise a second SystemResume.
			Input();
			Thread.Sleep(100);
			Assert.Equal(1, m_Idle);
			Assert.Equal(1, m_Resume);
		}

		[Fact]
		public void SystemIdleTimeRestartsOnInputAndGrows()
		{
			Assert.InRange(IdleTimer.GetSystemIdleTime(), 0, 100);
			Thread.Sleep(300);
			Assert.InRange(IdleTimer.GetSystemIdleTime(), 300, 600);
		}

		[Fact]
		public void RelativeIdleTimeCountsFromEnableResetAndNewInterval()
		{
			// Display idle is about 300 ms here, yet the relative time must read near zero once
			// the timer is enabled.
			Thread.Sleep(300);
			m_Timer.Enabled = true;
			Assert.InRange(m_Timer.GetRelativeSystemIdleTime(), 0, 100);
			Thread.Sleep(300);
			m_Timer.ResetSystemIdleTime();
			Assert.InRange(m_Timer.GetRelativeSystemIdleTime(), 0, 100);
			Thread.Sleep(300);
			m_Timer.SystemInterval = 1000;
			Assert.InRange(m_Timer.GetRelativeSystemIdleTime(), 0, 100);
			Thread.Sleep(300);
			Input();
			Assert.InRange(m_Timer.GetRelativeSystemIdleTime(), 0, 100);
		}

		[Fact]
		public void DisabledStoppedAndContainedTimersRaiseNoEvent()
		{
			m_Timer.Enabled = true;
			Thread.Sleep(100);
			m_Timer.Enabled = false;
			// Each of the three ways of stopping a timer shares m_Idle, so an event from any one
			// fails the assertion.
			IdleTimer stopped = new IdleTimer(300);
			stopped.SystemIdle += delegate { Interlocked.Increment(ref m_Idle); };
			stopped.Enabled = true;
			Thread.Sleep(100);
			stopped.Stop();
			Container container = new Container();
			IdleTimer contained = new IdleTimer(container);
			contained.SystemInterval = 300;
			contained.SystemIdle += delegate { Interlocked.Increment(ref m_Idle); };
			contained.Enabled = true;
			Thread.Sleep(100);
			container.Dispose();
			Thread.Sleep(600);
			Assert.Equal(0, m_Idle);
		}

		[Fact]
		public void PauseHoldsEventsAndResumeLetsThemGoOn()
		{
			m_Timer.Enabled = true;
			Thread.Sleep(100);
			m_Timer.Pause();
			// 100 plus 600 ms passes the interval while paused; Resume must then let the held
			// event fire within 100 ms.
			Thread.Sleep(600);
			Assert.Equal(0, m_Idle);
			m_Timer.Resume();
			Thread.Sleep(100);
			Assert.Equal(1, m_Idle);
		}

		class Ticker : CustomTimer
		{
			public List<int> TickThreads = new List<int>();
			public int StoppedCount;

			public Ticker() : base(50)
			{
				// The lock is needed because ticks arrive off the test thread and List is not
				// thread-safe.
				Tick += delegate { lock (TickThreads) TickThreads.Add(Thread.CurrentThread.ManagedThreadId); };
				Stopped += delegate { Interlocked.Increment(ref StoppedCount); };
			}
		}

		[Fact]
		public void SubclassTicksEveryIntervalOnAWorkerAndStopsOnce()
		{
			Ticker ticker = new Ticker();
			ticker.Start();
			Thread.Sleep(1000);
			ticker.Pause();
			Thread.Sleep(200);
			ticker.Stop();
			Thread.Sleep(200);
			// 1000 ms at 50 gives at most 20 ticks; 10 allows for late scheduling.
			Assert.InRange(ticker.TickThreads.Count, 10, 20);
			Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, ticker.TickThreads);
			Assert.Single(new HashSet<int>(ticker.TickThreads));
			Assert.Equal(1, ticker.StoppedCount);
			Ticker disposed = new Ticker();
			disposed.Start();
			Thread.Sleep(100);
			disposed.Pause();
			// Disposing a paused ticker must still raise Stopped exactly once.
			disposed.Dispose();
			Thread.Sleep(200);
			Assert.Equal(1, disposed.StoppedCount);
		}

		[Fact]
		public void ReenablingWithinAnIntervalLeavesOneWorkerTicking()
		{
			Ticker ticker = new Ticker();
			ticker.Enabled = true;
			ticker.Enabled = false;
			// Toggling Enabled quickly must not leave a second worker, which would show as two
			// thread ids.
			ticker.Enabled = true;
			Thread.Sleep(1000);
			ticker.Stop();
			Assert.InRange(ticker.TickThreads.Count, 10, 20);
			Assert.Single(new HashSet<int>(ticker.TickThreads));
		}
	}
}
