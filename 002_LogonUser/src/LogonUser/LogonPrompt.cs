/*
 * Reads a domain, user name and password from the console in an endless loop and prints whether
 * Win32.IsValidAccount accepts that combination.
 */
using System;
using RenvaRel.Framework;

namespace LogonUser
{
	class LogonPrompt
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]

		static void Main(string[] args)
		{
			while(true)
			{
				Console.Write("Domain: ");
				string domain = Console.ReadLine();
				Console.Write("User: ");
				string user = Console.ReadLine();
				Console.Write("Password: ");
				string password = Console.ReadLine();
				Console.WriteLine(Win32.IsValidAccount(user, domain, password)?"Good user":"Bad user");
			}
        }
	}
}
