using mirorio.protocols.membership;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace mirorio
{
	/// <summary>
	/// A message which is sent over the network. It provides some functions to transform
	/// itself in raw format (byte array) and to re-build it from byte array.
	/// </summary>
	[Serializable()]
	public class Message
	{
		/// <summary>
		/// The enum is serialized by its underlying value, so all members must share this order.
		/// Inserting a value shifts every later one.
		/// </summary>
		public enum MessageType
		{
			JOIN,
			LEAVE,
			JOINED,
			LEFT,
			APP,
			ALIVE
		}
		
		/// <summary>
		/// BinaryFormatter stores these private fields by name, so renaming one breaks exchange
		/// between members whose builds differ.
		/// </summary>
		private long messageCounter;
		private GroupMemberInfo gmInfo;
		
		// for application data
		private object data;
		
		// define message type
		private MessageType type;
		
		private long timeStamp;
		
		public Message(MessageType type, long messageCounter, long timeStamp, object data, GroupMemberInfo gmInfo)
		{
			this.type = type;
			this.data = data;
			this.gmInfo = gmInfo;
			this.messageCounter = messageCounter;
			this.timeStamp = timeStamp;
		}
		
		/// <summary>
		/// This serializes the whole object graph, including data and gmInfo. The type of data must
		/// be one the receiving binder allows.
		/// </summary>
		public byte[] ToBytes()
		{
			MemoryStream ms = new MemoryStream();
			BinaryFormatter bf = new BinaryFormatter();
			
			bf.Serialize(ms, this);
			
			return ms.ToArray();
		}
		
		/// <summary>
		/// On malformed bytes, or on any type the binder rejects, this throws instead of returning
		/// null.
		/// </summary>
		public static Message FromBytes(byte[] bytes)
		{
			MemoryStream ms = new MemoryStream(bytes);
			BinaryFormatter bf = new BinaryFormatter();
			// Without this binder, BinaryFormatter would load any type named in the stream.
			bf.Binder = new MessageBinder();
		
			ms.Position = 0;
			
			return (Message) bf.Deserialize(ms);
		}
		
		/// <summary>
		/// timeStamp holds a DateTime.ToBinary value. gmInfo must not be null here, while a null
		/// data prints as empty.
		/// </summary>
		public override String ToString()
		{
			return type + 
				   "-" +
				   this.messageCounter +
				   "-" +
				   DateTime.FromBinary(timeStamp).ToString() +
			       "-" +
				   gmInfo.ToString() + 
				   "-" +
				   this.data;
		}
		
		// Getter methods
		public object GetData()
		{
			return data;
		}

		/// <summary>
		/// This hides object.GetType. Through a Message reference it returns the message type;
		/// through an object reference it returns the runtime type.
		/// </summary>
		public MessageType GetType()
		{
			return type;
		}
		
		public GroupMemberInfo GetGroupMemberInfo()
		{
			return gmInfo;
		}

		public long GetTimeStamp()
		{
			return timeStamp;
		}
		
		public long GetMessageCounter()
		{
			return messageCounter;
		}
		
		/// <summary>
		/// Only lets the types a message consists of be deserialized.
		/// </summary>
		private sealed class MessageBinder : SerializationBinder
		{
			/// <summary>
			/// data can therefore only be a string, a byte array or null. Anything else fails
			/// deserialization.
			/// </summary>
			private static readonly Type[] AllowedTypes =
			{
				typeof(Message),
				typeof(MessageType),
				typeof(GroupMemberInfo),
				typeof(string),
				typeof(byte[])
			};
			
			/// <summary>
			/// Types are matched by full name only, and the assembly name is ignored. Nested types
			/// use '+', so MessageType arrives as its outer class name followed by "+MessageType".
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				foreach (Type allowed in AllowedTypes)
				{
					if (allowed.FullName == typeName)
					{
						return allowed;
					}
				}
				
				throw new SerializationException("Type not allowed: " + typeName);
			}
		}
		
	}
}
