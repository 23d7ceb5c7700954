/*
 * Creates the three tables of the cache database in a new file. It runs no existence checks, so it
 * suits only a file that has none of these tables yet, which is what Open arranges.
 */
using SQLite4Unity3d;
using UnityEngine;

namespace App.Gateways.Database
{
    public static class DatabaseDeployer
    {
        public static void Execute(string dbPath)
        {
            using (var db = new SQLiteConnection(dbPath,
                SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite, false))
            {
                // Cache
                db.Execute(@"
                CREATE TABLE CacheRecord(
                Id TEXT NOT NULL PRIMARY KEY, 
                Destination TEXT NOT NULL )");

                // The composite primary key allows each tour-record pair only once.
                db.Execute(@"
                CREATE TABLE TourCacheLink(
                TourId INT NOT NULL, 
                CacheRecordId TEXT NOT NULL, 
                PRIMARY KEY (TourId, CacheRecordId))");

                // Holds one row per tour, keyed by TourId.
                db.Execute(@"
                CREATE TABLE TourStateRecord(
                TourId INT NOT NULL PRIMARY KEY, 
                IsOffline INT NOT NULL,
                Updated TEXT NOT NULL )");

                Debug.Log("Database deployed");
            }
        }
    }
}
