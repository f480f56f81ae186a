using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace mirorio
{
	/// <summary>
	/// Utility class.
	/// </summary>
	public class Util
	{
		/// <summary>
		/// This methods uses a dummy socket in order to determine the local ip address.
		/// </summary>
		/// <returns>The local ip-address.</returns>
		public static string GetLocalIPAddress()
		{
			string result;
			
			// open a dummy socket with an address and port zero - in order to find out the right address for this machine
			
			IPEndPoint dummyEndpoint = new IPEndPoint(0, 0);
			// Connecting a datagram socket sends nothing. It only makes the system choose a local
			// endpoint, which is read below.
			Socket dummySocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0);
			dummySocket.Connect(dummyEndpoint);
			IPEndPoint localEndpoint = (IPEndPoint) dummySocket.LocalEndPoint;
			
			dummySocket.Close();
			
			result = localEndpoint.Address.ToString();
			
			Debug.WriteLine("[Util#getLocalIPAddress] Called. Result: " + result);
			
			return  result;
		}
	}
}
