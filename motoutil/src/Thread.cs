using System;
using System.Reflection;
using System.Threading;
using IMoto;

namespace Moto
{
	/// <summary>
	/// Background work and waiting. ThreadWrapper picks a member by name and argument count, so
	/// there is one Run, RunAndWait and RunThread for each count: Run(task), Run(task, setSta) and
	/// Run(task, callback, setSta).
	/// </summary>
	public class Thread
	{
		private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(100);

		public static void Run(ThreadStart task)
		{
			RunThread(task, false);
		}

		public static void Run(ThreadStart task, bool setSta)
		{
			RunThread(task, setSta);
		}

		/// <summary>
		/// Runs the task in the background and hands its result to the callback there.
		/// </summary>
		public static void Run<ReturnValue>(Func<ReturnValue> task, Action<ReturnValue> callback, bool setSta)
		{
			RunThread(() => callback(task()), setSta);
		}

		public static ReturnValue RunAndWait<ReturnValue>(Func<ReturnValue> task)
		{
			return RunAndWait(task, false);
		}

		/// <summary>
		/// Runs the task on its own thread and waits for its result; its exception is thrown here.
		/// </summary>
		public static ReturnValue RunAndWait<ReturnValue>(Func<ReturnValue> task, bool setSta)
		{
			ReturnValue result = default(ReturnValue);
			Exception error = null;
			RunThread(() =>
			{
				try
				{
					result = task();
				}
				catch (Exception e)
				{
					error = e;
				}
			}, setSta).Join();
			if (error != null)
			{
				throw new TargetInvocationException(error);
			}
			return result;
		}

		public static System.Threading.Thread RunThread(ThreadStart task)
		{
			return RunThread(task, false);
		}

		/// <summary>
		/// Starts the task on a new background thread (single-threaded apartment if asked, as
		/// dialogs need) and returns the thread.
		/// </summary>
		public static System.Threading.Thread RunThread(ThreadStart task, bool setSta)
		{
			System.Threading.Thread thread = new System.Threading.Thread(task) { IsBackground = true };
			if (setSta)
			{
				thread.SetApartmentState(ApartmentState.STA);
			}
			thread.Start();
			return thread;
		}

		public static void Wait(TimeSpan waitTime)
		{
			System.Threading.Thread.Sleep(waitTime);
		}

		/// <summary>
		/// Polls the checker until it returns true or the time is up; its last answer.
		/// </summary>
		public static bool Wait(TimeSpan waitTime, Checker<bool> returnIfTrue)
		{
			return Wait(waitTime, returnIfTrue, true);
		}

		/// <summary>
		/// Polls the checker until it returns the value waited for or the time is up; returns its
		/// last answer.
		/// </summary>
		public static ReturnType Wait<ReturnType>(TimeSpan waitTime, Checker<ReturnType> checker, ReturnType valueToWaitFor)
		{
			DateTime end = DateTime.UtcNow + waitTime;
			ReturnType value = checker();
			while (!Equals(value, valueToWaitFor) && DateTime.UtcNow < end)
			{
				System.Threading.Thread.Sleep(PollInterval);
				value = checker();
			}
			return value;
		}

		/// <summary>
		/// A checker that, once the value waited for comes, waits the delay more before answering.
		/// </summary>
		public static Checker<ReturnType> AddDelay<ReturnType>(Checker<ReturnType> checker, ReturnType valueToWaitFor, TimeSpan delay)
		{
			return () =>
			{
				ReturnType value = checker();
				if (Equals(value, valueToWaitFor))
				{
					System.Threading.Thread.Sleep(delay);
				}
				return value;
			};
		}
	}
}
