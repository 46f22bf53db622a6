/*
 * Gives tests a thread-safe queue of callback messages. The connection's callback thread fills it,
 * and Next drains it, failing the test if nothing arrives within five seconds.
 */
using System.Collections.Concurrent;
using System.Threading;
using Intermec.DeviceManagement.SmartSystem;
using Xunit;

/// <summary>Collects what a connection's callback gets: device, component, message id, action, data.</summary>
class Inbox
{
	public readonly BlockingCollection<string[]> Messages = new BlockingCollection<string[]>();
	public Thread CallbackThread;

	public void Callback(string sDeviceName, string sComponentName, string sMsgId, string sAction,
		string sEventData, SS_ApiEx Obj)
	{
		// Kept so a test can join this thread after disconnecting.
		CallbackThread = Thread.CurrentThread;
		Messages.Add(new[] { sDeviceName, sComponentName, sMsgId, sAction, sEventData });
	}

	public string[] Next()
	{
		Assert.True(Messages.TryTake(out string[] message, 5000), "no message came");
		return message;
	}
}
