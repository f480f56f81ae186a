using mirorio;
using mirorio.util;
using System.Diagnostics;
using System.Net;
using System.Threading;


namespace mirorio.protocols.membership
{
	/// <summary>
	/// The Sender class implements a thread which polls the (outgoing) queue attached to it for messages about
	/// to be sent to the group. The waiting on the queue is performed in a loop until it is stopped.
	/// </summary>
	internal class Sender
	{
		private string memberName;

		private IPAddress groupAddress;
		private int groupPort;
		private int timeToLive;

		private TcpSender tcpSender;
		private IBlockingQueue<Message> outgoingQueue;
		/// <summary>
		/// The thread is created once in the constructor, so Start can be called only once.
		/// </summary>
		private Thread t;
		private bool stopped;

		private GroupMemberInfoMap gmInfos;
		
		internal Sender(ProtocolInitializer protocolInit, IBlockingQueue<Message> outgoingQueue, GroupMemberInfoMap gmInfos)
		{
			this.groupAddress = IPAddress.Parse(protocolInit.GroupAddress);
			this.groupPort = protocolInit.GroupPort;
			
			this.timeToLive = 1; 
		
			// create tcp sender
			this.tcpSender = new TcpSender(protocolInit.MemberName);
			this.memberName  = protocolInit.MemberName;
			
			this.gmInfos = gmInfos;
			this.outgoingQueue = outgoingQueue;
			this.t = new Thread(new ThreadStart(Send));
			// As a background thread, an undrained queue does not keep the process alive.
			t.IsBackground = true;
			
			Debug.WriteLine("[Sender#constructor] " + memberName + ": sender object created.");
		}
		

		/// <summary>
		/// Starts the sender in another thread.
		/// </summary>
		internal void Start()
		{
			this.t.Start();
			
			Debug.WriteLine("[Sender#Start] " + memberName + ": Sender thread started");
		}
		
		private bool isStopped()
		{
			bool retVal;
		 	lock(this)
		 	{
		 		retVal = this.stopped;
		 	}
		 	
		 	return retVal;
		}

		/// <summary>
		/// Stops the sender.
		/// </summary>
		internal void Stop()
		{
			// stop sending..
			lock(this)
			{
				// The flag alone cannot end a thread that is blocked in Take. Abort raises
				// ThreadAbortException in that thread, which also interrupts a send in progress.
				this.stopped = true;
			}
			
			// stop the thread..
			this.t.Abort();
			
			Debug.WriteLine("[Sender#Stop] " + memberName + ": Sender thread stopped.");
		}
	
		/// <summary>
		/// Loop which continously waits for messages on the attached queue, encapsulates it and sends it over
		/// the network.
		/// </summary>
		private void Send()
		{
			// loop until the sender is stopped
			while(isStopped() == false)
			{
				// Take blocks while the queue is empty, so the stop flag is only seen after a
				// message arrives.
				Debug.WriteLine("[Sender#Send] Waiting for element on outgoingQueue..");
				
				// take from queue
				Message msg = this.outgoingQueue.Take();
				
				Debug.WriteLine("[Sender#Send] " + memberName + ": Sending...");			
				// Exceptions from handling are not caught here and end the thread.
				handleMessage(msg);
				
				// The one-second pause after each message limits sending to about one message per
				// second. A burst of ten queued messages takes about ten seconds.
				Thread.Sleep(1000);
			}
		}
		
		/// <summary>
		/// Handles all different message types (JOIN, LEAVE, APP, ALIVE).
		/// </summary>
		/// <param name="msg">The message to handle.</param>
		private void handleMessage(Message msg)
		{	
			// we found a JOIN message in our queue so we send it to the group..
			if (msg.GetType() == Message.MessageType.JOIN)
			{				
				// JOIN and APP pass true, while LEAVE and ALIVE pass false. Both branches end in
				// the TCP sender.
				Debug.WriteLine("[Sender#handleMessage] " + memberName + ": handling JOIN message - "  + msg.ToString());

				handleControlMessage(msg, true);

			}
			// we found a LEAVE message in our queue so we send it to the group..
			else if (msg.GetType() == Message.MessageType.LEAVE)
			{
				Debug.WriteLine("[Sender#handleMessage] " + memberName + ": handling LEAVE message - "  + msg.ToString());

				handleControlMessage(msg, false);
			}
			// we found an application message in our queue so we send it to the group..
			else if (msg.GetType() == Message.MessageType.APP)
			{
				Debug.WriteLine("[Sender#handleMessage] " + memberName + ": handling APP message - "  + msg.ToString());

				handleApplicationMessage(msg);
			}
			// we found an alive message in our queue so we send it to the group..
			else if (msg.GetType() == Message.MessageType.ALIVE)
			{
				Debug.WriteLine("[Sender#handleMessage] " + memberName + ": handling ALIVE message - "  + msg.ToString());
			
				handleControlMessage(msg, false);		
			}
			else
			{
				// JOINED and LEFT end up here and are only logged.
				Debug.WriteLine("[Sender#handleMessage] " + memberName + ": !message type undefined! message:"  + msg.ToString());
			}
		}
		
		/// <summary>
		/// Handles all control message types (JOIN, LEAVE, ALIVE).
		/// </summary>
		/// <param name="msg">The message to send.</param>
		/// <param name="sendMulticast">If true the message will be sent via multicast else directly via unicast messages.</param>
		private void handleControlMessage(Message msg, bool sendMulticast)
		{
			// if message should be send via multicast - send it to the group address.
			if (sendMulticast)
			{
				// it is also passed to the tcp sender with all known group members instead of the multicast
				// group (because there might exist undetectable strange situations - e.g. the UDP network
				// cannot forward Datagram packages where the tcp one can.
				// -> therefore the message will be sent to all group members..
				BroadCast(msg);
			}
			// normal TCP datagram for all other message types..
			else
			{
				// The recipients are a snapshot of the map taken now, so members added afterwards
				// miss this message.
				Debug.WriteLine("[Sender#handleControlMessage] " + memberName + ": datagram created. Sending datagram...");

				this.tcpSender.Send(msg, this.gmInfos.GetGroupMemberInfos());
			}
			
		}
		
		/// <summary>
		/// Handles all application messages. 
		/// </summary>
		/// <param name="msg">The message.</param>
		private void handleApplicationMessage(Message msg)
		{
			// same implementation for control messages - simply use it
			handleControlMessage(msg, true);
		}
		
		/// <summary>
		/// A method which encapsulates the given message and sends it to all group members. This
		/// method is used for all messages that will be sent to group members (JOIN, LEAVE, APP).
		/// The message is sent to each known group member via the TCP sender.
		/// </summary>
		private void BroadCast(Message msg)
		{
			// Despite the name, no datagram is sent here. Each known member gets its own TCP
			// connection.
			Debug.WriteLine("[Sender#DoBroadCast] " + memberName + ": do call..");

			// there are still receivers who don't receive the udp packet, so the message
			// is sent directly to the group members..
			this.tcpSender.Send(msg, gmInfos.GetGroupMemberInfos());
			
			Debug.WriteLine("[Sender#DoBroadCast] " + memberName + ": done");
		}
	}	
}
