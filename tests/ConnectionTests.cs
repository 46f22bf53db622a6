/*
 * Checks a connection's life cycle and the calls made over it: connected and disconnected states,
 * calls failing without a connection, event delivery and unregistering, the severity and
 * ready-to-work state checks, and Init's key argument.
 */
using System;
using Intermec.DeviceManagement.SmartSystem;
using Xunit;

public class ConnectionTests
{
	[Fact]
	public void ConnectWithAssetsAndCallbackThenDisconnectEndsTheCallbackThread()
	{
		var inbox = new Inbox();
		var assets = new[] { new SsAssetAttribute("Model", "CK65"), new SsAssetAttribute("Serial", "42") };
		var api = new SS_ApiEx("Lifecycle", assets, inbox.Callback);
		Assert.Equal(SS_Errors.E_SUCCESS, api.Connect(1000));
		try
		{
			Assert.Equal(SS_CONNECTION_STATE.SS_CONNECTED, api.IsConnected());
		}
		finally
		{
			Assert.Equal(SS_Errors.E_SUCCESS, api.Disconnect());
		}
		Assert.Equal(SS_CONNECTION_STATE.SS_DISCONNECTED, api.IsConnected());
		// Disconnecting sends a final Exception message whose data holds the not-opened return
		// code, and the join shows the callback thread then stops.
		var last = inbox.Next();
		Assert.Equal("Exception", last[3]);
		Assert.Equal("RC = " + SS_Errors.E_SSAPI_CONN_NOT_OPENED, last[4]);
		Assert.True(inbox.CallbackThread.Join(5000));
	}

	[Fact]
	public void CallsWithoutAConnectionFail()
	{
		Assert.Equal(SS_Errors.E_SSAPI_CONN_NOT_OPENED, new SS_ApiEx("NeverConnected").RegisterEvent("Alarm"));
		// An empty component name counts as a missing required parameter.
		Assert.Equal(SS_Errors.E_SSAPI_MISSING_REQUIRED_PARM, new SS_ApiEx("").Connect(1000));
	}

	[Fact]
	public void EventsReachTheComponentsThatHoldThem()
	{
		var inbox = new Inbox();
		var a = new SS_ApiEx("EventSender");
		var b = new SS_ApiEx("EventReceiver", null, inbox.Callback);
		a.Connect(1000);
		b.Connect(1000);
		try
		{
			b.RegisterEvent("Alarm");
			b.RegisterEvent("Door");
			Assert.Equal(SS_Errors.E_SUCCESS, a.SetEvent("Alarm", "hot"));
			// The event name arrives in the message-id slot, and the action is NOTIFY.
			Assert.Equal(new[] { "localhost", "EventSender", "Alarm", SS_Action.NOTIFY, "hot" }, inbox.Next());

			Assert.Equal(SS_Errors.E_SUCCESS, b.UnRegisterEvent("Alarm"));
			a.SetEvent("Alarm", "hotter");
			a.SetEvent("Door", "open");
			// Alarm is no longer held, so the first message after it is Door's.
			Assert.Equal("open", inbox.Next()[4]);
			Assert.Equal(SS_Errors.E_SSAPI_INVALID_EVENT, b.UnRegisterEvent("Alarm"));
		}
		finally
		{
			a.Disconnect();
			b.Disconnect();
		}
	}

	[Fact]
	public void LogEventChecksTheSeverity()
	{
		var api = new SS_ApiEx("Logger");
		api.Connect(1000);
		try
		{
			Assert.Equal(SS_Errors.E_SUCCESS, api.LogEvent((int)SS_Severity.S_WARNING, 7, "Scan", 12, 5,
				new[] { "battery", "low" }, new[] { "1", "2" }));
			// A severity of 9 is rejected as an invalid parameter.
			Assert.Equal(SS_Errors.E_SSAPI_INVALID_PARM, api.LogEvent(9, 7, "Scan", 12));
		}
		finally
		{
			api.Disconnect();
		}
	}

	[Fact]
	public void ReadyToWorkStateChecksTheState()
	{
		var api = new SS_ApiEx("ReadyToWork");
		api.Connect(1000);
		try
		{
			Assert.Equal(SS_Errors.E_SUCCESS, api.SetVirtualRtWState(SS_RtW_State.ON, "ready"));
			// A state value of 5 is not accepted.
			Assert.Equal(SS_Errors.E_SSAPI_INVALID_PARM, api.SetVirtualRtWState((SS_RtW_State)5, "ready"));
		}
		finally
		{
			api.Disconnect();
		}
	}

	[Fact]
	public void InitTakesAKey()
	{
		new SS_ApiEx("Init").Init(new byte[] { 1, 2, 3 });
		// A null key throws instead of returning an error code.
		Assert.Throws<NullReferenceException>(() => new SS_ApiEx("Init").Init(null));
	}
}
