using System;

namespace mirorio.protocols.membership
{
	/// <summary>
	/// Class which provides a container for a membership information of a group member. It consists of
	/// its name, its ip address and its port number.
	/// </summary>
	[Serializable()]
	public class GroupMemberInfo
	{
		/// <summary>
		/// These fields are serialized by name with every message, so renaming one breaks exchange
		/// between members whose builds differ.
		/// </summary>
		private string name;
		/// <summary>
		/// This value is later given to IPAddress.Parse for an IPv4 socket, so it must be a numeric
		/// IPv4 address, not a host name.
		/// </summary>
		private string hostAddress;
		private int portNumber;

		/// <summary>
		/// Creates a membership information of a group member. This information is sent with each
		/// message which is sent via the network.
		/// </summary>
		/// <param name="name">The name of the group member.</param>
		/// <param name="hostAddress">The ip address of the group member where it listens.</param>
		/// <param name="portNumber">The port of the group member where it listens.</param>
		public GroupMemberInfo(string name, string hostAddress, int portNumber)
		{
			this.name = name;
			this.hostAddress = hostAddress;
			this.portNumber = portNumber;
		}
		
		/// <summary>
		/// Getter method for the group member name.
		/// </summary>
		/// <returns>The name of the group member.</returns>
		public string GetName()
		{
			return name;
		}
		
		/// <summary>
		/// Getter method for the ip address of the group member.
		/// </summary>
		/// <returns>The ip address of the group member.</returns>
		public string GetHostAddress()
		{
			return hostAddress;
		}
		
		/// <summary>
		/// Getter method for the port number of the group member.
		/// </summary>
		/// <returns>The port where the group member is listening for incoming TCP connections.</returns>
		public int GetPortNumber()
		{
			return portNumber;
		}
		
		/// <summary>
		/// Getter method which returns a string representation of this object. Might be useful for
		/// debugging reasons.
		/// </summary>
		/// <returns>The group member information as string.</returns>
		public override string ToString()
		{
			// The format is "name, host, port". It is used in debug lines and in the console's
			// member list.
			return name + ", " + hostAddress + ", " + portNumber;
		}
	}
}
