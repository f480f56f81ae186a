using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace mirorio.protocols.membership
{	
	/// <summary>
	/// A class which listens for multicast messages in an extra thread. The handling of received
	/// messages is delegated to a registered handler.
	/// </summary>
	public class MulticastReceiver
	{
		private IPAddress groupAddress;
		private int groupPort;
		private ReusableUdpClient receiver;
		/// <summary>
		/// A Thread can be started only once, so calling Start a second time throws
		/// ThreadStateException.
		/// </summary>
		private Thread t;
		private MessageReceivedDelegate listener;
		/// <summary>
		/// This flag is read and written under lock(this), so the listen thread sees the change
		/// made by Stop.
		/// </summary>
		private bool stopped;
		private string memberName;
		/// <summary>
		/// The listen thread sets this once it has joined the group, or when it exits; Start waits
		/// on it.
		/// </summary>
		private ManualResetEvent joined = new ManualResetEvent(false);

		/// <summary>
		/// Creates a multicast receiver which listens for multicast messages at specified address and port.
		/// </summary>
		/// <param name="groupAddress">The address of the multicast group.</param>
		/// <param name="groupPort">The port of the multicast group.</param>
		/// <param name="memberName">The name of the group member.</param>
		/// <param name="listener">A delegate which is called when a multicast message arrives.</param>
		public MulticastReceiver(string groupAddress, int groupPort, string memberName, MessageReceivedDelegate listener)
		{
			this.groupAddress = IPAddress.Parse(groupAddress);
			this.groupPort = groupPort;
			this.listener = listener;
			this.memberName = memberName;
		
			// start receiving in separate thread
			this.t = new Thread(new ThreadStart(Listen));
			// As a background thread, it does not keep the process alive.
			t.IsBackground = true;
			
			Debug.WriteLine("[MulticastReceiver#constructor] " + this.memberName + ": Multicast receiver object created.");
		}
		
		/// <summary>
		/// Starts the multicast receiver.
		/// </summary>
		public void Start()
		{
			stopped = false;
			// bound only now, so that no datagram sent before joining is received
			this.receiver = new ReusableUdpClient(this.groupPort);
			t.Start();
			
			// the group member's own JOIN message, sent once it was started, must be received
			joined.WaitOne();
			Debug.WriteLine("[MulticastReceiver#Start] " + memberName + ": Multicast receiver started.");
		}
		
		/// <summary>
		/// The listen method implements a loop which runs until the receiver is stopped.
		/// It is triggered to receive a datagram and delegates a created message object
		/// to the specified message listener.
		/// </summary>
		public void Listen()
		{
			try
			{
				// The 50 sets the multicast time-to-live for datagrams sent from this client; it
				// does not affect receiving.
				receiver.JoinMulticastGroup(this.groupAddress, 50);
				joined.Set();
				
				IPEndPoint senderAddress = new IPEndPoint(IPAddress.Any, 0);
				
				// The flag is checked only between datagrams. A blocked Receive ends when Stop
				// closes the client, which throws out of the loop into the catches below.
				while (isStopped() == false)
				{
					Debug.WriteLine("[MulticastReceiver#Listen] " + memberName + ": Waiting for multicast message");
					
					// blocks until message is received
					Byte [] bytes = receiver.Receive(ref senderAddress);
					
					// A malformed datagram or a disallowed type throws here and ends the whole
					// receive loop, not just this datagram.
					Message msg = Message.FromBytes(bytes);
					Debug.WriteLine("[MulticastReceiver#Listen] " + memberName + ": Received multicast message from " + senderAddress.ToString());
					
					// if message could not be created (which should not occur) - ignore datagram
					if (msg != null)
					{
						Debug.WriteLine("[MulticastReceiver#Listen] " + memberName + ": Received message: " + msg.ToString());
						listener(msg);
					}
				}
			}
			catch (SocketException se)
			{
				Debug.WriteLine("[MulticastReceiver#Listen] " + memberName + ": SocketException occurred! Message: " + se.Message + ", Error code: " + se.ErrorCode);
			}
			catch (Exception e)
			{
				Debug.WriteLine("[MulticastReceiver#listen] " + memberName + ": Exception occured! Message: " + e.Message);
			}	

			// Start waits no longer, also if the receiver could not join the group
			joined.Set();
			Debug.WriteLine("[MulticastReceiver#listen] " + memberName + ": Receiver left receive loop.");
		}
		
		private bool isStopped()
		{
			bool retVal;
			
			lock (this)
			{
				retVal = stopped;
			}
			
			return retVal;
		
		}

		/// <summary>
		/// Stops the multicast receiver and closes port.
		/// </summary>
		public void Stop()
		{
			lock (this)
			{
				stopped = true;
			}
		
			// Start must have run first, because receiver is only created there.
			receiver.Close();
			
			Debug.WriteLine("[MulticastReceiver#Stop] " + memberName + ": Multicast receiver stopped.");
		}
	}
}
