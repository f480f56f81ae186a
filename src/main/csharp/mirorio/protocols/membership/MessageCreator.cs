/*
 * Builds the messages one group member sends, each stamped with the member's name, host address
 * and port, a counter value and a time stamp. Join, leave and alive messages draw from GetCounter,
 * while application messages draw from GetAppCounter. CheckAndSetTimeStamp forwards an observed
 * time to the shared TimeStamp used by every message.
 */
namespace mirorio
{
	/// <summary>
	/// Summary description for MessageCreator.
	/// </summary>
	public class MessageCreator
	{
		private string name;
		private string hostAddress;
		private int port;

		private MessageCounter msgCounter;
		private TimeStamp timeStamp;

		public MessageCreator(string name, string hostAddress, int port)
		{
			this.name = name;
			this.hostAddress = hostAddress;
			this.port = port;
			
			this.msgCounter = new MessageCounter();
			this.timeStamp = new TimeStamp();
		}

		public Message CreateJoinMessage(object data)
		{
			GroupMemberInfo info = new GroupMemberInfo(name, hostAddress, port);
			return new Message(Message.MessageType.JOIN,
				msgCounter.GetCounter(),
				timeStamp.GetTimeStamp(),
				data,
				info);
		}

		public Message CreateLeaveMessage(object data)
		{
			GroupMemberInfo info = new GroupMemberInfo(name, hostAddress, port);
			return new Message(Message.MessageType.LEAVE,
				msgCounter.GetCounter(),
				timeStamp.GetTimeStamp(),
				data,
				info);
		}

		public Message CreateAliveMessage(object data)
		{
			GroupMemberInfo info = new GroupMemberInfo(name, hostAddress, port);
			return new Message(Message.MessageType.ALIVE,
				msgCounter.GetCounter(),
				timeStamp.GetTimeStamp(),
				data,
				info);
		}

		/// <summary>
		/// Unlike the other three factories, this takes its number from the application counter
		/// rather than the shared counter.
		/// </summary>
		public Message CreateApplicationMessage(object data)
		{
			GroupMemberInfo info = new GroupMemberInfo(name, hostAddress, port);
			return new Message(Message.MessageType.APP,
				msgCounter.GetAppCounter(),
				timeStamp.GetTimeStamp(),
				data,
				info);
		}

		/// <summary>
		/// Passes the time straight through to the TimeStamp; this class adds no logic of its own.
		/// </summary>
		public void CheckAndSetTimeStamp(long time)
		{
			timeStamp.CheckAndSetTimeStamp(time);
		}
	}
}
