/*
 * Checks request routing between components connected in one process. A direct GET returns the
 * asset value, while an undersized reply buffer, a silent target and an unknown name each give
 * their own error. Aliases and proxies forward to the component holding them, group messages reach
 * every member, and the low bit of ConnectNonRoutable hides a component. Each test disconnects
 * every connection it opened in finally.
 */
using System.Linq;
using System.Text;
using Intermec.DeviceManagement.SmartSystem;
using Xunit;

public class ActionTests
{
	/// <summary>Connects a component that answers each Get with the value of the asset its data names.</summary>
	static SS_ApiEx Agent(string sComponentName)
	{
		var assets = new[] { new SsAssetAttribute("Model", "CK65"), new SsAssetAttribute("Serial", "42") };
		var agent = new SS_ApiEx(sComponentName, assets, (device, component, msgId, action, data, obj) =>
		{
			int size = 0;
			if (action == SS_Action.GET)
				obj.DoAction("", msgId, SS_Action.GET_RESP, assets.First(a => a.Name == data).Value, null,
					ref size, 0, component);
		});
		Assert.Equal(SS_Errors.E_SUCCESS, agent.Connect(1000));
		return agent;
	}

	static SS_ApiEx Connected(string sComponentName, Inbox inbox)
	{
		// A null inbox connects with no callback, so such a component can send but answers
		// nothing.
		var api = new SS_ApiEx(sComponentName, null, inbox == null ? null : inbox.Callback);
		Assert.Equal(SS_Errors.E_SUCCESS, api.Connect(1000));
		return api;
	}

	[Fact]
	public void RequestGetsTheReplyOrAnError()
	{
		var agent = Agent("ReplyAgent");
		// Its callback only records messages, so requests to it are never answered and time out.
		var silent = Connected("ReplySilent", new Inbox());
		var console = Connected("ReplyConsole", null);
		try
		{
			console.ActionTimeout = 5000;
			var sb = new StringBuilder(64);
			Assert.Equal(SS_Errors.E_SUCCESS, console.DoAction("", SS_Action.GET, "Serial", sb, "ReplyAgent"));
			Assert.Equal("42", sb.ToString());

			// The reply "42" needs a size of 3 where 2 is offered, so the call fails and writes
			// the needed size back through size.
			int size = 2;
			Assert.Equal(SS_Errors.E_SSAPI_RCV_BUFFER_TOO_SMALL, console.DoAction("", null, SS_Action.GET,
				"Serial", new StringBuilder(2), ref size, 5000, "ReplyAgent"));
			Assert.Equal(3, size);

			// Shortened so the unanswered request to ReplySilent gives up after 100 ms instead of
			// five seconds.
			console.ActionTimeout = 100;
			Assert.Equal(SS_Errors.E_SSAPI_RCV_TIMEOUT, console.DoAction("", SS_Action.GET, "Serial", sb, "ReplySilent"));
			// No component of this name is connected, so sending fails outright rather than
			// waiting.
			Assert.Equal(SS_Errors.E_SSAPI_SEND_REQ_FAILED, console.DoAction("", SS_Action.GET, "Serial", sb, "ReplyNobody"));
		}
		finally
		{
			agent.Disconnect();
			silent.Disconnect();
			console.Disconnect();
		}
	}

	[Fact]
	public void AliasesAndProxiesRouteToTheirHolder()
	{
		var agent = Agent("RouteAgent");
		var console = Connected("RouteConsole", null);
		try
		{
			console.ActionTimeout = 5000;
			var sb = new StringBuilder(64);
			Assert.Equal(SS_Errors.E_SUCCESS, agent.AddAlias("RouteInventory"));
			Assert.Equal(SS_Errors.E_SUCCESS, console.DoAction("", SS_Action.GET, "Model", sb, "RouteInventory"));
			Assert.Equal("CK65", sb.ToString());
			Assert.Equal(SS_Errors.E_SUCCESS, agent.RemoveAlias("RouteInventory"));
			Assert.Equal(SS_Errors.E_SSAPI_SEND_REQ_FAILED, console.DoAction("", SS_Action.GET, "Model", sb, "RouteInventory"));
			// Removing an alias that is already gone is rejected as an invalid parameter.
			Assert.Equal(SS_Errors.E_SSAPI_INVALID_PARM, agent.RemoveAlias("RouteInventory"));

			// With the proxy added, a request with device name dock-7 and no component name
			// reaches the agent.
			Assert.Equal(SS_Errors.E_SUCCESS, agent.AddProxy("dock-7", null));
			sb.Clear();
			Assert.Equal(SS_Errors.E_SUCCESS, console.DoAction("dock-7", SS_Action.GET, "Serial", sb));
			Assert.Equal("42", sb.ToString());
			Assert.Equal(SS_Errors.E_SUCCESS, agent.RemoveProxy("dock-7", null));
			Assert.Equal(SS_Errors.E_SSAPI_SEND_REQ_FAILED, console.DoAction("dock-7", SS_Action.GET, "Serial", sb));
		}
		finally
		{
			agent.Disconnect();
			console.Disconnect();
		}
	}

	[Fact]
	public void GroupRequestReachesEveryMember()
	{
		Inbox first = new Inbox(), second = new Inbox();
		var a = Connected("GroupFirst", first);
		var b = Connected("GroupSecond", second);
		try
		{
			a.RegisterGroup("Scanners");
			b.RegisterGroup("Scanners");
			Assert.Equal(SS_Errors.E_SUCCESS, a.DoAction("", "Scan", "go", "Scanners"));
			Assert.Equal(new[] { "localhost", "GroupFirst", "Scan", "go" },
				first.Next().Where((field, i) => i != 2));
			Assert.Equal("go", second.Next()[4]);

			Assert.Equal(SS_Errors.E_SUCCESS, a.UnRegisterGroup("Scanners"));
			a.DoAction("", "Scan", "again", "Scanners");
			Assert.Equal("again", second.Next()[4]);
			// After leaving the group, the first member gets nothing within 200 ms.
			Assert.False(first.Messages.TryTake(out _, 200));
		}
		finally
		{
			a.Disconnect();
			b.Disconnect();
		}
	}

	[Fact]
	public void OnlyTheLowBitOfConnectNonRoutableCounts()
	{
		// ConnectNonRoutable 1 has the low bit set and 2 does not, so only NonRoutable1 is
		// unreachable, yet it can still send to NonRoutable2.
		var hidden = new SS_ApiEx("NonRoutable1", null, new Inbox().Callback) { ConnectNonRoutable = 1 };
		var shown = new SS_ApiEx("NonRoutable2", null, new Inbox().Callback) { ConnectNonRoutable = 2 };
		hidden.Connect(1000);
		shown.Connect(1000);
		try
		{
			Assert.Equal(SS_Errors.E_SSAPI_SEND_REQ_FAILED, shown.DoAction("", "Scan", "go", "NonRoutable1"));
			Assert.Equal(SS_Errors.E_SUCCESS, hidden.DoAction("", "Scan", "go", "NonRoutable2"));
		}
		finally
		{
			hidden.Disconnect();
			shown.Disconnect();
		}
	}
}
