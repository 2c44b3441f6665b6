/*
 * Forwards task running, blocking runs, thread creation, waiting and delayed checkers to a type
 * named "Thread". Generic methods hand their type argument to the base Invoke, which closes the
 * found generic method over it before calling.
 */
using System;
using IMoto;
using System.Threading;

namespace TorneTo
{
	public class ThreadWrapper : Wrapper, IThread
	{
		private string TAG  { get { return GetType().FullName; } }

		public ThreadWrapper() : base()
		{
			DefaultAssemblyName = "motoutil";
			WrappedTypeName = "Thread";
			IsStatic = true;
		}

		public void Run(ThreadStart task)
		{
			Invoke("Run", task);
		}
		public void Run(ThreadStart task, bool setSta)
		{
			Invoke("Run", task, setSta);
		}

		public void Run<ReturnValue>(Func<ReturnValue> task, Action<ReturnValue> callback)
		{
			// typeof(ReturnValue) makes the base call MakeGenericMethod with this one type, so the
			// target Run must be a generic method definition with a single type parameter; the
			// delegates go across as the caller built them.
			Invoke("Run", new object[] { task, callback }, typeof(ReturnValue) );
		}
		public void Run<ReturnValue>(Func<ReturnValue> task, Action<ReturnValue> callback, bool setSta)
		{
			Invoke("Run", new object[] { task, callback, setSta }, typeof(ReturnValue) );
		}
		public ReturnValue RunAndWait<ReturnValue>(Func<ReturnValue> task)
		{
			return (ReturnValue)Invoke("RunAndWait", new object[] { task }, typeof(ReturnValue) );
		}
		public ReturnValue RunAndWait<ReturnValue>(Func<ReturnValue> task, bool setSta)
		{
			return (ReturnValue)Invoke("RunAndWait", new object[] { task, setSta }, typeof(ReturnValue) );
		}
		public Thread RunThread(ThreadStart task)
		{
			return (Thread)Invoke("RunThread", task);
		}
		public Thread RunThread(ThreadStart task, bool setSta)
		{
			return (Thread)Invoke("RunThread", task, setSta);
		}

		public void Wait( TimeSpan waitTime )
		{
			Invoke("Wait", waitTime );
		}
		public bool Wait( TimeSpan waitTime, Checker<bool> returnIfTrue )
		{
			return (bool)Invoke("Wait", waitTime, returnIfTrue );
		}
		public ReturnType Wait<ReturnType>( TimeSpan waitTime, Checker<ReturnType> checker, ReturnType valueToWaitFor )
		{
			return (ReturnType)Invoke("Wait", new object[] {waitTime, checker, valueToWaitFor}, typeof(ReturnType) ); 
		}
		public Checker<ReturnType> AddDelay<ReturnType>( Checker<ReturnType> checker, ReturnType valueToWaitFor, TimeSpan delay )
		{
			// The returned object is cast to the checker type closed over ReturnType, the same
			// type argument passed for the generic call.
			return (Checker<ReturnType>)Invoke("AddDelay", new object[] { checker, valueToWaitFor, delay }, typeof(ReturnType) ); 
		}
	}
}
