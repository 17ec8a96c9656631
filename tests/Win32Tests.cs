/*
 * Tests Win32 in two ways: the first test runs its assembly as a separate process driven through
 * standard input, and the others call its static methods directly, configured through environment
 * variables.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using RenvaRel.Framework;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Runs through the stand-in in stubs/win32, which reads WIN32_ACCOUNTS and WIN32_SHUTDOWN_LOG.
	/// The tests of one class run one at a time, so they can set those variables.
	/// </summary>
	public class Win32Tests
	{
		[Fact]
		public void LogonPromptAnswersEachLogonUntilItsInputEnds ()
		{
			string accounts = Path.GetTempFileName ();
			// The password contains a space, and the expected Good user shows that the prompt
			// reads a whole input line as the password.
			File.WriteAllText (accounts, "CORP\\alice s3cret pass\n");
			ProcessStartInfo start = new ProcessStartInfo ("mono", "\"" + typeof (Win32).Assembly.Location + "\"") {
				UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
			};
			start.EnvironmentVariables ["WIN32_ACCOUNTS"] = accounts;
			using (Process logon = Process.Start (start)) {
				// Domain and user differ in case from the accounts file yet still pass, while the
				// second logon fails only on its password.
				logon.StandardInput.Write ("corp\nALICE\ns3cret pass\nCORP\nalice\nwrong\n");
				// Closing input ends the loop: the last three prompts print with no answer, then
				// the process exits.
				logon.StandardInput.Close ();
				string output = logon.StandardOutput.ReadToEnd ();
				// Standard error is drained too, so the child cannot block on a full error pipe
				// before exiting.
				logon.StandardError.ReadToEnd ();
				Assert.True (logon.WaitForExit (30000));
				Assert.Equal ("Domain: User: Password: Good user\nDomain: User: Password: Bad user\nDomain: User: Password: ", output);
			}
		}

		[Fact]
		public void IsValidAccountThrowsWhenNoAccountsCanBeRead ()
		{
			// With the accounts variable unset, validation throws with native code 1311 rather
			// than returning false.
			Environment.SetEnvironmentVariable ("WIN32_ACCOUNTS", null);
			Win32Exception fault = Assert.Throws<Win32Exception> (() => Win32.IsValidAccount ("alice", "CORP", "s3cret pass"));
			Assert.Equal (1311, fault.NativeErrorCode);
		}

		[Fact]
		public void ShutdownServerLogsTheRequestOrRejectsTheName ()
		{
			string log = Path.GetTempFileName ();
			Environment.SetEnvironmentVariable ("WIN32_SHUTDOWN_LOG", log);
			// The leading backslashes are dropped from the logged name, and passing true yields
			// reboot with forced=yes.
			Win32.ShutdownServer ("\\\\SERVER1", true);
			Assert.Equal ("SERVER1 reboot timeout=0 forced=yes reason=c0000000\n", File.ReadAllText (log));
			// A name containing a space is rejected with native code 1210.
			Win32Exception fault = Assert.Throws<Win32Exception> (() => Win32.ShutdownServer ("bad name", false));
			Assert.Equal (1210, fault.NativeErrorCode);
		}
	}
}
