/*
 * A UdpClient with ReuseAddress set before it binds the port on all interfaces, so several sockets
 * on one host can share that port.
 */
using System.Net;
using System.Net.Sockets;

namespace mirorio.protocols.membership
{
  class ReusableUdpClient: UdpClient
  {
    public ReusableUdpClient(int port)
    {
      Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
      Client.Bind(new IPEndPoint(IPAddress.Any, port));
    }
  }
}
