using System.Diagnostics;
using System.Threading;
using mirorio.util;

namespace mirorio.protocols
{
	/// <summary>
	/// Represents a thread class which processes a queue.
	/// </summary>
	public class WorkerThread
	{
		/// <summary>
		/// name of the processing thread
		/// </summary>
		private string name;
		/// <summary>
		/// reference to the queue where messages are taken from
		/// </summary>
		private IBlockingQueue<Message> source;
		/// <summary>
		/// reference to the queue where messages are put to
		/// </summary>
		private IBlockingQueue<Message> sink;
		/// <summary>
		/// a delegate method which is invoked for every message the thread takes from the queue
		/// </summary>
		private ProcessMessageDelegate msgDelegate;
		/// <summary>
		/// true, if the thread was stopped
		/// </summary>
		private bool stopped;
		/// <summary>
		/// true, if stopping the thread was finished
		/// </summary>
		private bool stoppingReceiverThreadFinished;

		public WorkerThread(string name, IBlockingQueue<Message> source, IBlockingQueue<Message> sink, ProcessMessageDelegate processMsg)
		{
			this.name = name;
			this.source = source;
			this.sink = sink;
			this.msgDelegate = processMsg;
		}

		/// <summary>
		/// Starts the processing thread.
		/// </summary>
		public void Start()
		{
			// The thread object is not kept. Stop relies on the stopped flag and the completion
			// signal, not on joining the thread.
			Thread procThread = new Thread(new ThreadStart(this.Run));
			procThread.Start();
		}

		/// <summary>
		/// Stops the processing thread.
		/// </summary>
		public void Stop()
		{
			// Setting the flag does not wake a thread blocked in Take. The loop ends only after
			// the next message is processed or when a queue is stopped, so Stop returns only then.
			stopped = true;
			WaitForStoppingFinished();
		}

		/// <summary>
		/// ThreadStart method.
		/// </summary>
		public void Run()
		{
			Debug.WriteLine("[WorkerThread#Run] [" + name + "] Started.");

			while(!stopped)
			{
				try
				{
					Debug.WriteLine("[WorkerThread#Run] [" + name + "] Taking message from source");
					Message msg = source.Take();
					
					Debug.WriteLine("[WorkerThread#Run] [" + name + "] Process message, msg ID: " + msg.ToString());
					// On false the message goes nowhere and the loop takes the next one.
					if(msgDelegate(msg) == true)
					{
						Debug.WriteLine("[WorkerThread#Run] [" + name + "] Put message to sink.");
						sink.Put(msg);
					}
					else
					{
						Debug.WriteLine("[WorkerThread#Run] [" + name + "] Message is not put to sink.");
					}
				}
				catch(BlockingQueueStoppedException)
				{
					// Either source.Take or sink.Put can throw this, so stopping either queue ends
					// the loop. The exception is not rethrown.
					stopped = true;
					Debug.WriteLine("[WorkerThread#Run] [" + name + "] Incoming queue of UDP protocol was stopped -> stop receiver thread.");
				}
			}
			// Runs on the worker thread after the loop and releases a caller blocked in Stop.
			StoppingFinished();
		}

		private void StoppingFinished()
		{
			lock(this)
			{
				stoppingReceiverThreadFinished = true;
				Monitor.Pulse(this);
				Debug.WriteLine("[WorkerThread#stoppingFinished] [" + name + "] Called.");
			}
		}

		private void WaitForStoppingFinished()
		{
			lock(this)
			{
				// The flag is checked before waiting, so a Pulse sent before Wait is entered is
				// not lost.
				while(!stoppingReceiverThreadFinished)
				{
					Debug.WriteLine("[WorkerThread#waitForStoppingFinished] [" + name + "] Waiting for finished stopping...");
					Monitor.Wait(this);
				}
				Debug.WriteLine("[WorkerThread#waitForStoppingFinished] [" + name + "] Stopping was finished.");
			}
		}
	}
}
