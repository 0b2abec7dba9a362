/*
 * Runs shell commands through ProcessExec and checks which events fire, in what order, and what
 * the stopped event reports. Run attaches handlers that log each event to a list and keep the
 * stopped event's arguments, so tests assert on both once Execute returns.
 */
using System.Collections.Generic;
using SolsaNor.Tools;
using Xunit;

namespace SolsaNor.Tests
{
	public class ProcessExecTests
	{
		private static ExecuteCommandArgs Run(ProcessExec Exec, List<string> Events)
		{
			ExecuteCommandArgs xStopped = null;

			// Logs only whether the process id is positive, so the expected list stays the same on
			// every run.
			Exec.OnProcessStarted += (s, e) => Events.Add("started " + (e.ProcessId > 0));
			Exec.OnStandardOutput += (s, e) => Events.Add("output " + e.LastOutput);
			Exec.OnStandardError += (s, e) => Events.Add("error " + e.LastOutput);
			Exec.OnError += (s, e) => Events.Add("failed " + (e.Exception != null));
			Exec.OnProcessStopped += (s, e) => { Events.Add("stopped"); xStopped = e; };
			Exec.Execute();

			return xStopped;
		}

		[Fact]
		public void OutputLinesReachHandlerAndResult()
		{
			var xEvents = new List<string>();
			var xArgs = Run(new ProcessExec("/bin/sh") { Arguments = "-c \"echo one; echo two\"" }, xEvents);

			Assert.Equal(new[] { "started True", "output one", "output two", "stopped" }, xEvents);
			Assert.Equal(ProcessResult.Success, xArgs.Result);
			// Carriage returns are stripped so the comparison holds whichever line ending the
			// output uses.
			Assert.Equal("one\ntwo\n", xArgs.Output.Replace("\r", ""));
			Assert.Null(xArgs.Error);
		}

		[Fact]
		public void ErrorLinesGiveErrorAndBothStreamsGiveBoth()
		{
			var xEvents = new List<string>();
			var xArgs = Run(new ProcessExec("/bin/sh") { Arguments = "-c \"echo out; echo bad >&2\"" }, xEvents);

			Assert.Contains("error bad", xEvents);
			Assert.Equal(ProcessResult.Both, xArgs.Result);
			Assert.Equal("bad", xArgs.Error.Trim());
			Assert.Equal("out", xArgs.Output.Trim());
		}

		[Fact]
		public void CommandThatCannotStartFailsAndStillStops()
		{
			var xEvents = new List<string>();
			var xArgs = Run(new ProcessExec("/nonexistent/netsh.exe"), xEvents);

			// A missing executable still gives a stopped event after the failure, and no started
			// event.
			Assert.Equal(new[] { "failed True", "stopped" }, xEvents);
			Assert.Equal(ProcessResult.Failed, xArgs.Result);
		}

		[Fact]
		public void HandlerReplyIsWrittenToTheCommand()
		{
			// The read has a 10-second timeout, so the script ends even if no reply reaches it.
			var xExec = new ProcessExec("/bin/bash") { Arguments = "-c \"echo Name?; read -t 10 x; echo Hello $x\"" };
			ExecuteCommandArgs xArgs = null;

			// Replies only to the prompt line; the final output shows the reply reached the
			// script's input.
			xExec.OnStandardOutput += (s, e) => e.Input = e.LastOutput == "Name?" ? "Bob" : null;
			xExec.OnProcessStopped += (s, e) => xArgs = e;
			xExec.Execute();

			Assert.Equal("Name?\nHello Bob\n", xArgs.Output.Replace("\r", ""));
		}
	}
}
