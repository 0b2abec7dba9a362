/*
 * Asks the user to confirm, then writes the embedded JALSAVAN_BYOD resource to a temporary file
 * and has netsh.exe add it as a wireless profile through ProcessExec. Output and error lines are
 * written to the console as they arrive. The collected output is shown in a message box when netsh
 * stops. An exception thrown by these steps is shown as an alert.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SolsaNor.Tools;
using BringYourOwn.Properties;

namespace BringYourOwn
{
	internal class Program
	{
		private static void Main(string[] args)
		{
			Application.EnableVisualStyles();

			try
			{
				if (Alert(string.Format(Resources.Confirm, "JALSAVAN-BYOD"), MessageBoxIcon.Question, MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					var xNetSh = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "netsh.exe");
					// GetTempFileName creates an empty file, which the resource text then
					// overwrites so netsh can read it by path.
					var xFile = Path.GetTempFileName();

					File.WriteAllText(xFile, Resources.JALSAVAN_BYOD);

					var xExec = new ProcessExec(xNetSh);

					xExec.OnError += OnError;
					xExec.OnStandardError += OnStandardError;
					xExec.OnProcessStopped += OnProcessExecuted;
					xExec.OnStandardOutput += OnStandardOutput;
					xExec.Arguments = string.Format("wlan add profile filename=\"{0}\"", xFile);

					xExec.Execute();
					// Execute blocks until netsh exits, so the file is deleted only after netsh is
					// done with it.
					File.Delete(xFile);
				}
			}
			catch (Exception ex)
			{
				Alert(ex.Message, MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
			}
		}

		private static DialogResult Alert(string Message, MessageBoxIcon Icon = MessageBoxIcon.Exclamation, MessageBoxButtons Buttons = MessageBoxButtons.OK)
		{
			// Indexing with [0] throws if the entry assembly carries no AssemblyTitleAttribute.
			var xTitleAttribute = (AssemblyTitleAttribute)Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), true)[0];

			return MessageBox.Show(Message, xTitleAttribute.Title, Buttons, Icon);
		}

		private static void OnError(object sender, ExecuteErrorArgs e)
		{
			Alert(e.Exception.Message, MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
		}

		private static void OnStandardError(object sender, ExecuteOutputArgs e)
		{
			Console.WriteLine(e.LastOutput);
		}

		private static void OnStandardOutput(object sender, ExecuteOutputArgs e)
		{
			Console.WriteLine(e.LastOutput);
		}

		private static void OnProcessExecuted(object sender, ExecuteCommandArgs e)
		{
			// e.Output is set only when netsh wrote to standard output; otherwise it stays null.
			Alert(e.Output, MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
		}
	}
}
