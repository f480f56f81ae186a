/*
 * Routes every message from the multicast and TCP receivers into one handler, MessageReceived,
 * which queues it for the application and keeps the shared member map current. JOIN and ALIVE add
 * or replace the sender's entry and move the local timestamp forward to the sender's if it is
 * ahead; JOIN also queues an ALIVE reply for delivery. LEAVE removes the entry. Start must come
 * before any traffic, and Stop closes both receivers.
 */
using System.Diagnostics;
using System.Net.Sockets;
using mirorio.util;

namespace mirorio.protocols.membership
{
	internal class Receiver
	{
		private MulticastReceiver multicastReceiver;
		private TcpReceiver tcpReceiver;
		
		private IBlockingQueue<Message> incomingQueue;
		private IBlockingQueue<Message> outgoingQueue;
		private GroupMemberInfoMap gmInfoMap;

		private MessageCreator msgCreator;
		private ProtocolInitializer protInit;
		
		public Receiver(ProtocolInitializer protInit, 
		                IBlockingQueue<Message> incomingQueue, 
		                IBlockingQueue<Message> outgoingQueue,
		                GroupMemberInfoMap gmInfoMap)
		{
			this.msgCreator = protInit.MessageCreator;
			this.gmInfoMap = gmInfoMap;
			// Both receivers call the same MessageReceived from their own threads, so it can run
			// concurrently; the map, queues, counter and timestamp it uses each lock internally.
			this.multicastReceiver = new MulticastReceiver(protInit.GroupAddress, protInit.GroupPort, protInit.MemberName, new MessageReceivedDelegate(MessageReceived));
			this.tcpReceiver = new TcpReceiver(protInit.ListenerAddress, protInit.ListenerPort, protInit.MemberName, new MessageReceivedDelegate(MessageReceived));
			this.incomingQueue = incomingQueue;
			this.outgoingQueue = outgoingQueue;
			this.protInit = protInit;
			
			Debug.WriteLine("[Receiver#constructor] " + protInit.MemberName + ": Receiver object created.");
		}

		public void Start()
		{
			// Each Start blocks: the multicast one until the group is joined or joining failed,
			// the TCP one until its listener runs or failed, so on return messages can arrive.
			multicastReceiver.Start();
			tcpReceiver.Start();
			
			Debug.WriteLine("[Receiver#Start] " + protInit.MemberName + ": Receiver started.");
		}
		
		public void Stop()
		{
			Debug.WriteLine("[Receiver#Stop] " + protInit.MemberName + ": Stopping receiver...");
			// Closing the multicast socket ends its blocking Receive; the TCP receiver waits up to
			// one second for its thread before aborting it.
			multicastReceiver.Stop();
			tcpReceiver.Stop();
			Debug.WriteLine("[Receiver#Stop] " + protInit.MemberName + ": Receiver stopped.");

		}
		
		public void MessageReceived(Message msg)
		{
			// Every message is queued first, whatever its type; if incomingQueue was stopped, Put
			// throws and no membership update follows.
			Debug.WriteLine("[Receiver#MessageReceived] " + protInit.MemberName + ": Called.");
			// puts element into queue
			incomingQueue.Put(msg);
			
			// only entered if we received a JOIN message
			if (msg.GetType() == Message.MessageType.JOIN)
			{
				Debug.WriteLine("[Receiver#MessageReceived] " + protInit.MemberName + ": Message is of type JOIN, message:" + msg.ToString());
				// A repeated JOIN under the same name overwrites the existing entry.
				GroupMemberInfo gmInfo = msg.GetGroupMemberInfo();
			
				// save received group member info in map
				gmInfoMap.Put(gmInfo.GetName(), gmInfo);
				Debug.WriteLine("[Receiver#MessageReceived] " + protInit.MemberName + ": Group member info put in map.");
				
				// make sure that timestamps are in sync
				msgCreator.CheckAndSetTimeStamp(msg.GetTimeStamp());
				
				// create answer for JOIN message and put it into outgoing queue
				Debug.WriteLine("[Receiver#MessageReceived] " + protInit.MemberName + ": Putting response of JOIN message into outgoing queue...");
				// The ALIVE reply goes by TCP to every member now in the map, the newcomer
				// included.
				outgoingQueue.Put(msgCreator.CreateAliveMessage(null));
			}
			else if (msg.GetType() == Message.MessageType.LEAVE)
			{
				Debug.WriteLine("[Receiver#MessageReceived] " + protInit.MemberName + ": Message is of type LEAVE, message:" + msg.ToString());
				GroupMemberInfo gmInfo = msg.GetGroupMemberInfo();
				
				// remove group member from map
				gmInfoMap.Remove(gmInfo.GetName());
				Debug.WriteLine("[Receiver#MessageReceived] " + protInit.MemberName + ": Group member info removed from map.");
			}
			else if (msg.GetType() == Message.MessageType.ALIVE)
			{
				Debug.WriteLine("[Receiver#MessageReceived] " + protInit.MemberName + ": Message is of type ALIVE, message:" + msg.ToString());
				
				// save received group member info in map
				GroupMemberInfo gmInfo = msg.GetGroupMemberInfo();
				gmInfoMap.Put(gmInfo.GetName(), gmInfo);
				Debug.WriteLine("[Receiver#MessageReceived] " + protInit.MemberName + ": Group member info added to map.");

				// make sure that timestamps are in sync
				msgCreator.CheckAndSetTimeStamp(msg.GetTimeStamp());
			}
			else
			{	
				Debug.WriteLine("[Receiver#MessageReceived] " + protInit.MemberName + ": Message is NOT of type JOIN/LEAVE, message:" + msg.ToString());
			}

		}
	}
}
