using System;
using System.Threading;
using NUnit.Framework;

namespace mirorio.util
{
	[TestFixture]
	public class TestBlockingQueueImpl: AbstractTest
	{
		private IBlockingQueue<int> queue;
		
		private Thread producerThread;
		private Thread consumerThread;
		private bool consumerInterrupted;
		private int elementCounter;

		public TestBlockingQueueImpl()
		{
		}

		#region General Test-Set-Up
		[SetUp]
		public void Init()
		{
			SetUp();
			
			consumerInterrupted = false;
			queue = new BlockingQueueImpl<Int32>("queue");
			
			System.Diagnostics.Debug.WriteLine("[TestBlockingQueueImpl#Init] Test set up.");
		}
		
		[TearDown]
		public void Clean()
		{
			TearDown();
			
			queue = null;
			System.Diagnostics.Debug.WriteLine("[TestBlockingQueueImpl#Init] Test torn down.");
		} 
		#endregion

		[Test]
		public void TestQueueing()
		{
			producerThread = new Thread(new ThreadStart(Produce));
			producerThread.IsBackground = true;
			consumerThread = new Thread(new ThreadStart(Consume));
			consumerThread.IsBackground = true;
			
			System.Diagnostics.Debug.WriteLine("[TestBlockingQueueImpl#TestQueueing] called.");
	
			// The consumer starts first, so it waits on an empty queue before the producer puts
			// anything in.
			consumerThread.Start();
			producerThread.Start();
			
			// Only the consumer is joined. It returns after taking 1000 elements.
			consumerThread.Join();
			
			Assert.IsNotNull(queue);
		}
		
		[Test]
		public void TestTakingWhenQueueWasStopped()
		{
			System.Diagnostics.Debug.WriteLine("[TestBlockingQueueImpl#TestTakingWhenQueueWasStopped] called.");

			consumerThread = new System.Threading.Thread(new System.Threading.ThreadStart(Consume));
			consumerThread.IsBackground = true;

			// put 50 elements into the queue..
			for (int i = 0; i < 50; i++)
			{
				queue.Put(i);
			}
			
			// ... and stop it..
			queue.Stop();
			
			// ... and let the elements be read..
			consumerThread.Start();
			
			// The consumer takes the 50 elements left from before Stop. Its 51st Take then throws,
			// and it signals.
			WaitForConsumerInterruption();
			
			// the count of the element counter should be the same as number of
			// elements put into the queue 
			Assert.AreEqual(50, elementCounter);

		}
		
		[Test]
		public void TestPuttingWhenQueueWasStopped()
		{
			System.Diagnostics.Debug.WriteLine("[TestBlockingQueueImpl#TestPuttingWhenQueueWasStopped] called.");

			// stopp the queue..
			queue.Stop();
			
			bool exceptionThrown = false;
			try
			{
				// .. and put elements in it!
				queue.Put(4);

			}
			catch (BlockingQueueStoppedException)
			{
				exceptionThrown = true;
			}
			
			Assert.AreEqual(true, exceptionThrown);
		}
		
		
		private void Produce()
		{
			for (int i = 0; i < 1000; i++)
			{
				queue.Put(i);
				Console.WriteLine("produce" + i);
			}
		}

		private void Consume()
		{
			elementCounter = 0;
		
			// This takes at most 1000 elements; a stopped, empty queue breaks out of the loop
			// early.
			for (int i = 0; i < 1000; i++)
			{
				try
				{
					queue.Take();
					elementCounter++;
					Console.WriteLine("consume" + i);
				}
				catch (BlockingQueueStoppedException)
				{
					ConsumerInterrupted();
					break;
				}
			}
		}
		
		/// <summary>
		/// A method which notifies the testcase waiting thread that the consumer
		/// thread was interrupted. This method is synchronized.
		/// </summary>
		private void ConsumerInterrupted()
		{
			lock (this)
			{
				// The flag is set under the lock before pulsing, so a waiter that arrives late
				// still sees it without needing a pulse.
				this.consumerInterrupted = true;
				System.Threading.Monitor.PulseAll(this);
			}
		}
		
		/// <summary>
		/// A method which waits until the consumer thread has been interrupted. This
		/// method is synchronized.
		/// </summary>
		private void WaitForConsumerInterruption()
		{
			lock (this)
			{
				// The wait loops on the flag, because a pulse sent before Wait is called is lost.
				while (!this.consumerInterrupted)
				{
					System.Threading.Monitor.Wait(this);
				}
			}
		}
	}
}
