using mirorio;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace mirorio.protocols.membership
{
	/// <summary>
	/// A receiver which listens in a separate thread for incoming TCP datagram messages. It
	/// accepts a connection from the sender and receives data until this one closes its
	/// socket.
	/// </summary>
	public class TcpReceiver
	{
		private int listenerPort;
		private IPAddress address;
		private MessageReceivedDelegate msgListener;
		private TcpListener server;
		private bool stopped;
		/// <summary>
		/// The connection is kept in a field so that Stop can close one the thread is still reading
		/// from.
		/// </summary>
		private TcpClient client;
		/// <summary>
		/// This is not a background thread, so it keeps the process alive until Stop ends it.
		/// </summary>
		private Thread receiverThread;
		private string memberName;
		/// <summary>
		/// Receive sets this once the listener is running, or when it exits; Start waits on it.
		/// </summary>
		private ManualResetEvent listening = new ManualResetEvent(false);
		
		public TcpReceiver(string address, int port, string memberName, MessageReceivedDelegate listener)
		{
			this.listenerPort = port;
			this.address = IPAddress.Parse(address);
			this.msgListener = listener;
			this.memberName = memberName;
			
			// create thread for receiving
			this.receiverThread = new Thread(new ThreadStart(Receive));
			
			Debug.WriteLine("[TcpReceiver#constructor] " + this.memberName + ": TCP receiver created");
		}
		
		
		/// <summary>
		/// Starts the TcpReceiver. 
		/// </summary>
		public void Start()
		{
			receiverThread.Start();
			
			// a message sent to the receiver once it was started must not be refused
			listening.WaitOne();
			Debug.WriteLine("[TcpReceiver#Start] " + memberName + ": TcpReceiver thread was started.");
		}
		
		/// <summary>
		/// This method wait for incoming connections to the TCP port. If a connection is received
		/// the respective socket connection is made and all available datagrams will be processed.
		/// </summary>
		private void Receive()
		{	
			Debug.WriteLine("[TcpReceiver] " + memberName + ": Receive method entered.");
			try
			{					
				// Binding happens on this thread. A port already in use throws SocketException,
				// which is caught below, and Start is still released.
				server = new TcpListener(this.address, this.listenerPort);								
				server.Start();
				listening.Set();
				
				// continue accepting connections in a loop..
				while(isStopped() == false)
				{
					// Stop ends this wait by stopping the listener, which throws out of the loop.
					Debug.WriteLine("[TcpReceiver#Receive] " + memberName + ": Waiting for a connection... ");
				
					// another client has connected..
					client = server.AcceptTcpClient();
					
					try
					{
						Debug.WriteLine("[TcpReceiver#Receive] " + memberName + ": Connected!");

						NetworkStream stream = client.GetStream();    
						
						// Buffer to store the response bytes.
       					Byte[] data = new Byte[4096];
       					
						// create buffer for reading large amounts of data at once
						MemoryStream ms = new MemoryStream();
						
						// loop continuosly reads chunks of data from the network stream and appends it to
						// a memory stream until there is no data left..  
						int numBytes;
						// One connection carries exactly one message, ended when the sender closes
						// its socket and Read returns 0. Each read gets at most 4096 bytes, so a
						// 10000-byte message takes at least three reads, for example 4096, 4096
						// and 1808.
						while(true)
						{	
							Debug.WriteLine("[TcpReceiver#Receive] " + memberName + ": Reading message...");

							// read data from network stream
							numBytes = stream.Read(data, 0, data.Length);
							Debug.WriteLine("[TcpReceiver#Receive] " + data.Length + " bytes read.");
								
							// exit if there is no data left
							if (numBytes <= 0)
							{
								break;
							}
							
							// append read data to memory stream
							ms.Write(data, 0, numBytes);
						}
						
						// create a byte array from the memory stream content and transforms it to a 
						// message object. If byte array could not be transformed (which should not happen) - 
						// ignore datagram.
   						Message msg = Message.FromBytes(ms.ToArray());
   						// The handler runs on this thread. Its exceptions are caught below, and
   						// the next connection is then accepted.
   						msgListener(msg);
   						Debug.WriteLine("[TcpReceiver#Receive] " + memberName + ": Received message: " + msg);
					}
					catch (SocketException ex)
					{
						Trace.WriteLine("[TcpReceiver#Receive] " + memberName + ": Network error during reading message:" + ex.ToString());
					}
					catch (Exception e)
					{
						// Catching errors per connection keeps one bad message from ending the
						// accept loop.
						Debug.WriteLine("[TcpReceiver#Receive] " + memberName + ": Error occurred during reading message: " + e.ToString());
					}
					finally
					{				
						// close connection
						client.Close();
					}

				}				
			}
			catch(SocketException se)
			{
				Trace.WriteLine("[TcpReceiver#Receive] " + memberName + ": SocketException, Message: " + se.Message + ", Error code: " + se.ErrorCode);
			}
			catch (ThreadAbortException)
			{
				Trace.WriteLine("[TcpReceiver#Receive] " + memberName + ": TcpReceiver thread was stopped.");
			}
			catch (InvalidOperationException)
			{
				// Stop closed the listener while no connection was awaited
				Trace.WriteLine("[TcpReceiver#Receive] " + memberName + ": TcpReceiver was stopped.");
			}
			
			// Start waits no longer, also if the receiver could not listen
			listening.Set();
			Trace.WriteLine("[TcpReceiver#Receive] " + memberName + ": Receive method left.");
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
		/// Stops the TcpReceiver..
		/// </summary>
		public void Stop()
		{
			lock (this)
			{
				this.stopped = true;
			}
			
			// stop listening..
			if (server != null)
			{
				// Stopping the listener makes a waiting AcceptTcpClient throw, which ends Receive.
				server.Stop();
			}
		
			// and close an existing connection..
			if (client != null)
			{
				client.Close();
			}
			
			// .. and also stop the thread, if it does not end by itself (Mono may crash when
			// a thread is aborted while it ends)
			if (!this.receiverThread.Join(1000))
			{
				// This is reached only when the thread has not ended within the one-second Join.
				this.receiverThread.Abort();
			}
			
			Debug.WriteLine("[TcpReceiver#Stop] " + memberName + ": called.");
		}		
	}	
}
