/*
 * Handler signatures for ProcessExec events. The start and stop events receive the same
 * ExecuteCommandArgs instance for a run, with its result fields filled in between the two.
 */
namespace SolsaNor.Tools
{
	public delegate void OnErrorEventHandler(object sender, ExecuteErrorArgs e);
	public delegate void OnProcessStartedEventHandler(object sender, ExecuteCommandArgs e);
	public delegate void OnProcessStoppedEventHandler(object sender, ExecuteCommandArgs e);
	public delegate void OnStandardErrorEventHandler(object sender, ExecuteOutputArgs e);
	public delegate void OnStandardOutputEventHandler(object sender, ExecuteOutputArgs e);
}
