/*
 * Sends each Message, in its ToBytes form, as one UDP datagram to the group address and port
 * through an unbound UdpClient, until Stop closes the client.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace mirorio.protocols.membership
{
  public class MulticastSender
  {
    private IPEndPoint ipEndPoint;
    private UdpClient sender;
    private string memberName;

    public MulticastSender(string memberName, string groupAddress, int groupPort)
    {
      this.memberName = memberName;
      this.sender = new UdpClient();
      // IPAddress.Parse throws FormatException here, at construction, if the group address is not
      // a valid IP literal.
      this.ipEndPoint = new IPEndPoint(IPAddress.Parse(groupAddress), groupPort);
      Debug.WriteLine("[MulticastSender#constructor] " + memberName + ": Multicast sender object created.");
    }

    public void Send(Message message)
    {
      Debug.WriteLine("[MulticastSender#Send] " + memberName + ": Sending message...");
      byte[] buffer = message.ToBytes();
      this.sender.Send(buffer, buffer.Length, this.ipEndPoint);
      Debug.WriteLine("[MulticastSender#Send] " + memberName + ": Message was sent, content: " + message.GetData());
    }

    public void Stop()
    {
      // After Close, Send calls on the disposed UdpClient throw ObjectDisposedException.
      this.sender.Close();
      Debug.WriteLine("[MulticastSender#Stop] " + memberName + ": Multicast sender stopped.");
    }
  }
}
