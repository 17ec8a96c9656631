/*
 * Wraps Windows API calls through P/Invoke in static methods of a class that cannot be
 * instantiated. IsValidAccount and ShutdownServer each first call EnableProcessPrivilege, which
 * opens the current process token, looks up the named privilege, enables it and closes the token.
 * IsValidAccount then attempts an interactive logon: a logon that succeeds returns true, a
 * rejected credential returns false, and any other Win32 error becomes an exception. Private
 * helpers turn raw TCP table fields into an IPEndPoint and a TcpState value.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Net;
using System.Security.Permissions;

namespace RenvaRel.Framework {
	/// <summary>
	/// Under code access security, this demand requires every caller on the stack to have full
	/// trust before any member of the class runs.
	/// </summary>
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public sealed class Win32 {
		#region PInvoke Structures
		/// <summary>
		/// Holds room for a single privilege entry inline, so PrivilegeCount must stay 1.
		/// Marshal.SizeOf gives 4 + 8 + 4 = 16 bytes, which is passed as the buffer length.
		/// </summary>
		private struct TOKEN_PRIVILEGES {
			public Int32 PrivilegeCount;
			public LUID Luid;
			public Int32 Attributes;
		}

		private struct LUID {
			public Int32 LowPart;
			public Int32 HighPart;
		}

		[Flags]
		private enum ShutdownReason : uint {
			SHTDN_REASON_FLAG_USER_DEFINED = 0x40000000,
			SHTDN_REASON_FLAG_PLANNED = 0x80000000
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct TcpTableEntry {
			public uint State;
			public uint LocalAddress;
			public uint LocalPort;
			public uint RemoteAddress;
			public uint RemotePort;
		}

		/// <summary>
		/// Converted, public form of a TCP row, built only inside this assembly.
		/// </summary>
		public struct TcpEntry {
			public IPEndPoint LocalAddress;
			public IPEndPoint RemoteAddress;
			public TcpState State;
			internal TcpEntry(IPEndPoint localAddress, IPEndPoint remoteAddress, TcpState state) {
				this.LocalAddress = localAddress;
				this.RemoteAddress = remoteAddress;
				this.State = state;
			}
		}
		#endregion

		#region Constants
		private const int _RebootTimeoutSeconds = 10;

		private const int SE_PRIVILEGE_ENABLED = 0x00002;
		private const int TOKEN_QUERY = 0x00008;
		private const int TOKEN_ADJUST_PRIVILEGES = 0x00020;
		private const int LOGON32_PROVIDER_DEFAULT = 0;
		private const int LOGON32_LOGON_NETWORK = 3;
		private const int LOGON32_LOGON_INTERACTIVE = 2;
		private const int ERROR_INSUFFICIENT_BUFFER = 122;
		#endregion

		#region PInvoke Imports
		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "OpenProcessToken")]
		private static extern Boolean OpenProcessToken(IntPtr ProcessHandle, UInt32 DesiredAccess, ref IntPtr TokenHandle);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "GetCurrentProcess")]
		private static extern Int32 GetCurrentProcess();

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "LookupPrivilegeValue")]
		private static extern Boolean LookupPrivilegeValue(String lpSystemName, String lpName, ref LUID lpLuid);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "AdjustTokenPrivileges")]
		private static extern Boolean AdjustTokenPrivileges(IntPtr TokenHandle, Boolean DisableAllPrivileges, ref TOKEN_PRIVILEGES NewState, Int32 BufferLength, Int32 PreviousState, Int32 ReturnLength);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "CloseHandle")]
		private static extern Boolean CloseHandle(IntPtr hObject);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "InitiateSystemShutdownEx")]
		private static extern Boolean InitiateSystemShutdownEx(String lpMachineName, String lpMessage, UInt32 dwTimeout, Boolean bForceAppsClosed, Boolean bRebootAfterShutdown, UInt32 dwReason);

		[DllImport("advapi32.dll", SetLastError = true, EntryPoint = "LogonUser")]
		private static extern Boolean LogonUser(String lpszUsername, String lpszDomain, String lpszPassword, Int32 dwLogonType, Int32 dwLogonProvider, ref IntPtr phToken);

		[DllImport("Iphlpapi.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "GetTcpTable")]
		private static extern Int32 GetTcpTable(IntPtr pTcpTable, out UInt32 pdwSize, Boolean bOrder);

		[DllImport("wsock32.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "ntohs")]
		private static extern UInt32 ntohs(UInt32 port);
		#endregion

		#region Constructors
		private Win32() {
		}
		#endregion

		#region Public Methods
		public static void ShutdownServer(String serverName, Boolean rebootAfterShutdown) {
			// If the shutdown privilege cannot be enabled, the Win32Exception propagates and no
			// shutdown is attempted.
			EnableProcessPrivilege("SeShutdownPrivilege");
			// Uses a zero timeout and forces applications closed. The reason combines both flags:
			// 0x40000000 | 0x80000000 = 0xC0000000.
			if(!InitiateSystemShutdownEx(serverName, null, 0, true, rebootAfterShutdown, (uint)(ShutdownReason.SHTDN_REASON_FLAG_USER_DEFINED | ShutdownReason.SHTDN_REASON_FLAG_PLANNED)))
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}

		public static Boolean IsValidAccount(String user, String domain, String password) {
			IntPtr logonToken = IntPtr.Zero;
			Boolean returnedVal = false;
			try {
				// enable SE_TCB_NAME for the current process or we might not
				// be able to successfully run this command.
				// See MS Knowledge Base article 180548 for explanation.
				try {
					// Any failure here is swallowed, so the logon is still attempted with the
					// current privileges.
					EnableProcessPrivilege("SeTcbPrivilege");
				} catch {
				}

				Int32 errorCode = 0;

				// Logon type 2 (interactive) with the default provider. On success the new token
				// lands in logonToken and is released in the finally block.
				if(!LogonUser(user, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref logonToken))
					errorCode = Marshal.GetLastWin32Error();

				// errorCode stays 0 only when LogonUser succeeded.
				returnedVal = errorCode == 0;

				// For example, 1326 yields false without throwing, while any other code, such as
				// 5, throws a Win32Exception carrying that code.
				if(errorCode != 0 && errorCode != 1326 /*Bad Password*/)
					throw new Win32Exception(errorCode);

			} finally {
				// Runs on both the return path and the throw path, so a token that was obtained is
				// always closed.
				if(logonToken != IntPtr.Zero)
					CloseHandle(logonToken);
			}

			return returnedVal;
		}
		#endregion

		#region Private Methods
		private static void EnableProcessPrivilege(String privilege) {
			IntPtr processToken = IntPtr.Zero;
			Boolean returnedVal;

			try {
				// The requested access mask is 0x20 | 0x08 = 0x28, which allows the token to be
				// both queried and adjusted.
				returnedVal = OpenProcessToken((IntPtr)GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY,
					ref processToken);
				if(!returnedVal)
					throw new Win32Exception(Marshal.GetLastWin32Error());

				LUID luid = new LUID();
				returnedVal = LookupPrivilegeValue("", privilege, ref luid);
				if(!returnedVal)
					throw new Win32Exception(Marshal.GetLastWin32Error());

				TOKEN_PRIVILEGES tp = new TOKEN_PRIVILEGES();
				tp.PrivilegeCount = 1;
				tp.Luid = luid;
				tp.Attributes = SE_PRIVILEGE_ENABLED;
				// Passing 0 for the previous-state buffer and return length means the prior
				// privilege state is not captured.
				returnedVal = AdjustTokenPrivileges(processToken, false, ref tp, Marshal.SizeOf(tp), 0, 0);
				if(!returnedVal)
					throw new Win32Exception(Marshal.GetLastWin32Error());
			} finally {
				// The handle is closed even when one of the earlier steps throws.
				if(processToken != IntPtr.Zero)
					CloseHandle(processToken);
			}
		}

		private static TcpState GetTcpState(UInt32 state) {
			// Values that do not match a defined member map to UNKNOWN. For example, 5 becomes
			// ESTAB and 13 becomes UNKNOWN.
			if(!Enum.IsDefined(typeof(TcpState), (Int32)state))
				return TcpState.UNKNOWN;
			else
				return (TcpState)state;
		}

		private static IPEndPoint GetIpAddress(uint ipAddress, uint port) {
			// The address is given as-is to IPAddress. The port is converted by ntohs from network
			// to host order, so a raw value of 0x5000 becomes 0x0050, which is 80.
			return new IPEndPoint(new IPAddress(ipAddress), (Int32)ntohs(port));
		}
		#endregion

		/// <summary>
		/// Members 1 to 12 follow the Windows MIB TCP state numbering. 0 is kept for any value that
		/// is not recognized.
		/// </summary>
		public enum TcpState {
			UNKNOWN = 0,
			CLOSED = 1,
			LISTEN = 2,
			SYN_SENT = 3,
			SYN_RCVD = 4,
			ESTAB = 5,
			FIN_WAIT1 = 6,
			FIN_WAIT2 = 7,
			CLOSE_WAIT = 8,
			CLOSING = 9,
			LAST_ACK = 10,
			TIME_WAIT = 11,
			DELETE_TCB = 12
		}
	}
}
