/*
 * Checks that Resource returns the expected application, SQL instance and database names, and an
 * icon with a nonzero size.
 */
using Resources;
using Xunit;

namespace Tests
{
	public class ResourceTests
	{
		[Fact]
		public void ReadsTheStringsAndTheIconFromTheAssembly ()
		{
			Assert.Equal ("Security", Resource.ApplicationName);
			Assert.Equal ("SQLEXPRESS", Resource.SqlInstanceName);
			Assert.Equal ("Security", Resource.SqlDatabaseName);
			Assert.False (Resource.ApplicationIcon.Size.IsEmpty);
		}
	}
}
