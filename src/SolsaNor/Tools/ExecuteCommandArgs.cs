/*
 * Carries one run's command, arguments, process id, captured text and result to the ProcessExec
 * start and stop handlers.
 */
using System;

namespace SolsaNor.Tools
{
	public class ExecuteCommandArgs : EventArgs
	{
		public ExecuteCommandArgs(string Command, string Arguments)
		{
			this.Command = Command;
			this.Arguments = Arguments;
			this.Result = ProcessResult.None;
		}

		public string Arguments { get; set; }

		public string Command { get; set; }

		public string CommandLine
		{
			get
			{
				// With Command "netsh.exe" and empty Arguments, CommandLine is just "netsh.exe",
				// with no trailing space.
				if (string.IsNullOrEmpty(Arguments))
					return Command;
				else
					return Command + " " + Arguments;
			}
		}

		public string Error { get; set; }

		public string Output { get; set; }

		public int ProcessId { get; set; }

		public ProcessResult Result { get; set; }
	}
}
