/*
 * Enums for ProcessExec: console control events whose numbers go unchanged to
 * GenerateConsoleCtrlEvent, result flags, and run states.
 */
namespace SolsaNor.Tools
{
  public enum BreakMethod : uint
  {
    CtrlC = 0,
    CtrlBreak = 1,
    CtrlClose = 2,
    CtrlLogoff = 5,
    CtrlShutdown = 6
  }

	public enum ProcessResult : int
	{
		None,
		Success,
		Error,
		Both,
		Failed = 8
	}
	public enum ProcessState : int
	{
		Idle,
		Starting,
		Running,
		Stopping,
	}

}
