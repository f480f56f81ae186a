using System;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;

namespace mirorio.protocols.membership
{
	[TestFixture]
  public class TestTcpReceiver
	{
    private TcpReceiver receiver;

    [SetUp]
    public void SetUp()
    {
      this.receiver = new TcpReceiver("127.0.0.1", 3454, "foo", this.MessageReceived);
    }

    [TearDown]
    public void TearDown()
    {
      // Only drops the reference, since the receiver is stopped inside the test.
      this.receiver = null;
    }

    [Test]
    public void TestStopping()
    {
      // act
      receiver.Start();

      // assert
      Console.WriteLine("Sleeping...");
      Thread.Sleep(2000);
      Console.WriteLine("Stopping...");
      receiver.Stop();
    }

    public void MessageReceived(Message msg)
    {
      Console.WriteLine("Message received: " + msg.ToString());
    }
	}
}
