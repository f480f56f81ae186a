using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using NUnit.Framework;

namespace mirorio
{
	/// <summary>
	/// Tests the transformation of messages to bytes and back, and the timestamps they carry.
	/// </summary>
	[TestFixture]
	public class TestMessage : AbstractTest
	{
		private MessageCreator creator = new MessageCreator("ernie", "127.0.0.1", 9018);

		[Test]
		public void TestToBytesAndFromBytes()
		{
			Message msg = creator.CreateApplicationMessage("hello");

			Message copy = Message.FromBytes(msg.ToBytes());

			Assert.AreEqual(Message.MessageType.APP, copy.GetType());
			Assert.AreEqual(msg.GetMessageCounter(), copy.GetMessageCounter());
			Assert.AreEqual("hello", copy.GetData());
			Assert.AreEqual(msg.GetGroupMemberInfo(), copy.GetGroupMemberInfo());
		}

		[Test]
		public void TestDataOfNotAllowedTypeIsRefused()
		{
			Message msg = creator.CreateApplicationMessage(new List<int> { 1, 2 });

			// A List<int> payload can be turned into bytes, but FromBytes refuses that type.
			Assert.Throws<SerializationException>(() => Message.FromBytes(msg.ToBytes()));
		}

		[Test]
		public void TestCheckAndSetTimeStamp()
		{
			TimeStamp timeStamp = new TimeStamp();

			// a remote clock behind the local one leaves it as it was..
			timeStamp.CheckAndSetTimeStamp(DateTime.Now.AddHours(-1).ToBinary());
			// After a remote stamp an hour behind, the stamp is still within a minute of the local
			// clock.
			Assert.Less((DateTime.Now - DateTime.FromBinary(timeStamp.GetTimeStamp())).Duration().TotalMinutes, 1);

			// .. one ahead of it moves it up
			DateTime remoteTime = DateTime.Now.AddHours(1);
			timeStamp.CheckAndSetTimeStamp(remoteTime.ToBinary());
			TimeSpan ahead = DateTime.FromBinary(timeStamp.GetTimeStamp()) - remoteTime;
			// The stamp becomes the remote time or up to one minute past it.
			Assert.That(ahead.TotalMinutes, Is.InRange(0, 1));
		}
	}
}
