using mirorio.util;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace mirorio.protocols.membership
{
	/// <summary>
	/// A member of a group which contains different threads for sending and receiving.
	/// </summary>
	public class GroupMember
	{
		private string memberName;
		
		private Sender sender;
		private Receiver receiver;
		private IBlockingQueue<Message> incomingQueue;
		private IBlockingQueue<Message> outgoingQueue;
		
		private GroupMemberInfoMap gmInfos;
		
		private ProtocolInitializer protocolInit;
		
		private MessageReceivedDelegate messageReceiver;
		
		/// <summary>
		/// Createsa a new group member instance which contains different threads for sending and receiving.
		/// </summary>
		/// <param name="init">The settings of the group member.</param>
		public GroupMember(ProtocolInitializer init)
		{
			this.memberName = init.MemberName;
			
			// create queues
			this.incomingQueue = new BlockingQueueImpl<Message>(memberName + "#incomingQueue");
			// The queue names only label debug output.
			this.outgoingQueue = new BlockingQueueImpl<Message>(memberName + "#outgoingQueue");

			// create map in order to save the other group members		
			this.gmInfos = new GroupMemberInfoMap();

			// create sender and receiver threads
			this.sender = new Sender(init, outgoingQueue, gmInfos);
			// Sender and receiver share gmInfos and outgoingQueue. The receiver records members
			// and queues ALIVE replies; the sender reads both.
			this.receiver = new Receiver(init, incomingQueue, outgoingQueue, gmInfos);
			
			this.protocolInit = init;
			
			Debug.WriteLine("[GroupMember#constructor] " + memberName + ": GroupMember object created.");
		}
		
		/// <summary>
		/// Sets the delegate which receives the messages of the other group members.
		/// </summary>
		/// <param name="messageReceiver">The delegate.</param>
		public void SetMessageReceiver(MessageReceivedDelegate messageReceiver)
		{
			this.messageReceiver = messageReceiver;
		}
		
		/// <summary>
		/// When called the group member joins a multicast group.
		/// </summary>
		public void JoinGroup()
		{
			// receiver.Start blocks until the multicast group is joined and the TCP port is
			// listening, so replies to the JOIN queued next can be received.
			Debug.WriteLine("[GroupMember#joinGroup] " + memberName + ": joinGroup called.");

			// start threads
			this.receiver.Start();
			
			// say hello...
			outgoingQueue.Put(protocolInit.MessageCreator.createJoinMessage());
		}
		
		/// <summary>
		/// When called the group member leaves a multicast group.
		/// </summary>
		public void LeaveGroup()
		{		
			// The LEAVE is queued first. Stopping the receiver afterwards does not touch the
			// outgoing queue.
			Debug.WriteLine("[GroupMember#leaveGroup] " + memberName + ": leaveGroup called. Creating leave message...");
			
			// say goodbye...
			outgoingQueue.Put(protocolInit.MessageCreator.createLeaveMessage());
			
			// stopps the threads
			Debug.WriteLine("[GroupMember#leaveGroup] " + memberName + ": Stopping threads. Sender instance: " + this.sender);
			this.receiver.Stop();
			Debug.WriteLine("[GroupMember#leaveGroup] " + memberName + ": all threads stopped.");
			
		}
		
		/// <summary>
		/// Sends an application message to all group members.
		/// </summary>
		/// <param name="content">The content of the message.</param>
		public void Send(string content)
		{
			outgoingQueue.Put(protocolInit.MessageCreator.createAppMessage(content));
		}
		
		/// <summary>
		/// Returns the information of all known group members.
		/// </summary>
		/// <returns>The group member information.</returns>
		public GroupMemberInfo[] GetGroupMembers()
		{
			// The map hands out a copied list, so the array is a snapshot in dictionary order.
			ICollection<GroupMemberInfo> infos = gmInfos.GetGroupMemberInfos();
			GroupMemberInfo[] result = new GroupMemberInfo[infos.Count];
			infos.CopyTo(result, 0);
			
			return result;
		}
	}
}
