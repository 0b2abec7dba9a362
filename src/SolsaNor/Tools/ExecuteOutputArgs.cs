/*
 * Passed to output and error handlers as each line arrives. ProcessExec reuses one instance per
 * run and sets LastOutput before each call, so a handler must copy the line if it needs it later.
 * A handler can set Input to answer the process.
 */
using System;
using System.IO;

namespace SolsaNor.Tools
{
	public class ExecuteOutputArgs : EventArgs
	{
		/// <summary>
		/// Output starts as an empty string, and ProcessExec does not update it afterwards.
		/// </summary>
		public ExecuteOutputArgs(FileInfo Command, string Arguments)
			: this(Command, Arguments, "")
		{
		}

		public ExecuteOutputArgs(FileInfo Command, string Arguments, string Output)
		{
			this.Command = Command;
			this.Arguments = Arguments;
			this.Output = Output;
		}

		public string Arguments { get; set; }

		public FileInfo Command { get; set; }

		public string LastOutput { get; set; }

		/// <summary>
		/// Data to be sent to the process
		/// </summary>
		public string Input { get; set; }

		public string Output { get; set; }
	}
}
