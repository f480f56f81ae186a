using System.Threading;
using System.Diagnostics;
using mirorio.util;

namespace mirorio.protocols.membership
{
	/// <summary>
	/// Summary description for Sender.
	/// </summary>
	internal class Sender
	{

		private ProtocolInitializer protInit;

		/// <summary>
		/// standard flag indicating if the sender was terminated
		/// </summary>
		private bool stopped;
		/// <summary>
		/// thread which runs sender loop
		/// </summary>
		private Thread senderThread;
		/// <summary>
		/// TCP sender object
		/// </summary>
		private TcpSender tcpSender;
		/// <summary>
		/// mutlicast sender object
		/// </summary>
		private MulticastSender multicastSender;
		/// <summary>
		/// a queue where messages arrive
		/// </summary>
		private IBlockingQueue<Message> incomingQueue;
		/// <summary>
		/// a queue where messages wait to be sent
		/// </summary>
		private IBlockingQueue<Message> outgoingQueue;
		/// <summary>
		/// map containing all group members sorted by ascending msg counters
		/// </summary>
		private GroupMemberInfoMap gmInfoMap;
		/// <summary>
		/// Monitor used by Stop to wait until the sender loop has finished.
		/// </summary>
		private object semaphore;

		public Sender(ProtocolInitializer protInit, GroupMemberInfoMap gmInfoMap, IBlockingQueue<Message> incomingQueue, IBlockingQueue<Message> outgoingQueue)
		{
			this.semaphore = new object();
			this.tcpSender = new TcpSender(protInit.MemberName);
			this.multicastSender = new MulticastSender(protInit.MemberName, protInit.GroupAddress, protInit.GroupPort);
			// The thread is created here, so Start may be called only once; a second Thread.Start
			// throws ThreadStateException.
			this.senderThread = new Thread(new ThreadStart(Run));
			this.incomingQueue = incomingQueue;
			this.outgoingQueue = outgoingQueue;
			this.gmInfoMap = gmInfoMap;
			this.protInit = protInit;

			Debug.WriteLine("[Sender#constructor] " + protInit.MemberName + ": Sender object created.");
		}

		public void Start()
		{
			senderThread.Start();
			Debug.WriteLine("[Sender#Start] " + protInit.MemberName + ": Sender started.");
		}

		public void Stop()
		{
			lock(semaphore)
			{
				// Stop does not end the loop itself. It blocks until Run has left its loop, which
				// happens only when the outgoing queue is stopped.
				while(stopped == false)
				{
					Monitor.Wait(semaphore);
				}
			}
			Debug.WriteLine("[Sender#Stop] " + protInit.MemberName + ": Sender stopped.");
		}

		/// <summary>
		/// Thread's body.
		/// </summary>
		public void Run() 
		{
			// Only a BlockingQueueStoppedException from Take leaves this loop; an exception from
			// either sender propagates out of Run.
			while(true)
			{
				Message msg = null;
				try
				{
					Debug.WriteLine("[Sender#run] " + protInit.MemberName + ": Taking message from outgoing queue...");
					msg = outgoingQueue.Take();
					Debug.WriteLine("[Sender#Run] " + protInit.MemberName + ": Message taken from outgoing queue, msg: " + msg.ToString());
				}
				catch(BlockingQueueStoppedException)
				{
					Debug.WriteLine("[Sender#Run] " + protInit.MemberName + ": Outgoing queue was stopped, break...");
					break;
				}
                
				// if its a Join/Leave message, send via multicast communication
				if(msg.GetType() == Message.MessageType.JOIN || msg.GetType() == Message.MessageType.LEAVE)
				{
					Debug.WriteLine("[Sender#Run] " + protInit.MemberName + ": Message is of type JOIN/LEAVE, multicast...");
					multicastSender.Send(msg);
				}
				else  // not of type Join/Leave, send via TCP
				{
					Debug.WriteLine("[Sender#Run] " + protInit.MemberName + ": Message is NOT of type JOIN/LEAVE, send via TCP...");
					
					// Holding the map lock keeps other code that locks the map from changing the
					// member list while the message goes out over TCP.
					lock(gmInfoMap)
					{
							tcpSender.Send(msg, this.gmInfoMap.GetGroupMemberInfos());
						} // lock map
				} // else
			} // while

			// The multicast sender is stopped before waiting Stop callers are released.
			multicastSender.Stop();
			finished();
		} // method run

		private void finished()
		{
			lock(semaphore)
			{
				stopped = true;
				// PulseAll so that every thread waiting in Stop returns, not just one.
				Monitor.PulseAll(semaphore);
			}
		}
	}
}
