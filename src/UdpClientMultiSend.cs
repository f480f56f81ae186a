/*
 * Sends one ASCII test datagram to a multicast group endpoint from a new UDP client, then closes
 * it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

class UdpClientMultiSend
{
	public UdpClientMultiSend()
	{
		UdpClient uc = new UdpClient();
		IPEndPoint ep1 = new IPEndPoint(IPAddress.Parse("224.100.0.1"), 9050);
	
		Byte[] sendBytes = Encoding.ASCII.GetBytes(
			"This is a test message");
		
		uc.Send(sendBytes,sendBytes.Length, ep1);
		
		uc.Close();	
	}
}
