/*
 * Starts three TcpReceivers on loopback ports 3454 to 3456 that share one callback. It sends one
 * alive message to a member list with the same ports and expects the callback to have run exactly
 * three times.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using mirorio.util;
using NUnit.Framework;

namespace mirorio.protocols.membership
{
  [TestFixture]
  public class TestTcpReceiverSender: AbstractTest
  {
    private TcpSender sender;
    private TcpReceiver receiver1;
    private TcpReceiver receiver2;
    private TcpReceiver receiver3;
    private int msgCounter;

    [SetUp]
    public void SetUp()
    {
      base.SetUp();

      this.sender = new TcpSender("foo");
      this.receiver1 = new TcpReceiver("127.0.0.1", 3454, "foo", this.MessageReceived);
      this.receiver2 = new TcpReceiver("127.0.0.1", 3455, "bar", this.MessageReceived);
      this.receiver3 = new TcpReceiver("127.0.0.1", 3456, "any", this.MessageReceived);

      this.receiver1.Start();
      this.receiver2.Start();
      this.receiver3.Start();
    }

    [TearDown]
    public void TearDown()
    {
      base.TearDown();

      this.receiver1.Stop();
      this.receiver2.Stop();
      this.receiver3.Stop();
      this.sender = null;
    }

    [Test]
    public void TestSending()
    {
      // setup
      var info1 = new GroupMemberInfo("ernie", "127.0.0.1", 3454);
      var info2 = new GroupMemberInfo("bert", "127.0.0.1", 3455);
      var info3 = new GroupMemberInfo("grobi", "127.0.0.1", 3456);

      var members = new List<GroupMemberInfo>();
      members.Add(info1);
      members.Add(info2);
      members.Add(info3);

      // Leaves time for the receivers started in SetUp before anything is sent.
      Thread.Sleep(2000);

      // test
      var creator = new MessageCreator("i", "127.0.0.1", 9999);
      this.sender.Send(creator.CreateAliveMessage("hello"), members);
      this.WaitingForReceivedMessages();

      // assert
      Assert.AreEqual(3, msgCounter);
    }

    /// <summary>
    /// Runs on receiver threads; the counter changes under the monitor, and PulseAll wakes the
    /// waiting test thread.
    /// </summary>
    public void MessageReceived(Message msg)
    {
      lock (this)
      {
        this.msgCounter++;
        Monitor.PulseAll (this);
        Debug.WriteLine ("[TestTcpSender#MessageReceived] message received: " + msg.ToString ());
      }
    }

    /// <summary>
    /// Re-checks the count after each wake-up and has no timeout. With fewer than three messages it
    /// waits forever, and once the count passes three it never equals three again.
    /// </summary>
    private void WaitingForReceivedMessages()
    {
      lock (this)
      {
        while (this.msgCounter != 3)
        {
          Monitor.Wait(this);
        }
      }
    }
  }
}
