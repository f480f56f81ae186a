using System.Diagnostics;
using NUnit.Framework;
using mirorio;
using mirorio.protocols;

namespace mirorio.protocols.membership
{
	/// <summary>
	/// Summary description for TestUdpMembershipProtocol.
	/// </summary>
	[TestFixture]
	public class TestUdpMembershipProtocol : AbstractTest
	{
		private UdpMembershipProtocol udpProt;
		private ProtocolInitializer protInit;


		
		public TestUdpMembershipProtocol()
		{
			// HINT
			// the port numbers on which UdpMembershipProtocol test class is listening
			// and the port used by GroupMemebr test class are to be different, for the following reason:
			// all tests are run sequentially
			// GroupMember test class terminates with leaving the group, so the socket listening on
			// the port GroupMember test is listening on is closed after TestGroupMember class has finished
			// too fast (in the test class and before the UdpMembershipProtocol test class) and since
			// MulticastSockets binds with the ReuseAddress=on (this is default in C# as net)
			// messages, multicasted from these ports will be consumed by UdpMembershipProtocol
			// instead of GroupMember test class

			protInit = new ProtocolInitializer();
			protInit.GroupAddress = "224.100.0.1";
			protInit.GroupPort = 9050;
			protInit.ListenerAddress = "127.0.0.1";
			protInit.ListenerPort = 9010;
			protInit.GroupName = "test_group";
			protInit.MemberName = "ernie";
			protInit.MessageCreator = new MessageCreator(protInit.MemberName, protInit.ListenerAddress, protInit.ListenerPort);
		}

		[SetUp]
		public void SetUp()
		{
			base.SetUp();

			udpProt = new UdpMembershipProtocol(protInit);
			udpProt.Start();
			// Gives the protocol time to start and put out its JOIN before a test takes incoming
			// messages.
			System.Threading.Thread.Sleep(2000);
		}

		[TearDown]
		public void TearDown()
		{
			base.TearDown();

			udpProt.Stop();
			// Leaves time for sockets to close before the next test binds the same ports.
			System.Threading.Thread.Sleep(2000);
		}

		[Test]
		public void TestJoining()
		{
			// The first incoming message should be this member's own JOIN carrying the listener
			// address, name and port set above.
			Message msg = udpProt.TakeIncoming();
			Assert.AreEqual("127.0.0.1", msg.GetGroupMemberInfo().GetHostAddress());
			Assert.AreEqual("ernie", msg.GetGroupMemberInfo().GetName());
			Assert.AreEqual(9010, msg.GetGroupMemberInfo().GetPortNumber());
			Assert.AreEqual(Message.MessageType.JOIN, msg.GetType());
		}

		[Test]
		public void TestSendingMessage()
		{
			// Discards the two incoming messages that arrive after start, so the next Take returns
			// the application message.
			udpProt.TakeIncoming();
			udpProt.TakeIncoming();

			string data = "this is an alive message";
			// The application message should come back to this same member with its data
			// unchanged.
			Message msg = protInit.MessageCreator.CreateApplicationMessage(data);
			udpProt.PutOutgoing(msg);

			msg = udpProt.TakeIncoming();
			Debug.WriteLine("----> msg: " + msg.ToString());
			Assert.AreEqual(data, msg.GetData());
		}
	}
}
