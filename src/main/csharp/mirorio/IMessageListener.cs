using System.Runtime.Remoting.Messaging;

namespace mirorio
{
	/// <summary>
	/// Defines an interface implemented by classes which handle received messages.
	/// </summary>
	public interface IMessageListener
	{
		/// <summary>
		///  Callback method for receiving messages from the underlying transport.
		/// </summary>
		/// <param name="msg"></param>
		void MessageReceived(Message msg);
	}

	/// <summary>
	///  Declaration of a delegate type used for asynchronous message reception.
	/// </summary>
	public delegate void MessageReceivedDelegate(Message msg);
}
