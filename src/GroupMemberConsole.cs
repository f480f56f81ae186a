using mirorio.protocols.membership;
using System;
using System.Diagnostics;
using System.Threading;

namespace mirorio
{
	/// <summary>
	/// Console application which acts as a group member.
	/// </summary>
	public class GroupMemberConsole
	{
		private GroupMember member;
		
		/// <summary>
		/// Commands the group member handles.
		/// </summary>
		private static readonly string [,] COMMANDS = 
		{
			{"help", "Lists all possible commands"},
			{"quit", "Quit the console application (group member leaves the group"},
			{"send <message>", "Sends a message to all group members"},
			{"getgm", "Lists all group members"}
		};
		
		/// <summary>
		/// Creates a console application which acts as a group member.
		/// </summary>
		/// <param name="groupName">The name of the group.</param>
		/// <param name="memberName">The name of the member.</param>
		/// <param name="groupAddress">The address of the multicast group.</param>
		/// <param name="groupPort">The port of the multicast group.</param>
		/// <param name="listenerAddress">The address where the group member listens for incoming TCP connections (in other words: his address).</param>
		/// <param name="listenerPort">The port where the group member listens for incoming TCP connections (in other words: his port).</param>
		public GroupMemberConsole(string groupName, string memberName, 
		                          string groupAddress, int groupPort, 
		                          string listenerAddress, int listenerPort)
		{
			// Sends Debug output to the console, so trace lines from the member's threads appear
			// alongside the prompt.
			Debug.Listeners.Add(new TextWriterTraceListener(Console.Out));
		
			// All six settings go into one initializer, which GroupMember reads in its
			// constructor.
			Initializer init = new Initializer();
			init.GroupAddress 	= groupAddress;
			init.GroupName 		= groupName;
			init.GroupPort 		= groupPort;
			init.ListenerAddress = listenerAddress;
			init.ListenerPort 	= listenerPort;
			init.MemberName 	= memberName;
			
			// create GroupMember instance and set the delegate instance the console passes to
			// itself as a message received delegate
			member = new GroupMember(init);
			// This is set before JoinGroup, so it is in place once the member starts receiving.
			member.SetMessageReceiver(new MessageReceivedDelegate(Received));
		
			// let the group member join the group
			member.JoinGroup();
			
			// give the group a tiny little bit time until members are settled
			// otherwise send-commands might not receive responses from all appropriate
			// members..
			Thread.Sleep(2000);
			
			// The command loop runs inside the constructor. The constructor returns only after
			// quit or end of input, and by then the member has left the group.
			startConsole();
		}
		
		/// <summary>
		/// This method receives all incoming messages of the group member and prints it to the console.
		/// </summary>
		/// <param name="msg">The message from another group member.</param>
		public void Received(Message msg)
		{
			// This relies on Message.ToString, which needs the message's member info to be
			// non-null.
			Console.WriteLine("> received message: " + msg);
		}
		
		/// <summary>
		/// Main method of the application. It passes its command line parameters to a GroupMemberConsole
		/// instance which then is responsible for initialization of the group member.
		/// </summary>
		/// <param name="args">The command line parameters:
		///      1. group name
		///      2. member name
		///      3. group address
		///      4. group port
		///      5. listener address
		///      6. listener port</param>
		public static void Main(string[] args)
		{
			// if no arguments are given then "help" is displayed
			if (args.Length == 0 ||
			   (args.Length == 1 && args[0] == "help"))
			{
				Console.WriteLine("Parameter:");
				Console.WriteLine("   group name       - The group name.");
				Console.WriteLine("   member name      - The name of the group member.");
				Console.WriteLine("   group address    - The IP address of the multicast group.");
				Console.WriteLine("   group port       - The port number of the multicast group.");
				Console.WriteLine("   listener address - The IP address where the group member listens for TCP requests.");
				Console.WriteLine("   listener port    - The port number where the group member listens fro TCP requests.");
			}
			// passes arguments to the GroupMemberConsole instance
			else if (args.Length == 6)
			{
			
				// Both parses and the whole console session run inside this try, so any exception
				// from the session also ends up in the catch below.
				try
				{
					// parse port numbers to integer, because we assumed that they are surely integer...
					int groupPort = int.Parse(args[3]);
					// int.Parse throws FormatException for non-digits and OverflowException beyond
					// the int range. No port range check is made here.
					int listenerPort = int.Parse(args[5]);
					
					// passes here to the constructor of GroupMemberConsole
					new GroupMemberConsole(args[0], args[1], args[2], groupPort, 
					                       args[4], listenerPort);
				}
				catch (Exception e)
				{
					Console.WriteLine("!listener port/group port are not valid numbers! " + e.ToString());
				}

			}
			else
			{
				// This is reached for any argument count other than 0 or 6, and for a single
				// argument that is not help.
				Console.WriteLine("!wrong parameters!");
			}
		}
		
		
		/// <summary>
		/// Initiates the console in a loop (until the user enters the quit command or the input ends).
		/// </summary>
		private void startConsole()
		{
			// blank line is printed for the sake of clarity
			Console.WriteLine();
			Console.WriteLine();
			
			// print welcome message to console
			Console.WriteLine("-----------------------------------------------------");
			Console.WriteLine("|                                                   |");
			Console.WriteLine("|              Group Member Console                 |");
			Console.WriteLine("|                                                   |");
			Console.WriteLine("-----------------------------------------------------");
			Console.WriteLine();
			Console.Write("> ");
			// read commands in a loop (break the look by entering "quit" or by ending the input)
			string input;
			// ReadLine returns null at end of input, which ends the loop just like quit. Quit is
			// matched against COMMANDS[1, 0], so the row order of COMMANDS must stay. Only the
			// exact word matches; "quit now" goes to the switch instead.
			while ((input = Console.ReadLine()) != null && input.Equals(COMMANDS[1, 0]) == false)
			{
				// The input splits into at most two parts. "send hello world" gives "send" and
				// "hello world", so the message keeps its spaces.
				string[] commands = input.Split(new char[] { ' ' }, 2);
				
				// according to the first command..
				switch(commands[0])
				{
					// ...the message will be broadcasted to the group..
					case "send":
						// A bare "send" has only one part and sends nothing.
						if (commands.Length == 2)
						{
							member.Send(commands[1]);
						}
						break;
					
					// ...a list of group members will be displayed..
					case "getgm":
						// This is a snapshot copy. Members that join or leave afterwards are not
						// reflected in it.
						GroupMemberInfo [] gmInfos = member.GetGroupMembers();
						for (int i = 0; i < gmInfos.Length; i++)
						{
							Console.WriteLine("-> Group member #" + i + ": " +  gmInfos[i].ToString());
						}
						break;
					
					// ... if the "help"-command is given a list of commands is printed to the console..
					case "help":
						// Length of a two-dimensional array counts every cell: 4 rows x 2 columns
						// = 8, halved to get the 4 rows.
						for (int i = 0; i < COMMANDS.Length / 2; i++)
						{
							Console.WriteLine("-> " + COMMANDS[i, 0] + " - " + COMMANDS[i, 1]);
							
						}
						break;
					
					// for a carriage return..
					case "":
						// An empty line prints a prompt here and another one after the switch.
						Console.Write("\n> ");
						break;
					
					// the default case is also handled. 
					default:
						Console.WriteLine("!command not valid!");
						break;
				}
				
				Console.Write("\n> ");
			}
			
			// tell all group members that I left..
			member.LeaveGroup();
			
			Console.WriteLine("\nbye.\n\n");
		}
	}
}
