using mirorio;
using mirorio.protocols.membership;
using System.Diagnostics;

namespace mirorio.protocols
{
	/// <summary>
	/// Helper class for creating message objects which will be sent over the network to group members.
	/// The class encapsulates all timestamp and message counter handling. Is asynchronous access save
	/// (e.g. in a multithreaded context).
	/// </summary>
	public class MessageCreator
	{	
		/// <summary>
		/// JOIN, LEAVE and ALIVE draw from one counter and APP from its own. Both start at 1.
		/// </summary>
		private MessageCounter msgCounter = new MessageCounter();
		/// <summary>
		/// This clock offset is moved forward by received JOIN and ALIVE stamps, and every message
		/// created here carries the adjusted time.
		/// </summary>
		private TimeStamp timeStamp = new TimeStamp();
		private GroupMemberInfo gmInfo;
		
		/// <summary>
		/// Creates a helper class for generating message objects.
		/// </summary>
		/// <param name="memberName">The name of the group member.</param>
		public MessageCreator(string memberName)
		{
			// The address is resolved once here, not per message, so every message carries the
			// address found when the creator was built.
			Debug.WriteLine("[MessageCreator#constructor] " + memberName + ": Asking for local IP address..");
			
			// use a dummy socket (which will be closed) in order to determine the local ip address
			string localAddress = Util.GetLocalIPAddress();
			Debug.WriteLine("[MessageCreator#constructor] " + memberName + ": Local IP address of the group member is: " + localAddress);
			gmInfo = new GroupMemberInfo(memberName, localAddress, 0);

			Debug.WriteLine("[MessageCreator#constructor] " + memberName + ": object created. Group member info:" + gmInfo.ToString());
		}
		
		/// <summary>
		/// Creates a message of type JOIN an returns it to the caller. 
		/// </summary>
		/// <returns>A message of type JOIN.</returns>
		public Message createJoinMessage()
		{
			Debug.WriteLine("[MessageCreator#createJoinMessage] Called.");

			// A JOIN carries no data. Receivers record its gmInfo and answer with an ALIVE.
			return new Message(Message.MessageType.JOIN, 
			                   msgCounter.GetCounter(), 
		                       timeStamp.GetTimeStamp(), 
		                       null, 
		             	       gmInfo);
		}
		
		/// <summary>
		/// Creates a message of type LEAVE and returns it to the caller.
		/// </summary>
		/// <returns>A message of type LEAVE.</returns>
		public Message createLeaveMessage()
		{
			Debug.WriteLine("[MessageCreator#createLeaveMessage] Called.");

			return  new Message(Message.MessageType.LEAVE, 
			               	    msgCounter.GetCounter(), 
			                    timeStamp.GetTimeStamp(), 
			                    null, 
			                    gmInfo);
		}
		
		/// <summary>
		/// Creates a message of type APP and returns it to the caller.
		/// </summary>
		/// <param name="content">The application content of the message.</param>
		/// <returns>A message of type APP.</returns>
		public Message createAppMessage(string content)
		{	
			Debug.WriteLine("[MessageCreator#createAppMessage] Called.");

			// Only APP messages use the application counter, so APP numbers stay consecutive
			// whatever control traffic happens in between.
			return new Message(Message.MessageType.APP, 
			                   msgCounter.GetAppCounter(), 
			                   timeStamp.GetTimeStamp(), 
			                   content, 
			                   gmInfo);
		}
		
		/// <summary>
		/// Creates a message of type ALIVE and returns it to the caller.
		/// </summary>
		/// <param name="content">The application content of the message. Usualy: null.</param>
		/// <returns>A message of type ALIVE.</returns>
		public Message CreateAliveMessage(string content)
		{
			Debug.WriteLine("[MessageCreator#CreateAliveMessage] Called.");

			// Receivers record the sender of an ALIVE without answering it, so replies do not
			// bounce back and forth.
			return new Message(Message.MessageType.ALIVE, 
			                   msgCounter.GetCounter(), 
			                   timeStamp.GetTimeStamp(), 
			                   content, 
			                   gmInfo);
		}
		
		/// <summary>
		/// Takes the timestamp of a received message and checks if it is ahead to its own one. If this is the case
		/// the timestamp is adjusted in a way that it is the same like the received one. 
		/// </summary>
		/// <param name="timeStamp">The received timestamp in raw format.</param>
		public void CheckAndSetTimeStamp(long timeStamp)
		{
			// forwards to timestamp object
			this.timeStamp.CheckAndSetTimeStamp(timeStamp);
		}
	}
}
