/*
 * Wires three pass-through TestProtocol layers by hand and checks that ten messages put into the
 * bottom layer's incoming queue climb to the top. The bottom layer has no lower neighbour and so
 * no incoming worker. The middle layer's worker pulls the messages into its own queue, and the top
 * layer's worker pulls them on.
 */
using System.Threading;
using mirorio.util;
using NUnit.Framework;

namespace mirorio.protocols
{
  [TestFixture]
  public class ProtocolTest : AbstractTest
  {
    internal class TestProtocol : AbstractProtocol
    {
      public TestProtocol(string name):base(name)
      {}

      public override GroupMemberInfo[] GetGroupMembers()
      {
        return null;
      }

      public override bool ProcessIncomingMessage(Message msg)
      {
        return true;
      }

      public override bool ProcessOutgoingMessage(Message msg)
      {
        return true;
      }
    }

    private TestProtocol upperProt;
    private TestProtocol midProt;
    private TestProtocol lowerProt;

    private MessageCreator creator;

    [SetUp]
    protected void SetUp()
    {
      base.SetUp();

      this.creator = new MessageCreator("Foo", "localhost", 5807);

      this.upperProt = new TestProtocol("upper protocol");
      this.midProt = new TestProtocol("middle protocol");
      this.lowerProt = new TestProtocol("lower protocol");

      this.upperProt.UpperProtocol = null;
      this.upperProt.LowerProtocol = this.midProt;
      this.midProt.UpperProtocol = upperProt;
      this.midProt.LowerProtocol = this.lowerProt;
      this.lowerProt.UpperProtocol = midProt;
      this.lowerProt.LowerProtocol = null;

      this.upperProt.Start();
      this.midProt.Start();
      this.lowerProt.Start();
    }

    [TearDown]
    protected void TearDown()
    {
      base.TearDown();

      // Stops the layers bottom first, in the same order GroupMember.LeaveGroup uses.
      this.lowerProt.Stop();
      this.midProt.Stop();
      this.upperProt.Stop();

      this.upperProt = null;
      this.midProt = null;
      this.lowerProt = null;
    }

    [Test]
    public void TestMethod()
    {
      for (int i = 0; i < 10; i++)
      {
        this.lowerProt.IncomingQueue.Put(creator.CreateApplicationMessage(null));
      }

      this.WaitForProcessedMessages();
    }

    /// <summary>
    /// Nothing pulses this monitor, so the 200 ms timeout turns the wait into polling of the top
    /// queue's size. There is no overall limit, so the test hangs if fewer than ten messages
    /// arrive.
    /// </summary>
    private void WaitForProcessedMessages()
    {
      lock (this)
      {
        while (this.upperProt.IncomingQueue.Size() != 10)
        {
          Monitor.Wait(this, 200);
        }
      }
    }
  }
}
