using System;
using Resources;

namespace Example
{
	/// <summary>
	/// Prints what Resource reads from the Resources assembly.
	/// </summary>
	class Program
	{
		static void Main ()
		{
			Console.WriteLine ("ApplicationName: " + Resource.ApplicationName);
			Console.WriteLine ("SqlInstanceName: " + Resource.SqlInstanceName);
			Console.WriteLine ("SqlDatabaseName: " + Resource.SqlDatabaseName);
			Console.WriteLine ("ApplicationIcon: " + Resource.ApplicationIcon.Size);
		}
	}
}
