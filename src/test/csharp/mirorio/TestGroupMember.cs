/*
 * Tests that two group members on one multicast group see each other's membership messages. Each
 * member gets a callback that appends to its own list and pulses a shared monitor. The test thread
 * waits on that monitor until a list holds the expected number of messages, checks types and
 * sender names, and clears the list. Clearing matters because each wait compares against an
 * absolute count.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using mirorio;
using mirorio.util;

namespace mirorio
{
	/// <summary>
	/// Summary description for TestGroupMember.
	/// </summary>
	[TestFixture]
	public class TestGroupMember : AbstractTest 
	{		
		private GroupMember member1 = null;
		private GroupMember member2 = null;

		private int msgCounter = 0;

		private Message messageReceivedByBert;
		private Message messageReceivedByErnie;

		private List<Message> ernieMsgs;
		private List<Message> bertMsgs;

		public TestGroupMember()
		{
		}

		/// <summary>
		/// SetUp as mentioned in http://www.nunit.org/
		/// </summary>
		[SetUp]
		protected void SetUp()
		{
			base.SetUp();

			Initializer init = new Initializer();
			init.GroupAddress = "224.0.0.10";
			init.GroupName = "test-group";
			init.GroupPort = 9050;
			init.ListenerAddress = "127.0.0.1";
			init.ListenerPort = 9018;
			init.MemberName = "ernie";
			
			member1 = new GroupMember(init);


			init = new Initializer();
			init.GroupAddress = "224.0.0.10";
			init.GroupName = "test-group";
			init.GroupPort = 9050;
			init.ListenerAddress = "127.0.0.1";
			init.ListenerPort = 9019;
			init.MemberName = "bert";
	
			member2 = new GroupMember(init);

			ernieMsgs = new List<Message>();
			bertMsgs = new List<Message>();
		}

		/// <summary>
		/// TearDown as mentioned in http://www.nunit.org/
		/// </summary>
		[TearDown]
		protected void TearDown()
		{
			base.TearDown();
			
			member1 = null;
			member2 = null;
		}

		[Test]
		public void test1()
		{
			// Receivers are set before JoinGroup so the callbacks are in place when the first
			// messages arrive.
			member1.SetMessageReceiver(new MessageReceivedDelegate(MessageReceivedByErnie));
			member2.SetMessageReceiver(new MessageReceivedDelegate(MessageReceivedByBert));

			member1.JoinGroup();
			Console.WriteLine("--------------------- BEFORE FIRST WAIT ----------------------------");
			// Ernie, alone in the group, must see two messages: first its own JOIN, then an ALIVE
			// it sent itself.
			WaitForMessageReceivedByErnie(2);
			Assert.IsTrue(ernieMsgs[0].GetType() == Message.MessageType.JOIN);
			Assert.IsTrue(ernieMsgs[0].GetGroupMemberInfo().GetName().Equals("ernie"));
			Assert.IsTrue(ernieMsgs[1].GetType() == Message.MessageType.ALIVE);
			Assert.IsTrue(ernieMsgs[1].GetGroupMemberInfo().GetName().Equals("ernie"));
			// Without this clear, the later wait for two messages would return at once because the
			// list would already hold two.
			ernieMsgs.Clear();
			member2.JoinGroup();
			Console.WriteLine("--------------------- BEFORE SECOND WAIT ----------------------------");
			// Bert must see three messages: its own JOIN and two ALIVEs, each from bert or ernie.
			// The loop counts by type, so the order of these is not checked.
			WaitForMessageReceivedByBert(3);

			
			int countJoined = 0;
			int countAlive = 0;
			foreach(Message msg in bertMsgs)
			{
				switch(msg.GetType())
				{
					case Message.MessageType.JOIN:
						Assert.IsTrue(msg.GetGroupMemberInfo().GetName().Equals("bert"));
						countJoined++;
						break;
					case Message.MessageType.ALIVE:
						Assert.IsTrue(msg.GetGroupMemberInfo().GetName().Equals("bert")
							|| msg.GetGroupMemberInfo().GetName().Equals("ernie"));
						countAlive++;
						break;
					default:
						Assert.Fail("Wrong message type!");
						break;
				}
			}
			Assert.IsTrue(countJoined == 1);
			Assert.IsTrue(countAlive == 2);
			bertMsgs.Clear();


			System.Console.WriteLine("--------------------- BEFORE THIRD WAWIT ----------------------------");
			// Ernie must now see bert's JOIN followed by one ALIVE from either member.
			WaitForMessageReceivedByErnie(2);
			Assert.IsTrue(ernieMsgs[0].GetType() == Message.MessageType.JOIN);
			Assert.IsTrue(ernieMsgs[0].GetGroupMemberInfo().GetName().Equals("bert"));
			Assert.IsTrue(ernieMsgs[1].GetType() == Message.MessageType.ALIVE);
			Assert.IsTrue(ernieMsgs[1].GetGroupMemberInfo().GetName().Equals("bert")
				|| ernieMsgs[1].GetGroupMemberInfo().GetName().Equals("ernie"));
			ernieMsgs.Clear();

			System.Console.WriteLine("--------------------- BEFORE LEAVING ----------------------------");


			member1.LeaveGroup();
			member2.LeaveGroup();
			// Gives the members a second after leaving before TearDown drops them.
			System.Threading.Thread.Sleep(1000);
		}

		public void MessageReceivedByErnie(Message message)
		{
			// Both callbacks and both wait methods lock the same object, so this one monitor
			// guards both lists. Pulse wakes a single waiter, which is enough because only the
			// test thread waits.
			lock(this)
			{
				ernieMsgs.Add(message);
				messageReceivedByErnie = message;
				System.Threading.Monitor.Pulse(this);
				System.Console.WriteLine("-------> received message by ernie: " + message.ToString());
			}
		}

		public void MessageReceivedByBert(Message message)
		{
			lock(this)
			{
				bertMsgs.Add(message);
				messageReceivedByBert = message;
				System.Threading.Monitor.Pulse(this);
				System.Console.WriteLine("-------> received message by bert: " + message.ToString());
			}
		}

		public void WaitForMessageReceivedByErnie(int count)
		{
			lock(this)
			{
				// The count is rechecked after each wake-up because a pulse from the other
				// member's callback also ends the Wait. There is no timeout, so this blocks for
				// good if the count is never reached.
				while(ernieMsgs.Count < count)
				{
					System.Console.WriteLine("-------> before waiting ernie");
					System.Threading.Monitor.Wait(this);
					System.Console.WriteLine("-------> after waiting ernie");
				}
			}
			return;
		}

		public void WaitForMessageReceivedByBert(int count)
		{
			lock(this)
			{
				while(bertMsgs.Count < count)
				{
					System.Console.WriteLine("-------> before waiting bert, count: " + bertMsgs.Count);
					System.Threading.Monitor.Wait(this);
					System.Console.WriteLine("-------> after waiting bert, count: " + bertMsgs.Count);
				}
			}
			return;
		}
	}
}
