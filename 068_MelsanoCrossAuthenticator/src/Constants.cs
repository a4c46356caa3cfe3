/*
 * Holds the SQLite open settings and file location for the accounts database: opened read-write,
 * created if missing, with shared cache, as CrossAuthenticator.db3 in the local application data
 * folder.
 */
using System;
using System.IO;
using SQLite;

namespace Melsano.CrossAuthenticator
{
	internal static class Constants
	{
		#region Internal Constants

		internal static readonly SQLiteOpenFlags DatabaseFlags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache; 
		internal static readonly string DatabaseFilename = "CrossAuthenticator.db3";
		internal static readonly string DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Constants.DatabaseFilename);

		#endregion
	}
}
