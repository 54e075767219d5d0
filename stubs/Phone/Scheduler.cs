// Stand-in for the phone's Microsoft.Phone.Scheduler. On the phone the operating system constructs the
// agent and calls OnInvoke; here the phone stand-in (stubs/PhoneHost) and the tests do, and they read
// IsCompleted to see whether the agent called NotifyComplete. Once it is called, the phone ends the agent,
// so nothing still queued on the dispatcher runs.
namespace Microsoft.Phone.Scheduler
{
	public class ScheduledTask
	{
	}

	public abstract class ScheduledTaskAgent
	{
		internal bool IsCompleted { get; private set; }

		protected internal abstract void OnInvoke(ScheduledTask task);

		protected void NotifyComplete()
		{
			IsCompleted = true;
			System.Windows.Deployment.Current.Dispatcher.Queued.Clear();
		}
	}
}
