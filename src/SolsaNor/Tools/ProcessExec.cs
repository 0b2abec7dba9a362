/*
 * Runs an executable with redirected input, output and error, blocking the caller until it exits.
 * Execute creates fresh per-run state and starts the process. Each output or error line is added
 * to a list and raised through the matching event, using a shared args object under a lock. After
 * exit, the lists set the Result flags and text, and OnProcessStopped fires from the finally
 * block. Break and Kill find the process through _Args, which exists only while Execute runs, so
 * they must be called from another thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SolsaNor.Tools
{
	public class ProcessExec
	{
		#region Variables

		/// <summary>
		/// Created at the start of Execute and set back to null at its end. Break and Kill read
		/// ProcessId from it.
		/// </summary>
		ExecuteCommandArgs _Args = null;
		ExecuteOutputArgs _OutputArgs = null;
		/// <summary>
		/// Set after start so handlers can answer prompts through Input; closed and set to null in
		/// Execute's finally block.
		/// </summary>
		StreamWriter _StandardInput = null;
		/// <summary>
		/// Set to null for each run and recreated lazily by the StandardOutput and StandardError
		/// properties.
		/// </summary>
		List<string> _StandardOutput = null;
		List<string> _StandardError = null;
		/// <summary>
		/// Set when the matching stream reports its end with a null line.
		/// </summary>
		AutoResetEvent _WaitHandleError = null;
		AutoResetEvent _WaitHandleOutput = null;

		#endregion Variables

		#region Inline Interop

		private delegate bool ConsoleCtrlDelegate(UInt32 CtrlType);

		/// <summary>
		/// Sends a control event to a console process group; group 0 means every process sharing
		/// the attached console.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GenerateConsoleCtrlEvent")]
		internal static extern bool GenerateConsoleCtrlEvent(UInt32 dwCtrlEvent, UInt32 dwProcessGroupId);

		/// <summary>
		/// The target's console must be attached before the event can reach it; this fails while
		/// the caller already has a console.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool AttachConsole(UInt32 dwProcessId);

		[DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
		internal static extern bool FreeConsole();

		[DllImport("kernel32.dll")]
		private static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate HandlerRoutine, bool Add);

		#endregion Inline Interop

		#region Events

		public event OnErrorEventHandler OnError;
		public event OnProcessStoppedEventHandler OnProcessStarted;
		public event OnProcessStoppedEventHandler OnProcessStopped;
		public event OnStandardErrorEventHandler OnStandardError;
		public event OnStandardOutputEventHandler OnStandardOutput;

		#endregion Events

		#region Constructors

		public ProcessExec()
		{
			State = ProcessState.Idle;
		}

		public ProcessExec(FileInfo Command)
			: this()
		{
			this.Command = Command;
		}

		/// <summary>
		/// FileInfo resolves a relative path against the current directory when it is built.
		/// </summary>
		public ProcessExec(string Command)
			: this(new FileInfo(Command))
		{
		}
		#endregion Constructors

		#region Private Methods

		/// <summary>
		/// Called for each standard-error line, on a thread other than the one running Execute; a
		/// null line marks the end of the stream.
		/// </summary>
		private void dataReceivedError(object sender, DataReceivedEventArgs e)
		{
			if (e.Data == null)
			{
				_WaitHandleError.Set();
				return;
			}

			StandardError.Add(e.Data);

			// One ExecuteOutputArgs instance is reused for both streams; the lock keeps the other
			// stream from changing LastOutput or writing Input while a handler runs.
			lock (_OutputArgs)
			{
				_OutputArgs.LastOutput = e.Data;

				if (OnStandardError != null)
					OnStandardError(this, _OutputArgs);

				// A non-empty Input left by a handler is sent after this line and after every
				// later line, until a handler clears it.
				if (!string.IsNullOrEmpty(_OutputArgs.Input))
					_StandardInput.WriteLine(_OutputArgs.Input);
			}
		}

		/// <summary>
		/// Mirrors dataReceivedError for standard output. Both callbacks can run at once, so they
		/// share _OutputArgs only under the lock.
		/// </summary>
		private void dataReceivedOutput(object sender, DataReceivedEventArgs e)
		{
			if (e.Data == null)
			{
				_WaitHandleOutput.Set();
				return;
			}

			StandardOutput.Add(e.Data);

			lock (_OutputArgs)
			{
				_OutputArgs.LastOutput = e.Data;

				if (OnStandardOutput != null)
					OnStandardOutput(this, _OutputArgs);

				if (!string.IsNullOrEmpty(_OutputArgs.Input))
					_StandardInput.WriteLine(_OutputArgs.Input);
			}
		}

		/// <summary>
		/// Returns the trimmed rest of the first output line that starts with Setting, ignoring
		/// case. For example, Setting "Name" on line "Name : x" gives ": x". Returns "" when no
		/// line matches.
		/// </summary>
		private string getOutputValueForSetting(string Setting)
		{
			string xRow = StandardOutput.Find(p => p.StartsWith(Setting, StringComparison.CurrentCultureIgnoreCase));

			if (string.IsNullOrEmpty(xRow))
				return "";
			else
				return xRow.Substring(Setting.Length).Trim();
		}
		#endregion Private Methods

		#region Public Methods

		/// <summary>
		/// Sends the chosen control event through the child's console and waits for it to exit,
		/// returning true only if the event was sent. It returns false when no run is active or
		/// attaching fails. Exceptions, such as when the process has already exited, are reported
		/// through OnError.
		/// </summary>
		internal bool Break(BreakMethod method = BreakMethod.CtrlC)
		{
			bool xResult = false;

			if (_Args != null)
			{
				try
				{
					using (var xProcess = Process.GetProcessById(_Args.ProcessId))
					{
						if (AttachConsole((uint)xProcess.Id))
						{
							//Disable Ctrl-C handling for our program
							SetConsoleCtrlHandler(null, true);
							if (GenerateConsoleCtrlEvent((uint)method, 0))
							{
								xProcess.WaitForExit();
								xResult = true;
							}

							//Must wait here. If we don't and re-enable Ctrl-C
							//handling below too fast, we might terminate ourselves.
							FreeConsole();

							//Re-enable Ctrl-C handling or any subsequently started
							//programs will inherit the disabled state.
							SetConsoleCtrlHandler(null, false);
						}
					}
				}
				catch (Exception x)
				{
					if (OnError != null)
						OnError(this, new ExecuteErrorArgs(x));
				}
			}

			return xResult;
		}

		public void Execute()
		{
			// Built before the try, so a null Command throws to the caller without raising any
			// event.
			_Args = new ExecuteCommandArgs(Command.FullName, Arguments);

			try
			{
				State = ProcessState.Starting;
				// Clears the previous run's lines; the properties create empty lists on first use.
				_StandardError = null;
				_StandardOutput = null;

				_OutputArgs = new ExecuteOutputArgs(Command, Arguments);

				_WaitHandleError = new AutoResetEvent(false);
				_WaitHandleOutput = new AutoResetEvent(false);

				using (Process p = new Process())
				{
					p.StartInfo = new ProcessStartInfo()
					{
						Arguments = Arguments,
						CreateNoWindow = true,
						FileName = Command.FullName,
						RedirectStandardError = true,
						RedirectStandardInput = true,
						RedirectStandardOutput = true,
						UseShellExecute = false,
					};

					p.ErrorDataReceived += new DataReceivedEventHandler(dataReceivedError);
					p.OutputDataReceived += new DataReceivedEventHandler(dataReceivedOutput);

					p.Start();

					// Stored so Break and Kill can look the process up by id from another thread.
					_Args.ProcessId = p.Id;

					if (OnProcessStarted != null)
						OnProcessStarted(this, _Args);

					// Assigned before reading begins so the first callback can already write
					// Input.
					_StandardInput = p.StandardInput;
					p.BeginOutputReadLine();
					p.BeginErrorReadLine();

					State = ProcessState.Running;
					// With asynchronous reading, the parameterless WaitForExit also waits for both
					// streams to end, so all lines are collected before the counts below.
					p.WaitForExit();
					State = ProcessState.Stopping;

					p.OutputDataReceived -= new DataReceivedEventHandler(dataReceivedOutput);
					p.ErrorDataReceived -= new DataReceivedEventHandler(dataReceivedError);
				}

				// The flags combine: output on both streams gives Error | Success, which is 3,
				// equal to Both; no output on either gives None.
				if (StandardError.Count > 0)
				{
					_Args.Result |= ProcessResult.Error;
					_Args.Error = StandardErrorText;
				}

				if (StandardOutput.Count > 0)
				{
					_Args.Result |= ProcessResult.Success;
					_Args.Output = StandardOutputText;
				}
			}
			catch (Exception x)
			{
				if (OnError != null)
					OnError(this, new ExecuteErrorArgs(x));

				// Failed (8) replaces any flags set before the exception.
				_Args.Result = ProcessResult.Failed;
			}
			finally
			{
				_WaitHandleOutput.Close();
				_WaitHandleError.Close();

				if (_StandardInput != null)
				{
					_StandardInput.Close();
					_StandardInput.Dispose();
					_StandardInput = null;
				}

				// The finally block runs after success or failure, so State returns to Idle and
				// OnProcessStopped reports either result.
				State = ProcessState.Idle;

				if (OnProcessStopped != null)
					OnProcessStopped(this, _Args);
			}

			// Cleared after the stop event, so Break and Kill do nothing once Execute returns.
			_Args = null;
		}

		/// <summary>
		/// Ends the process at once, without a console event. GetProcessById throws if the process
		/// has already exited, and that is not caught here.
		/// </summary>
		internal void Kill()
		{
			if (_Args != null)
			{
				using (var xProcess = Process.GetProcessById(_Args.ProcessId))
					xProcess.Kill();
			}
		}
		#endregion Public Methods

		#region Properties

		public string Arguments { get; set; }

		public FileInfo Command { get; set; }

		/// <summary>
		/// Starting and Stopping count as not running, so this is true only from the start of
		/// reading until the process exits.
		/// </summary>
		public bool IsRunning
		{
			get { return State == ProcessState.Running; }
		}

		/// <summary>
		/// Never returns null: a missing list is created on access, so setting null yields a fresh
		/// empty list next time.
		/// </summary>
		public List<string> StandardError
		{
			get
			{
				if (_StandardError == null)
					_StandardError = new List<string>();

				return _StandardError;
			}
			set { _StandardError = value; }
		}

		/// <summary>
		/// Puts a line break after each line, including the last, so lines a and b give "a", break,
		/// "b", break.
		/// </summary>
		public string StandardErrorText
		{
			get
			{
				StringBuilder xBuilder = new StringBuilder();

				foreach (var xRow in StandardError)
					xBuilder.AppendLine(xRow);

				return xBuilder.ToString();
			}
		}

		public List<string> StandardOutput
		{
			get
			{
				if (_StandardOutput == null)
					_StandardOutput = new List<string>();

				return _StandardOutput;
			}
			set { _StandardOutput = value; }
		}

		/// <summary>
		/// Same joining as StandardErrorText; Execute copies it into ExecuteCommandArgs.Output.
		/// </summary>
		public string StandardOutputText
		{
			get
			{
				StringBuilder xBuilder = new StringBuilder();

				foreach (var xRow in StandardOutput)
					xBuilder.AppendLine(xRow);

				return xBuilder.ToString();
			}
		}

		public ProcessState State { get; set; }

		#endregion Properties
	}
}
