/*
 * Runs the console program's Main in the test process, with Console input and output swapped for
 * string buffers, and checks the text it prints. The argument cases look only at how the output
 * starts. The session cases type commands line by line and look for the help entries, the member
 * list, the error for an unknown command and the closing "bye." line.
 */
using System;
using System.IO;
using System.Linq;
using NUnit.Framework;

namespace mirorio
{
	/// <summary>
	/// Tests the console application through its Main method.
	/// </summary>
	[TestFixture]
	public class TestGroupMemberConsole : AbstractTest
	{
		[TestCase(new string[0], "Parameter:")]
		[TestCase(new string[] { "help" }, "Parameter:")]
		[TestCase(new string[] { "test-group", "oscar" }, "!wrong parameters!")]
		[TestCase(new string[] { "test-group", "oscar", "224.0.0.22", "port", "127.0.0.1", "9081" }, "!listener port/group port are not valid numbers!")]
		public void TestArguments(string[] args, string expected)
		{
			StringAssert.StartsWith(expected, RunMain(args, ""));
		}

		/// <summary>
		/// The second case has no quit, so the session must also end with "bye." once the input
		/// runs out.
		/// </summary>
		[TestCase("help\ngetgm\nfoo\nquit\n")]
		[TestCase("help\ngetgm\nfoo\n")]
		public void TestConsoleSession(string input)
		{
			string output = RunMain(new string[] { "test-group", "oscar", "224.0.0.22", "9080", "127.0.0.1", "9081" }, input);

			foreach (string command in new string[] { "help", "quit", "send <message>", "getgm" })
			{
				StringAssert.Contains("-> " + command + " - ", output);
			}
			StringAssert.Contains("-> Group member #0: oscar|127.0.0.1|9081", output);
			StringAssert.Contains("!command not valid!", output);
			// traces of the stopping threads may follow the console's last line
			string lastLine = output.Split('\n').Select(line => line.Trim())
				.Last(line => line.Length > 0 && !line.StartsWith("["));
			Assert.AreEqual("bye.", lastLine);
		}

		private static string RunMain(string[] args, string input)
		{
			// The originals are kept so that the finally block can restore them even if Main
			// throws, and later tests then don't write into this buffer.
			TextWriter console = Console.Out;
			TextReader keyboard = Console.In;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			Console.SetIn(new StringReader(input));
			try
			{
				GroupMemberConsole.Main(args);
			}
			finally
			{
				Console.SetOut(console);
				Console.SetIn(keyboard);
			}
			return output.ToString();
		}
	}
}
