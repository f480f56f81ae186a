/*
 * The constructor receives one multicast datagram. It binds a UDP socket to port 9050 on all
 * interfaces with ReuseAddress, joins the group and waits for a datagram. It then prints the
 * datagram as ASCII with its sender and closes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

class UdpClientMultiRecv
{
    public UdpClientMultiRecv(int port)
    {
        Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        Console.WriteLine("Ready to receive...");

        // connect to multicast group

        IPEndPoint ip = new IPEndPoint(IPAddress.Any, 9050);
        EndPoint localEP = ip;

        s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

        s.Bind(ip);

        s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse("224.100.0.1")));

	    byte[] msg = new byte[1024];

        // ReceiveFrom replaces localEP with the sender's endpoint, which is why localEP is printed
        // as the source.
        int msgLength = s.ReceiveFrom(msg, ref localEP);
        string returndata = Encoding.ASCII.GetString(msg, 0, msgLength);
        Console.WriteLine("received: {0}  from: {1}", returndata, localEP.ToString());

        s.Close();
    }
}
