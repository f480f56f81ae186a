/*
 * Starts real group members on a multicast group with loopback listener ports, then polls until
 * they see each other and each other's messages. Receivers are delegates that fill lists from
 * other threads, so Add and Has lock the list they touch. The first test runs two members through
 * joining, sending and leaving. The second builds its own stack, with a pass-through protocol
 * above the UDP membership protocol. The finally blocks make each member that joined leave, even
 * when an assertion fails.
 */
using System.Collections.Generic;
using NUnit.Framework;
using mirorio.protocols;
using mirorio.protocols.membership;

namespace mirorio
{
	/// <summary>
	/// Tests group members which send application messages to each other and leave the group.
	/// </summary>
	[TestFixture]
	public class TestGroupMemberMessaging : AbstractTest
	{
		/// <summary>
		/// Protocol on top of the UDP membership protocol which passes all messages on.
		/// </summary>
		private class PassThroughProtocol : ProtocolTest.TestProtocol
		{
			public PassThroughProtocol() : base("pass-through protocol")
			{
			}

			public override void Stop()
			{
				base.Stop();
				// GroupMember's receive thread waits on this queue
				incomingQueue.Stop();
			}
		}

		[Test]
		public void TestSendingAndLeaving()
		{
			List<Message> ernieMsgs = new List<Message>();
			List<Message> bertMsgs = new List<Message>();
			// Both members share group address and port, and differ only in listener port (9061
			// and 9062), so both can listen on 127.0.0.1.
			GroupMember ernie = new GroupMember(CreateInitializer("ernie", "224.0.0.20", 9060, 9061));
			GroupMember bert = new GroupMember(CreateInitializer("bert", "224.0.0.20", 9060, 9062));
			ernie.SetMessageReceiver(delegate(Message msg) { Add(ernieMsgs, msg); });
			bool bertLeft = false;

			ernie.JoinGroup();
			try
			{
				// Alone in the group, ernie must first list himself as the only member.
				Assert.IsTrue(WaitUntil(() => ernie.GetGroupMembers().Length == 1));
				bert.JoinGroup();
				Assert.IsTrue(WaitUntil(() => ernie.GetGroupMembers().Length == 2 && bert.GetGroupMembers().Length == 2));
				// bert has heard JOIN and ALIVE before he has a receiver
				bert.SetMessageReceiver(delegate(Message msg) { Add(bertMsgs, msg); });

				ernie.Send("hello bert");
				// The sender is expected to get its own application message as well, so both lists
				// must hold it.
				Assert.IsTrue(WaitUntil(() => HasData(ernieMsgs, "hello bert") && HasData(bertMsgs, "hello bert")));

				bert.LeaveGroup();
				// The flag keeps the finally block from making bert leave a second time.
				bertLeft = true;
				Assert.IsTrue(WaitUntil(() => ernie.GetGroupMembers().Length == 1));
				Assert.AreEqual("ernie", ernie.GetGroupMembers()[0].GetName());
			}
			finally
			{
				if (!bertLeft)
				{
					bert.LeaveGroup();
				}
				ernie.LeaveGroup();
			}
		}

		/// <summary>
		/// The timeout is 30000 ms, so a blocked stop or join fails the test instead of hanging the
		/// run.
		/// </summary>
		[Test, Timeout(30000)]
		public void TestOwnProtocolStack()
		{
			ProtocolInitializer protInit = new ProtocolInitializer();
			protInit.GroupAddress = "224.0.0.21";
			protInit.GroupPort = 9070;
			protInit.ListenerAddress = "127.0.0.1";
			protInit.ListenerPort = 9071;
			protInit.MemberName = "grobi";
			protInit.MessageCreator = new MessageCreator(protInit.MemberName, protInit.ListenerAddress, protInit.ListenerPort);
			// The pass-through protocol sits first and the UDP membership protocol second.
			// protInit repeats the group, listener and name values that CreateInitializer passes
			// for grobi.
			AbstractProtocol[] stack = { new PassThroughProtocol(), new UdpMembershipProtocol(protInit) };
			GroupMember grobi = new GroupMember(CreateInitializer("grobi", "224.0.0.21", 9070, 9071), stack);
			List<Message> grobiMsgs = new List<Message>();
			grobi.SetMessageReceiver(delegate(Message msg) { Add(grobiMsgs, msg); });

			grobi.JoinGroup();
			try
			{
				// A lone member must receive its own JOIN through the stack before sending.
				Assert.IsTrue(WaitUntil(() => Has(grobiMsgs, msg => msg.GetType() == Message.MessageType.JOIN
					&& msg.GetGroupMemberInfo().GetName() == "grobi")));
				grobi.Send("through the stack");
				Assert.IsTrue(WaitUntil(() => HasData(grobiMsgs, "through the stack")));
			}
			finally
			{
				grobi.LeaveGroup();
			}
		}

		/// <summary>
		/// Every member gets the group name "test-group" and listens on 127.0.0.1.
		/// </summary>
		private static Initializer CreateInitializer(string memberName, string groupAddress, int groupPort, int listenerPort)
		{
			Initializer init = new Initializer();
			init.GroupAddress = groupAddress;
			init.GroupName = "test-group";
			init.GroupPort = groupPort;
			init.ListenerAddress = "127.0.0.1";
			init.ListenerPort = listenerPort;
			init.MemberName = memberName;
			return init;
		}

		private static void Add(List<Message> msgs, Message msg)
		{
			lock (msgs)
			{
				msgs.Add(msg);
			}
		}

		private static bool Has(List<Message> msgs, System.Predicate<Message> match)
		{
			lock (msgs)
			{
				return msgs.Exists(match);
			}
		}

		private static bool HasData(List<Message> msgs, string data)
		{
			// Only APP messages with equal data match, so JOIN and ALIVE messages in the list are
			// ignored.
			return Has(msgs, msg => msg.GetType() == Message.MessageType.APP && data.Equals(msg.GetData()));
		}
	}
}
