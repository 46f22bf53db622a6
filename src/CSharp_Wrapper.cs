/*
 * Wraps the native ssapi.dll library for managed callers through P/Invoke, and defines the enums
 * and constant tables that its calls take and return. SS_ApiEx holds one native handle, which the
 * connect call fills in. Every native call except SS_Init passes that handle and returns the
 * native status code unchanged. Connect packs the asset attributes into a byte buffer of
 * null-terminated strings. When a callback was supplied, Connect also starts a thread that keeps
 * waiting for incoming data and forwards each result to that callback. Connect flags, debug level
 * and routing must be set before Connect, the only place they are read.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.Threading;

//
//SmartSystem Defines
//
namespace Intermec.DeviceManagement.SmartSystem
{
    /// <summary>
    /// IsConnected returns the marshaled result of SS_IsConnected directly as this enum, so each
    /// member's number must match the native value.
    /// </summary>
    public enum SS_CONNECTION_STATE
    {
        SS_DISCONNECTED = 0,
        SS_CONNECTED = 1,
        SS_CONNECTING = 2,
    };

    /// <summary>
    /// LogEvent takes severity as an int, so callers cast these members when logging.
    /// </summary>
    public enum SS_Severity
    {
        S_ERROR = 1,
        S_WARNING = 2,
        S_INFO = 3,
        S_DEBUG = 4
    };

    /// <summary>
    /// FileCopy casts the chosen mode to a byte before handing it to the native copy calls, so
    /// every value here must fit in 0 to 255.
    /// </summary>
    public enum SS_FTM_Mode
    {
        MODE_APPEND = 0,
        MODE_OVERWRITE = 1,
        MODE_NO_OVERWRITE = 2
    };

    /// <summary>
    /// SetVirtualRtWState passes these states unchanged to SS_SetVirtualRtWStateW.
    /// </summary>
    public enum SS_RtW_State
    {
        OFF = 0,
        ON = 1,
        BLINK = 2
    };

    /// <summary>
    /// Action names that callers pass as sAction to DoAction. When a wait fails, the callback
    /// thread reports the action "Exception", which is not listed here.
    /// </summary>
    public class SS_Action
    {
        public const string SET = "Set";
        public const string SET_RESP = "SetResp";
        public const string GET = "Get";
        public const string GET_RESP = "GetResp";
        public const string SUBSCRIBE = "Subscribe";
        public const string UNSUBSCRIBE = "Unsubscribe";
        public const string NOTIFY = "Notify";
        public const string INIT = "@@INIT@@";
        public const string CLEANUP = "@@CLEANUP@@";
    };

    public class SS_Defs
    {
        /// <summary>
        /// 0xFFFFFFFF is the largest UInt32 value. The wrapper's timeout parameters are UInt32, so
        /// this UInt64 constant must be cast before it is passed.
        /// </summary>
        public const UInt64 INDEFINITE_TIMEOUT = 0xFFFFFFFF;
        public const Int32 SS_SYSTEM_NUM = 20;
    };

    public class SS_Connection_Flags
    {
        /// <summary>
        /// The mask covers bits 16 to 19, so only four bits of a debug level survive in the flags.
        /// </summary>
        public const UInt64 CONNECT_FLAG_DEBUG = 0x000F0000;
        public const UInt64 CONNECT_FLAG_DEBUG_OFFSET = 16;
        public const UInt64 CONNCET_FLAG_RESOURCE_ACTIONS = 0x00000001;
        public const UInt64 CONNECT_FLAG_NON_ROUTABLE = 0x00000002;
    };

    /// <summary>
    /// Codes returned unchanged by the wrapper methods; E_SUCCESS is 0. The callback thread treats
    /// E_SSAPI_RCV_TIMEOUT as recoverable and substitutes E_SSAPI_OPERATION_FAILED when the native
    /// wait throws.
    /// </summary>
    public class SS_Errors
    {
        public const UInt32 E_SUCCESS = 0;
        public const UInt32 E_ICCE_OPEN_INPUT_FAILED = 0xC0E00001;
        public const UInt32 E_ICCE_READ_INPUT_FAILED = 0xC0E00002;
        public const UInt32 E_ICCE_PARSE_INPUT_FAILED = 0xC0E00003;
        public const UInt32 E_ICCE_OPEN_OUTPUT_FAILED = 0xC0E00004;
        public const UInt32 E_ICCE_WRITE_OUTPUT_FAILED = 0xC0E00005;
        public const UInt32 E_ICCE_UNRECOGNIZED_XML_TAG = 0xC0E00006;
        public const UInt32 E_ICCE_MISSING_ATTRIBUTE = 0xC0E00007;
        public const UInt32 E_ICCE_TAG_OUT_OF_CONTEXT = 0xC0E00008;
        public const UInt32 E_ICCE_BAD_NAME = 0xC0E00009;
        public const UInt32 E_ICCE_BAD_VALUE = 0xC0E0000A;
        public const UInt32 E_ICCE_BAD_INSTANCE = 0xC0E0000B;
        public const UInt32 E_ICCE_VERSION_MISMATCH = 0xC0E0000C;
        public const UInt32 E_ICCE_SERVICE_IS_UNAVAILABLE = 0xC0E0000D;
        public const UInt32 E_ITCCONFIG_OPERATION_FAILED = 0xC0E10001;
        public const UInt32 E_ITCCONFIG_OPEN_CONN_FAILED = 0xC0E10002;
        public const UInt32 E_ITCCONFIG_SEND_REQ_FAILED = 0xC0E10003;
        public const UInt32 E_ITCCONFIG_RCV_RESP_FAILED = 0xC0E10004;
        public const UInt32 E_ITCCONFIG_RCV_TIMEOUT = 0xC0E10005;
        public const UInt32 E_ITCCONFIG_RCV_BUFFER_TOO_SMALL = 0xC0E10006;
        public const UInt32 E_ITCCONFIG_CONN_NOT_OPENED = 0xC0E10007;
        public const UInt32 E_ITCCONFIG_READ_FILE_FAILED = 0xC0E10008;
        public const UInt32 E_ITCCONFIG_CREATE_DOM_FAILED = 0xC0E10009;
        public const UInt32 E_ITCCONFIG_OPEN_FILE_FAILED = 0xC0E1000A;
        public const UInt32 E_SSAPI_OPERATION_FAILED = 0xC0E10021;
        public const UInt32 E_SSAPI_OPEN_CONN_FAILED = 0xC0E10022;
        public const UInt32 E_SSAPI_SEND_REQ_FAILED = 0xC0E10023;
        public const UInt32 E_SSAPI_RCV_RESP_FAILED = 0xC0E10024;
        public const UInt32 E_SSAPI_RCV_TIMEOUT = 0xC0E10025;
        public const UInt32 E_SSAPI_RCV_BUFFER_TOO_SMALL = 0xC0E10026;
        public const UInt32 E_SSAPI_CONN_NOT_OPENED = 0xC0E10027;
        public const UInt32 E_SSAPI_READ_FILE_FAILED = 0xC0E10028;
        public const UInt32 E_SSAPI_CREATE_DOM_FAILED = 0xC0E10029;
        public const UInt32 E_SSAPI_OPEN_FILE_FAILED = 0xC0E1002A;
        public const UInt32 E_SSAPI_XML_MATCH_NOT_FOUND = 0xC0E1002B;
        public const UInt32 E_SSAPI_NO_MORE_CONNECTION_ALLOWED = 0xC0E1002C;
        public const UInt32 E_SSAPI_SYS_RSC_ALLOC_FAILED = 0xC0E1002D;
        public const UInt32 E_SSAPI_MISSING_REQUIRED_PARM = 0xC0E1002E;
        public const UInt32 E_SSAPI_INVALID_EVENT = 0xC0E1002F;
        public const UInt32 E_SSAPI_TIMEOUT = 0xC0E10030;
        public const UInt32 E_SSAPI_MALFORMED_XML = 0xC0E10031;
        public const UInt32 E_SSAPI_INVALID_PARM = 0xC0E10032;
        public const UInt32 E_SSAPI_FUNCTION_UNAVAILABLE = 0xC0E10033;
    };
}

//
//
//Main SS C# interface
//
//
namespace Intermec.DeviceManagement.SmartSystem
{
	//Asset Info
	public struct SsAssetAttribute
	{
		/// <summary>
		/// Connect reads the Length of Name and Value and ASCII-encodes both, so each must be
		/// non-null, with one byte per character, for assets given to a connecting instance.
		/// </summary>
		public string Name;
		public string Value;

		public SsAssetAttribute(string Name, string Value)
		{
			this.Name = Name;
			this.Value = Value;
		}

	}


	//Main C# Class
	public class SS_ApiEx
	{
		/// <summary>
		/// Filled by the native connect call through its out parameter and reset to 0 by
		/// Disconnect. It is passed to every native call except SS_Init.
		/// </summary>
		private int m_handle;
		private string m_sComponentName;
		private SsAssetAttribute[] m_assets;
		/// <summary>
		/// Invoked on the callback thread, not on the caller's thread. Obj is the wrapper instance
		/// that received the data.
		/// </summary>
		public delegate void Event_Callback(string sDeviceName, string sComponentName, string sMsgId,
			string sAction, string sEventData, SS_ApiEx Obj);
		private Event_Callback m_Callback;
		/// <summary>
		/// Used only by the DoAction overloads that take no explicit timeout. It stays 0 unless the
		/// property is set.
		/// </summary>
		private UInt32 m_uiActionTimeout;
		/// <summary>
		/// Built up only by OR in the property setters and read only in Connect.
		/// </summary>
		private UInt32 m_uiConnectFlags;
		private Thread m_CallbackThread;

		//external API wrappers


		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_ConnectEX_CF(out int handle, string componentName, UInt32 timeOut,
			Byte[] assetInfoArray, int assetInfoArraySize, bool fStartCallback, UInt32 ulConnectFlags);

		/// <summary>
		/// The StringBuilders receive the output strings, and their capacities are fixed in
		/// CallbackThread.
		/// </summary>
		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_WaitForData_CF(
			int handle,
			StringBuilder pszDeviceName,
			StringBuilder pszComponentName,
			StringBuilder pszMsgId,
			StringBuilder pszAction,
			StringBuilder pszEventData);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_Disconnect(int handle);

		/// <summary>
		/// pReturnedDataSize is passed by reference, so the caller supplies the buffer size and the
		/// native side may update it.
		/// </summary>
		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_DoActionW(
			int handle,
			string DestDevice,
			string Action,
			string ActionData,
			StringBuilder ReturnedData,
			ref int pReturnedDataSize,
			string MsgId,
			UInt32 timeOut,
			string DestComponent);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_SetVirtualRtWStateW(int handle, SS_RtW_State state, string szReason);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_LogEventW(int handle,
		int severity,
		int messageNum,
		string functionName,
		int lineNumber,
		int optArgArraySize,
		string[] optArgArray,
		string[] indArray,
		int systemRC);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_RegisterEventW(int handle, string sEvent);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_UnRegisterEventW(int handle, string sEvent);
		
		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_SetEventW(int handle, string sEvent, string sEventMessage);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_RegisterGroupW(int handle, string szGroupName);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_UnRegisterGroupW(int handle, string szGroupName);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_FileCopyEX_W(int handle,
			string SourceFileName, string DestFileName, string DestDevice,
			byte TransferMode, byte priority, byte Cost, Int32 TimeToLive, string DestComponent);

		
		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_FileCopyW(int handle, string SourceFileName, string DestFileName, string DestDevice,
			byte TransferMode, byte Cost, Int32 TimeToLive, string DestComponent);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern SS_CONNECTION_STATE SS_IsConnected(int handle);

		/// <summary>
		/// The returned data comes back through a ref string, not a StringBuilder, and its size
		/// through a ref int.
		/// </summary>
		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_DoConfigFromFileW(int handle,string pInCfgFileName, string pOutCfgFileName,
			ref string pszReturnedData, ref int pReturnedDataSize, UInt32 timeout);

		/// <summary>
		/// The only native call here that takes no connection handle.
		/// </summary>
		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_Init(Byte[] Key, Int32 keySize);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_Add_ProxyW(int handle, string pszDestDevice, string pszDestComponent);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_Remove_ProxyW(int handle, string pszDestDevice, string pszDestComponent);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_Add_AliasW(int handle, string pszDestComponent);

		[DllImport("ssapi.dll", CharSet = CharSet.Unicode)]
		private static extern UInt32 SS_Remove_AliasW(int handle, string pszDestComponent);
		

		public UInt32 ActionTimeout
		{
			get { return this.m_uiActionTimeout; }
			set { this.m_uiActionTimeout = value; }
		}

		public UInt32 ConnectFlags
		{
			// Write-only and cumulative: each set ORs more bits in, so a flag, once set, stays set
			// for every later Connect on this instance.
			set {this.m_uiConnectFlags |= value; }
		}
		public Int64 DebugLevel
		{
			// The level is shifted into bits 16 to 19 and masked. For example, 3 becomes 0x30000,
			// while 20 (0x14) becomes 0x140000 and masks down to 0x40000, that is level 4.
			set { this.m_uiConnectFlags |= (UInt32)((value << (int)SS_Connection_Flags.CONNECT_FLAG_DEBUG_OFFSET) & (Int64)SS_Connection_Flags.CONNECT_FLAG_DEBUG ); }
		}
		public Int64 ConnectNonRoutable
		{
			// Only bit 0 of the value matters: 1 shifts to 2 and sets CONNECT_FLAG_NON_ROUTABLE,
			// while 0 adds nothing.
			set { this.m_uiConnectFlags |= (UInt32)((value << 1) & (Int64)SS_Connection_Flags.CONNECT_FLAG_NON_ROUTABLE); }
		}

		/// <summary>
		/// With no assets and no callback, Connect sends a null asset buffer with count 0 and
		/// starts no thread.
		/// </summary>
		public SS_ApiEx(string sComponentName)
		{
			this.m_handle = 0;
			this.m_sComponentName = sComponentName;
			this.m_Callback = null;
		}

		/// <summary>
		/// A non-null Callback makes Connect start the callback thread after a successful connect.
		/// </summary>
		public SS_ApiEx(string sComponentName, SsAssetAttribute[] assets, Event_Callback Callback)
		{
			this.m_handle = 0;
			this.m_sComponentName = sComponentName;
			this.m_assets = assets;
			this.m_Callback = Callback;
		}
		/// <summary>
		/// Forwards to m_Callback and adds this instance as the last argument; the handle argument
		/// is not passed on.
		/// </summary>
		private void callback(int handle, string sDeviceName, string sComponentName, string sMsgId,
			string sAction, string sEventData)
		{
			m_Callback(sDeviceName, sComponentName, sMsgId, sAction, sEventData, this);
		}
		public UInt32 Connect(UInt32 timeout)
		{
			UInt32 returnCode = SS_Errors.E_SUCCESS;
			//Convert SmartSystem structures to simple string arrays
			{
				// Each asset takes its name and value plus one terminator each, and the whole list
				// takes two more bytes. For example, the asset ("ab", "xyz") needs 2 + 3 + 4 = 9
				// bytes.
				int iAssetArraySize = m_assets == null ? 0 : m_assets.Length; //# assets
				int iAssetStringSize = 0;
				if (iAssetArraySize > 0)
				{
					//2 UTF& string terminating character
					iAssetStringSize = 2;
					//count the size of the strings
					for (int i = 0; i < iAssetArraySize; i++)
					{
						iAssetStringSize += m_assets[i].Name.Length + 1;
						iAssetStringSize += m_assets[i].Value.Length + 1;
					}
				}

				//alloc storage needed
				Byte[] BytepAssetsInfoArray = null;
				if (iAssetArraySize > 0)
				{
					// New byte arrays start zeroed, and the terminators after each string rely on
					// that. For ("ab", "xyz"): the name goes to 0–1, iPtr becomes 3 and byte 3 is
					// zeroed, then "xyz" overwrites 3–5. iPtr then becomes 7 and 8, giving a b 0 x
					// y z 0 0 0 across the nine bytes.
					BytepAssetsInfoArray = new Byte[iAssetStringSize];
					
					//set pointer to start of memory
					int iPtr = 0;

					//Build the array of strings SmartSystem expects
					for (int i = 0; i < iAssetArraySize; i++)
					{
						byte[] name = Encoding.ASCII.GetBytes(m_assets[i].Name);
						byte[] value = Encoding.ASCII.GetBytes(m_assets[i].Value);
						name.CopyTo(BytepAssetsInfoArray, iPtr);
						iPtr += m_assets[i].Name.Length + 1;
						BytepAssetsInfoArray.SetValue((byte)0, iPtr);
						value.CopyTo(BytepAssetsInfoArray, iPtr);
						iPtr += m_assets[i].Value.Length + 1;
						BytepAssetsInfoArray.SetValue((byte)0, iPtr);
					}
					iPtr++;
					BytepAssetsInfoArray.SetValue((byte)0, iPtr);
				}

				//try to connect to Smart System
				returnCode = SS_ConnectEX_CF(out m_handle, m_sComponentName, timeout, BytepAssetsInfoArray,
                    iAssetArraySize, m_Callback != null, m_uiConnectFlags);

				// The thread starts only when the connect succeeded and a callback exists, which
				// matches the bool that was passed to the native call.
				if (returnCode == SS_Errors.E_SUCCESS && m_Callback != null)
				{
					// A new Thread is a foreground thread by default, so while its loop runs it
					// keeps the process alive.
					this.m_CallbackThread = new Thread(this.CallbackThread);
					m_CallbackThread.Start();
				}
			}
			return (returnCode);
		}
		//Callback thread
		private void CallbackThread()
		{
			UInt32 RetCode = SS_Errors.E_SUCCESS;
			// Fixed capacities of 25, 25, 25, 80 and 32768 characters. The same builders are
			// reused on every wait.
			StringBuilder DeviceName = new StringBuilder(25);
			StringBuilder ComponentName = new StringBuilder(25);
			StringBuilder MsgId = new StringBuilder(25);
			StringBuilder Action = new StringBuilder(80);
			StringBuilder EventData = new StringBuilder(1024 * 32);

			// The loop ends on the first failure code other than E_SSAPI_RCV_TIMEOUT. Each
			// failure, including a timeout, is first reported to the callback as action
			// "Exception" with the code in decimal; a timeout appears as "RC = 3235971109".
			while (RetCode == SS_Errors.E_SUCCESS)
			{
				//Get the events as they are returned.
				try
				{
					//Wait for data to be returned - we will return when data is received
					RetCode = SS_WaitForData_CF(m_handle, DeviceName, ComponentName, MsgId, Action, EventData);
				}
				catch (System.Exception)
				{
					//An exception means something bad happened (SS probably disconnected)
					RetCode = SS_Errors.E_SSAPI_OPERATION_FAILED;
				}

				if (RetCode == SS_Errors.E_SUCCESS)
				{
					m_Callback(DeviceName.ToString(), ComponentName.ToString(), MsgId.ToString(),
						Action.ToString(), EventData.ToString(), this);
				}

				else
				{
					//This probably means we disconnected
					m_Callback("", "", "", "Exception", "RC = " + RetCode.ToString(), this);
					// After the timeout has been reported, resetting the code keeps the loop
					// waiting.
					if (RetCode == SS_Errors.E_SSAPI_RCV_TIMEOUT)
					{
						//try to recover
						RetCode = SS_Errors.E_SUCCESS;
					}
				}
			}
		}

		public UInt32 Disconnect()
		{
			// The callback thread is not stopped here. Its loop ends only when the wait returns a
			// failure code other than the receive timeout.
			UInt32 returnCode = SS_Disconnect(m_handle);
			m_handle = 0;
			return (returnCode);
		}
		
		/// <summary>
		/// sMessageID comes second in this signature but is passed after the size to the native
		/// call. The caller controls the buffer, size, timeout and destination component.
		/// </summary>
		public UInt32 DoAction(string sDestDevice, string sMessageID, string sAction, string sActionXml, StringBuilder sbOutBuf,
			ref Int32 iReturnedDataSize, UInt32 uiTimeout, string sDestComponent)
		{
			return (SS_DoActionW(m_handle, sDestDevice, sAction, sActionXml, sbOutBuf,
				ref iReturnedDataSize, sMessageID, uiTimeout, sDestComponent));
		}
		public UInt32 DoAction(string sDestDevice, string sAction, string sActionXml, StringBuilder sbOutBuf)
		{
			// The builder's capacity is passed as the available size. Any size the native side
			// writes back goes into this local and is discarded.
			int iReturnedDataSize = sbOutBuf.Capacity;
			return (SS_DoActionW(m_handle, sDestDevice, sAction, sActionXml, sbOutBuf,
				ref iReturnedDataSize, null, this.m_uiActionTimeout, null));
		}
		public UInt32 DoAction(string sDestDevice, string sAction, string sActionXml, StringBuilder sbOutBuf, string sDestComponent)
		{
			int iReturnedDataSize = sbOutBuf.Capacity;
			return (SS_DoActionW(m_handle, sDestDevice, sAction, sActionXml, sbOutBuf,
				ref iReturnedDataSize, null, this.m_uiActionTimeout, sDestComponent));
		}
		public UInt32 DoAction(string sDestDevice, string sAction, string sActionXml, string sDestComponent)
		{
			// Passes no output buffer and a size of 0, so no returned data can be received.
			int iReturnedDataSize = 0;
			return (SS_DoActionW(m_handle, sDestDevice, sAction, sActionXml, null,
				ref iReturnedDataSize, null, this.m_uiActionTimeout, sDestComponent));
		}
		public UInt32 SetVirtualRtWState(SS_RtW_State state, string reason)
		{
			return (SS_SetVirtualRtWStateW(m_handle, state, reason));
		}

		public UInt32 LogEvent(int iSeverity, int iMessageNum, string sFunctionName,
			int iLineNum, int iSystemRC, string[] optArgArray, string[] indArray)
		{
			// The argument count comes only from optArgArray; indArray is passed as given, and a
			// null optArgArray gives a count of 0.
			int iOptArgArraySize =(optArgArray == null ) ? 0 : optArgArray.Length;
			return (SS_LogEventW(m_handle, iSeverity, iMessageNum, sFunctionName,
				iLineNum, iOptArgArraySize, optArgArray, indArray, iSystemRC));
		}
		public UInt32 LogEvent(int iSeverity, int iMessageNum, string sFunctionName,
			int iLineNum, int iSystemRC)
		{
			// Passes no optional arguments and uses the caller's system return code.
			return (SS_LogEventW(m_handle, iSeverity, iMessageNum, sFunctionName,
				iLineNum, 0, null, null, iSystemRC));
		}
		public UInt32 LogEvent(int iSeverity, int iMessageNum, string sFunctionName,
			int iLineNum)
		{
			// Passes no optional arguments and a system return code of 0.
			return (SS_LogEventW(m_handle, iSeverity, iMessageNum, sFunctionName,
				iLineNum, 0, null, null, 0));
		}


		public UInt32 RegisterEvent(string sEventName)
		{
			return (SS_RegisterEventW(m_handle, sEventName));
		}

		public UInt32 UnRegisterEvent(string sEventName)
		{
			return (SS_UnRegisterEventW(m_handle, sEventName));
		}

		public UInt32 SetEvent(string sEvent, string sEventMessage)
		{
			return (SS_SetEventW(m_handle, sEvent, sEventMessage));
		}
		public UInt32 RegisterGroup(string sGroupName)
		{
			return (SS_RegisterGroupW(m_handle, sGroupName));
		}

		public UInt32 UnRegisterGroup(string sGroupName)
		{
			return (SS_UnRegisterGroupW(m_handle, sGroupName));
		}

		public UInt32 FileCopy(string sSourceFileName, string sDestFileName, string sDestDevice,
			SS_FTM_Mode bCopyMode, byte iCost, int iTimeout, byte iPriority, string sDestComponent)
		{
			// The parameter order differs from the native order: the wrapper takes cost, timeout
			// and priority, while the native call receives priority before cost.
			return (SS_FileCopyEX_W(m_handle, sSourceFileName, sDestFileName, sDestDevice,
				(byte)(bCopyMode), iPriority, iCost, iTimeout, sDestComponent));
		}

		public UInt32 FileCopy(string sSourceFileName, string sDestFileName, string sDestDevice,
			SS_FTM_Mode bCopyMode, int iTimeout)
		{
			// Passes a cost of 0 and a null destination component.
			return (SS_FileCopyW(m_handle, sSourceFileName, sDestFileName, sDestDevice,
				(byte)(bCopyMode), 0, iTimeout, null));
		}

		public UInt32 FileCopy(string sSourceFileName, string sDestFileName, string sDestDevice,
			SS_FTM_Mode bCopyMode, byte iCost, int iTimeout)
		{
			return (SS_FileCopyW(m_handle, sSourceFileName, sDestFileName, sDestDevice,
				(byte)(bCopyMode), iCost, iTimeout, null));
		}

		public SS_CONNECTION_STATE IsConnected()
		{
			return (SS_IsConnected(m_handle));
		}

		public UInt32 DoConfigFromFile(string InCfgFileName, string OutCfgFileName, ref string ReturnedData,
			ref int ReturnedDataSize, UInt32 timeout)
		{
			// Passes the file names, timeout and ref parameters straight through to
			// SS_DoConfigFromFileW.
			return (SS_DoConfigFromFileW(m_handle, InCfgFileName, OutCfgFileName, ref ReturnedData,
				ref ReturnedDataSize, timeout));
		}

		/// <summary>
		/// key.Length is read first, so a null key throws here before any native call.
		/// </summary>
		public UInt32 Init(Byte[] key)
		{
			return (SS_Init(key, key.Length));
		}

		public UInt32 AddProxy(string sDestDevice, string sDestComponent)
		{
			// Proxy and alias calls below pass their strings through unchanged with the current
			// handle.
			return (SS_Add_ProxyW(m_handle, sDestDevice, sDestComponent));
		}

		public UInt32 RemoveProxy(string sDestDevice, string sDestComponent)
		{
			return (SS_Remove_ProxyW(m_handle, sDestDevice, sDestComponent));
		}

		public UInt32 AddAlias(string sDestComponent)
		{
			return (SS_Add_AliasW(m_handle, sDestComponent));
		}

		public UInt32 RemoveAlias(string sDestComponent)
		{
			return (SS_Remove_AliasW(m_handle, sDestComponent));
		}
	}
}

//
//end Smart Systems Interface
//
