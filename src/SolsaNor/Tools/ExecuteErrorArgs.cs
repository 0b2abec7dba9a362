/*
 * Wraps an exception caught by ProcessExec so OnError handlers can read it.
 */
using System;

namespace SolsaNor.Tools
{
	public class ExecuteErrorArgs : EventArgs
	{
		public ExecuteErrorArgs(Exception Exception)
		{
			this.Exception = Exception;
		}

		public Exception Exception { get; set; }
	}
}
