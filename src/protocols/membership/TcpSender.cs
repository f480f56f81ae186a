/*
 * Delivers one message to each given member over its own short-lived TCP connection: connect to
 * the member's host and port, send the serialized bytes, then close. A SocketException for one
 * member is logged and that member skipped, so the rest still get the message; an empty collection
 * sends nothing.
 */
using mirorio;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace mirorio.protocols.membership
{
	/// <summary>
	/// Class for sending Messages over a TCP socket to other members.
	/// </summary>
	internal class TcpSender
	{
		private string memberName;
		
		public TcpSender(string memberName)
		{
			this.memberName = memberName;
			Debug.WriteLine("[TcpSender#constructor] TCP sender created.");
		}
		
		public void Send(Message msg, ICollection<GroupMemberInfo> gmInfos)
		{
			foreach (GroupMemberInfo gmInfo in gmInfos)
			{
				Socket sender = null;
				
				try
				{
					Debug.WriteLine("[TcpSender#Send] " + memberName + ": Sending message to member " + gmInfo.ToString());
					
					// create socket for sending
					sender = new Socket(AddressFamily.InterNetwork, 
			    	  					    SocketType.Stream, 
			    	  					    ProtocolType.Tcp);		
					// connect to receiving socket and send message
					sender.Connect(new IPEndPoint(IPAddress.Parse(gmInfo.GetHostAddress()),
			       	  							  gmInfo.GetPortNumber()));
					// The receiving side reads until the connection closes, so closing the socket
					// in finally marks the end of this message.
					sender.Send(msg.ToBytes());
				}
				catch (SocketException ex)
				{
					Debug.WriteLine("[TcpSender#Send] " + memberName + ": Network error occurred during sending: " + ex.ToString());
				}
				finally
				{
					// always close socket
					if (sender != null)
					{
						sender.Close();
					}
					
					Debug.WriteLine("[TcpSender#Send] " + memberName + ": Socket closed.");
				}
			}
		}
	}
}
