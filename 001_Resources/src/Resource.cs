/*
 * Reads the application name, SQL instance name and SQL database name from the embedded
 * Resources.Strings table, and the icon from an embedded stream, caching them all for the static
 * read-only properties.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Resources;

namespace Resources
{
	/// <summary>
	/// Resources.
	/// </summary>
	public class Resource
	{

		private static String _ApplicationName;
		private static String _SqlInstanceName;
		private static String _SqlDatabaseName;
		private static Icon _ApplicationIcon;

		//----- Constructor
		// Prevent instantiation.
		private Resource ()
		{

		}
		/// <summary>
		/// Runs once, before the first property read; an exception here, such as one from a missing
		/// icon resource, makes every later access to the class throw TypeInitializationException.
		/// </summary>
		static Resource ()
		{
			ResourceManager rm = new ResourceManager ("Resources.Strings", Assembly.GetExecutingAssembly ());
			// GetString yields null for a key absent from the table, so the string properties can
			// return null.
			_ApplicationName = rm.GetString ("ApplicationName");
			_SqlInstanceName = rm.GetString ("SqlInstanceName");
			_SqlDatabaseName = rm.GetString ("SqlDatabaseName");
			using (Stream iconStream = Assembly.GetExecutingAssembly ().GetManifestResourceStream ("Resources.app.ico"))
			{
				_ApplicationIcon = new Icon (iconStream);
			}
		}


		public static String ApplicationName
		{
			get {
				return _ApplicationName;
			}
		}
		public static Icon ApplicationIcon
		{
			get {
				return _ApplicationIcon;
			}
		}
		public static String SqlInstanceName
		{
			get {
				return _SqlInstanceName;
			}
		}
		public static String SqlDatabaseName
		{
			get {
				return _SqlDatabaseName;
			}
		}
	}

}
