/*
 * Connects two components of one program, has Console fetch the Serial asset from Agent, and has
 * Console register for an Alarm event that Agent then sets, printing each call's return code.
 * Agent's callback answers requests. Console's callback releases a wait when the notification
 * arrives, so later steps run once the event is seen or five seconds pass.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Intermec.DeviceManagement.SmartSystem;

// Two components of one program: Console asks Agent for an asset and hears an event Agent sets.
var assets = new[] { new SsAssetAttribute("Model", "CK65"), new SsAssetAttribute("Serial", "42") };
var eventSeen = new ManualResetEventSlim();

// Answers a GET by sending GET_RESP back to the sending component with the request's own message
// id, carrying the value of the asset the data names.
var agentApi = new SS_ApiEx("Agent", assets, (device, component, msgId, action, data, obj) =>
{
	Console.WriteLine($"Agent got {action} {msgId} from {device}/{component}: {data}");
	int size = 0;
	if (action == SS_Action.GET)
		obj.DoAction("", msgId, SS_Action.GET_RESP, assets.FirstOrDefault(a => a.Name == data).Value ?? "",
			null, ref size, 0, component);
});
var consoleApi = new SS_ApiEx("Console", null, (device, component, msgId, action, data, obj) =>
{
	Console.WriteLine($"Console got {action} {msgId} from {device}/{component}: {data}");
	if (action == SS_Action.NOTIFY)
		eventSeen.Set();
});
consoleApi.DebugLevel = 3;
consoleApi.ActionTimeout = 5000;

Show("Agent Connect", agentApi.Connect(1000));
Show("Console Connect", consoleApi.Connect(1000));
var reply = new StringBuilder(256);
Show("Console DoAction Get Serial", consoleApi.DoAction("", SS_Action.GET, "Serial", reply, "Agent"));
Console.WriteLine($"Reply: {reply}");
Show("Console RegisterEvent Alarm", consoleApi.RegisterEvent("Alarm"));
Show("Agent SetEvent Alarm", agentApi.SetEvent("Alarm", "hot"));
eventSeen.Wait(5000);
Show("Agent LogEvent", agentApi.LogEvent((int)SS_Severity.S_INFO, 1, "Main", 37));
Show("Agent SetVirtualRtWState ON", agentApi.SetVirtualRtWState(SS_RtW_State.ON, "ready"));
Show("Agent Disconnect", agentApi.Disconnect());
Show("Console Disconnect", consoleApi.Disconnect());
Console.WriteLine($"IsConnected: Agent {agentApi.IsConnected()}, Console {consoleApi.IsConnected()}");

// Prints the code as eight hex digits, so zero shows as 0x00000000.
static void Show(string step, uint rc) => Console.WriteLine($"{step}: 0x{rc:X8}");
