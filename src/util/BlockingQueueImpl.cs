using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace mirorio.util
{
	/// <summary>
	/// A queue which blocks on taking when queue is empty.
	/// </summary>
	public class BlockingQueueImpl<T> : IBlockingQueue<T>
	{
		private string name;
	
		/// <summary>
		/// The actual queue.
		/// </summary>
		private Queue<T> queue;
		
		/// <summary>
		/// The synchronization object.
		/// </summary>
		private object semaphore;
		
		/// <summary>
		/// The stop flag.
		/// </summary>
		private bool stopped;

		/// <summary>
		/// Creates a blocking queue.
		/// </summary>
		/// <param name="name">The name of the queue.</param>
		public BlockingQueueImpl(string name)
		{
			this.name = name;
			// A private lock object means outside code that locks the queue instance cannot block
			// it.
			this.semaphore = new object();
			queue = new Queue<T>();
			this.stopped = false;
		}

		/// <summary>
		/// Puts an element into the queue.
		/// </summary>
		/// <param name="element">The element to put into the queue.</param>
		public void Put(T element)
		{
			Debug.WriteLine("[BlockingQueueImpl#Put] [" + name + "] Called.");
	
			
			try
			{
				// get monitor
				Monitor.Enter(semaphore);

				// check if there was a call to #stop
				if (!this.stopped)
				{
					// put element into queue
					queue.Enqueue(element);
					// notify waiting threads
					Monitor.PulseAll(semaphore);
				}
				else
				{
					// Elements put before Stop can still be taken; only new ones are refused.
					throw new BlockingQueueStoppedException("Queue was stopped.");
				}
			}
			finally
			{
				// leave monitor
				Monitor.Exit(semaphore);
			}
		}

		/// <summary>
		/// Takes an element out of the queue and blocks, if the queue is empty.
		/// </summary>
		/// <returns>The first element of the queue.</returns>
		public T Take()
		{
			Debug.WriteLine("[BlockingQueueImpl#Take] [" + name + "] Called.");
			// get monitor
			Monitor.Enter(semaphore);
			
			// Elements left at Stop are still returned, and Take throws only when the queue is
			// stopped and empty. The loop rechecks because PulseAll wakes every taker but each
			// element goes to only one.
			try
			{
				// wait until queue has at least one element
				while (queue.Count == 0)
				{
					// the "stop" check has to be in the "wait"-loop. otherwise a thread waiting
					// on the monitor would not notice the stop. Stop() sets the flag and fires
					// a pulse, so if the queue is empty the loop checks the flag and throws
					// the exception.
					if (this.stopped)
					{
						throw new BlockingQueueStoppedException("Queue was stopped");
					}
					
					// wait on monitor
					Monitor.Wait(semaphore);
				}
				
				// take element out
				T element = queue.Dequeue();
				
				// return it
				return element;
			}
			finally
			{
				// leave monitor
				Monitor.Exit(semaphore);
			}
		}

		/// <summary>
		/// Returns the size of the queue.
		/// </summary>
		/// <returns>The size of the queue, i.e. the amount of elements it contains.</returns>
		public int Size()
		{
			Debug.WriteLine("[BlockingQueueImpl#Size] [" + name + "] Called.");
			// get monitor
			Monitor.Enter(semaphore);
			
			// The count can change as soon as the lock is released.
			try
			{
				// return Queue size
				return queue.Count;
			}
			finally
			{
				// leave monitor
				Monitor.Exit(semaphore);
			}
		}

		/// <summary>
		/// Stops the queue.
		/// 
		/// After stopping the queue, threads waiting in the #take method
		/// will be unblocked, and such called threads or ones which will
		/// call the #put method in the other time, will receive a 
		/// BlockingQueueStoppedException.
		/// </summary>
		public void Stop()
		{
			// PulseAll is used instead of Pulse so that every blocked taker wakes up and throws.
			Debug.WriteLine("[BlockingQueueImpl#Stop] [" + name + "] Called.");
			// get monitor
			Monitor.Enter(semaphore);
			
			// set flag
			this.stopped = true;
			// notify all waiting threads
			Monitor.PulseAll(semaphore);
			
			// leave monitor
			Monitor.Exit(semaphore);
		}
	}
}
