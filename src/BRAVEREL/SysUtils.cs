/*
 * Declares shared types for the rest of the program in several namespaces: delegates, enums and
 * plain value structs, with no executable logic. Two structs set their memory layout explicitly
 * for marshalling to native code. Enums that give explicit numbers keep those values if members
 * are reordered. Enums without them number members from zero in declaration order, so inserting a
 * member shifts the value of every member after it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Cryptography;
using System.Security.Principal;
using System.IO;
using Microsoft.Win32;
using Braverel.SysUtils;

namespace Braverel
{
	namespace WPF
	{
		/// <summary>
		/// Has the same parameters and return type as WPF's HwndSourceHook, so one method can be
		/// written to fit either delegate.
		/// </summary>
		public delegate System.IntPtr OnMessageEventHandler(IntPtr hwnd, System.Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled);
	}

	namespace SysUtils
	{
		/// <summary>
		/// Sequential layout keeps the declared field order when marshalled. The three IntPtr
		/// fields are pointer-sized, so the struct's size differs between 32-bit and 64-bit
		/// processes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WPFMessage
		{
			public System.IntPtr Hwnd;
			public System.Int32 Msg;
			public System.IntPtr WParam;
			public System.IntPtr LParam;
		}

		public enum SplitOperation
		{
			Split,
			Join
		}

		public enum INILineType
		{
			Unknown,
			Section,
			Comment,
			Setting,
			Blank
		}

		public enum EpochTimeEndType
		{
			UnixEpochEnd,
			VideoIPathInfinite
		}

		public enum EscapeSequenceInterpretationType
		{
			None,
			Cs,
			Ascii
		}

		public enum WriteMode
		{
			Memory,
			Disk
		}

		/// <summary>
		/// Values start at 1 and match the counts in the member names, so the number of passes can
		/// be read straight from the value.
		/// </summary>
		public enum ShredOptions
		{
			SingleOverwrite = 1,
			DoubleOverwrite = 2,
			TripleOverwrite = 3,
			StandardQuadOverwrite = 4
		}

		public enum SpecialDir
		{
			ApplicationData,
			CommonApplicationData,
			CommonProgramFiles,
			Cookies,
			Desktop,
			DesktopDirectory,
			Favorites,
			History,
			InternetCache,
			LocalApplicationData,
			MyComputer,
			MyDocuments,
			MyMusic,
			MyPictures,
			Personal,
			ProgramFiles,
			Programs,
			Recent,
			SendTo,
			StartMenu,
			Startup,
			System,
			Temp,
			Templates,
			Windows
		}

		/// <summary>
		/// Install is inserted after History, so every later member is one higher than its namesake
		/// in SpecialDir. For example, InternetCache is 8 there and 9 here, so casting between the
		/// two enums by number does not keep the names.
		/// </summary>
		public enum SpecialDirEx
		{
			ApplicationData,
			CommonApplicationData,
			CommonProgramFiles,
			Cookies,
			Desktop,
			DesktopDirectory,
			Favorites,
			History,
			Install,
			InternetCache,
			LocalApplicationData,
			MyComputer,
			MyDocuments,
			MyMusic,
			MyPictures,
			Personal,
			ProgramFiles,
			Programs,
			Recent,
			SendTo,
			StartMenu,
			Startup,
			System,
			Temp,
			Templates,
			Windows,
			Custom,
			Null
		}

		/// <summary>
		/// The Description attributes hold display text, read through System.ComponentModel
		/// reflection, separate from the member names.
		/// </summary>
		public enum WindowsExitType
		{
			[Description("Shutdown")]Shutdown = 0,
			[Description("System Reboot")]Reboot = 1,
			[Description("Log Off User")]Logoff = 2,
			[Description("Power Off")]Poweroff = 3
		}

		/// <summary>
		/// Pack = 1 removes padding: Count is at offset 0, Luid at 4 and Attr at 12, for 16 bytes
		/// in all. Default packing would move Luid to offset 8 and make the struct 24 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct TokPriv1Luid
		{
			public Int32 Count;
			public Int64 Luid;
			public Int32 Attr;
		}

		/// <summary>
		/// Members number from Lsb = 0 to Msb = 7, one value for each of a byte's eight positions.
		/// </summary>
		public enum XBit
		{
			Lsb,
			Bit1,
			Bit2,
			Bit3,
			Bit4,
			Bit5,
			Bit6,
			Msb
		}
	}
}

namespace GarlaTix.BRAVEREL
{
	public enum BRAVERELInfoDriverResiliencyRole
	{
		Active = 0,
		Passive = 1
	}

	/// <summary>
	/// The numbers are not declared in ascending order, so member order says nothing about their
	/// values.
	/// </summary>
	public enum BRAVERELResilienceMessageType
	{
		InqDeviceGoTxRx = 2181,
		RequestDeviceGoRxOnly = 2179,
		RequestDeviceGoTxRx = 2180,
		DeviceIDInUse = 2190
	}

	public struct BraverelRegistration
	{
		public UInt32 DeviceNumber;
		public UInt32 StartIndex;
		public UInt32 EndIndex;
		public HostDriverType DriverType;
	}

	/// <summary>
	/// V4 = 2, V3 = 3 and V2 = 4, so a larger value means an older version, and numeric comparisons
	/// run opposite to the version numbers.
	/// </summary>
	public enum DriverVersion
	{
		Unknown = 0,
		Local = 1,
		V4 = 2,
		V3 = 3,
		V2 = 4
	}

	public enum CsiCache
	{
		Off = 0,
		On = 1
	}

	public enum CsiIniFileType
	{
		Dev = 0,
		Grd = 1,
		Gpid = 2,
		Info = 3
	}

	public enum CsiIniFileVersion
	{
		Unknown = 0,
		Version1 = 1,
		Version2 = 2
	}

	public enum HostDriverConnectState
	{
		Disconnected = 0,
		Connected = 1,
		Disconnecting = 2,
		Connecting = 3
	}

	public enum HostDriverIFMode
	{
		None = 0,
		RxOnly = 1,
		TxRx = 2,
		ForceTxRx = 3,
		TxRxInq = 4
	}

	public enum HostDriverType
	{
		None = 0,
		Grd = 1,
		Id = 2,
		Gpid = 3,
		Csi = 4,
		Rev = 5
	}

	public enum TxRxNetMsgStatus
	{
		Unknown,
		RxOnly,
		TxRx
	}

	public struct IniFileLocation
	{
		public string Path;
		public string Name;
		public string V4Root;
		public string FullName;
		public DriverVersion Version;
		public UInt32 DeviceID;
		public UInt32 Workstation;
	}

	public struct BRAVERELDeviceStats
	{
		public object Tag;
		public UInt32 Errors;
		public UInt32 MessagesRx;
		public UInt32 MessagesTx;
		public UInt32 UserCounter1;
		public UInt32 UserCounter2;
		public UInt32 UserCounter3;
		public UInt32 UserCounter4;
		public String UserString1;
		public String UserString2;
		public String UserString3;
        public String UserString4;
    }

	public struct CsiDeviceStatus
	{
		public uint DeviceID;
		public CsiIniFileVersion Version;
		public CsiIniFileType Type;
		public UInt32 DatabaseSize0;
		public UInt32 DatabaseSize1;
		public bool DatabaseDefined0;
		public bool DatabaseDefined1;
		public bool DatabaseDefined2;
		public bool DatabaseDefined3;
		public bool DatabaseDefined4;
		public bool DatabaseDefined5;
		public bool DatabaseDefined6;
		public bool DatabaseDefined7;
		public bool DatabaseDefined8;
		public bool DatabaseDefined9;
		public String PropertyString;
	}
}

namespace GarlaTix.Timer
{
	/// <summary>
	/// Internal, so only code in the same assembly can use it.
	/// </summary>
	internal enum MidnightTimerInterval
	{
		None = 0,
		Midnightly = 1,
		Hourly = 2,
		Minutely = 3
	}

	public delegate void TimeReachedEventHandler();
}

namespace GarlaTix.Logging
{
	public enum LogFileNameFormat
	{
		None = 0,
		Daily_MonthlyRotation,
		Daily_NoRotation,
		Hourly_DailyRotation,
		Hourly_NoRotation
	}
}
