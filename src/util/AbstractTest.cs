using System;
using System.Diagnostics;
using System.Threading;
using NUnit.Framework;

namespace mirorio
{
	/// <summary>
	/// This class serves as a base class for all test classes in the test case.
	/// There are set up and tear down method defined based on NUnit attributes. 
	/// Additionally, a Debug.Trace listener is set up to ensure that the output
	/// of the test case is also printed to the console.
	/// </summary>
	[TestFixture]
	public class AbstractTest
	{
		public AbstractTest()
		{
		}
		
		[SetUp]
		protected void SetUp()
		{
			Debug.Listeners.Add(new TextWriterTraceListener(Console.Out));
			Debug.WriteLine("[AbstractTest#SetUp] Setting up the test.");
		}

		[TearDown]
		protected void TearDown()
		{
			Debug.WriteLine("[AbstractTest#TearDown] Tearing down the test.");
		}		

		/// <summary>
		/// Waits until the condition holds, ten seconds at the most.
		/// </summary>
		/// <param name="condition">The condition to wait for.</param>
		/// <returns>True, if the condition held in time.</returns>
		protected static bool WaitUntil(Func<bool> condition)
		{
			// Polls every 50 ms for up to 10 seconds, which is about 200 checks.
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!condition() && DateTime.Now < end)
			{
				Thread.Sleep(50);
			}
			// The condition is checked once more, so one that turns true right at the deadline
			// still counts.
			return condition();
		}
	}
}
