namespace mirorio.protocols
{
	/// <summary>
	/// Holds all settings a group member needs to take part in a group.
	/// </summary>
	public class ProtocolInitializer
	{
		/// <summary>
		/// No setter checks its value. Addresses are parsed with IPAddress.Parse only when
		/// GroupMember builds its sender and receiver, so a bad address throws there.
		/// </summary>
		private string groupAddress;
		private int groupPort;
		private string listenerAddress;
		private int listenerPort;
		private string groupName;
		private string memberName;
		private string protocolName;
		private MessageCreator msgCreator;
		
		public ProtocolInitializer()
		{
		}
		
		/// <summary>
		/// The helper which creates the messages of the group member.
		/// </summary>
		public MessageCreator MessageCreator
		{
			// Both the sending side and Receiver take this same instance, so replies and the
			// member's own messages draw on one set of counters and one clock offset.
			get { return msgCreator; }
			set { msgCreator = value; }
		}
		
		/// <summary>
		/// The address of the multicast group.
		/// </summary>
		public string GroupAddress
		{
			get { return groupAddress; }
			set { groupAddress = value; }
		}
		
		/// <summary>
		/// The address where the group member listens for incoming TCP connections.
		/// </summary>
		public string ListenerAddress
		{
			get { return listenerAddress; }
			set { listenerAddress = value; }
		}
		
		/// <summary>
		/// The port of the multicast group.
		/// </summary>
		public int GroupPort
		{
			get { return groupPort; }
			set { groupPort = value; }
		}
		
		/// <summary>
		/// The port where the group member listens for incoming TCP connections.
		/// </summary>
		public int ListenerPort
		{
			get { return listenerPort; }
			set { listenerPort = value; }
		}
		
		/// <summary>
		/// The name of the group.
		/// </summary>
		public string GroupName
		{
			get { return groupName; }
			set { groupName = value; }
		}
		
		/// <summary>
		/// The name of the group member.
		/// </summary>
		public string MemberName
		{
			get { return memberName; }
			set { memberName = value; }
		}
		
		/// <summary>
		/// The name of the communication protocol.
		/// </summary>
		public string ProtocolName
		{
			get { return protocolName; }
			set { protocolName = value; }
		}
	}
}
