/*
 * Inserts or replaces every item of a sequence, with one InsertOrReplace call per item and no
 * surrounding transaction.
 */
using System.Collections.Generic;
using SQLite4Unity3d;

namespace App.Gateways.Database
{
    public static class SqliteExtensions
    {
	    public static void InsertOrReplaceAll<T>(this SQLiteConnection connection, IEnumerable<T> values)
	    {
		    foreach (var i in values)
		    {
			    connection.InsertOrReplace(i);
		    }
	    }
    }
}
