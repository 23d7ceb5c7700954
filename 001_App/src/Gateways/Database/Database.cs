/*
 * Stores cache records, tour-to-record links and per-tour state in one SQLite file under the cache
 * domain. Open must run first: it remembers the domain, drops any earlier connection, builds the
 * schema when the file is missing and opens the file read-write. Records are keyed by string id,
 * and links pair a tour id with a record id. A tour can be unlinked one record at a time, in a
 * batch or all at once. Lookups that find no row return null rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Domain.Contracts.Cache;
using Domain.Entities;
using SQLite4Unity3d;

namespace App.Gateways.Database
{
    public class Database : ICacheDatabase, IDisposable, ICacheLinker, ITourCacheRecord
    {
        private SQLiteConnection connection;

        private const string TourStateRecordTable = "TourStateRecord";

        private const string TourStateRecordTourId = "TourId";

        public void Open(Uri cacheDomain)
        {
            Domain = cacheDomain;
            // The database file sits directly in the domain's local folder, so each domain maps to
            // one file.
            var dbpath = Path.Combine(cacheDomain.LocalPath, "cache.db");
            Close();
            
            if (!File.Exists(dbpath))
            {
                DatabaseDeployer.Execute(dbpath);
            }

            // The file is opened without the create flag, so it must already exist; the deploy
            // step above makes sure of that.
            connection = new SQLiteConnection(dbpath, SQLiteOpenFlags.ReadWrite, false);
        }

        public void Close()
        {
            connection?.Dispose();
        }

        /// <summary>
        /// Returns the records that a tour links to; a link whose id has no CacheRecord row is
        /// dropped by the join.
        /// </summary>
        public IEnumerable<CacheRecord> GetLinkedRecords(int tourId)
        {
            return connection.Query<CacheRecord>($@"
                SELECT b.* FROM 
                {Tables.TourCacheLink} a 
                JOIN 
                {Tables.CacheRecord} b 
                ON a.{Columns.TourCacheLink.CacheRecord} = b.{Columns.CacheRecord.Id}
                AND a.{Columns.TourCacheLink.Tour} = {tourId}");
        }

        /// <summary>
        /// Removes the cache record with the given id.
        /// </summary>
        /// <param name="recordId"></param>
        public void Remove(string recordId)
        {
            // Only the CacheRecord row is deleted; TourCacheLink rows naming this id stay, since
            // the schema has no foreign key.
            connection.Execute("DELETE FROM CacheRecord WHERE Id = ?", recordId);
        }

        public void Unlink(int tourId, string recordId)
        {
            connection.Execute("DELETE FROM TourCacheLink "
                               + $"WHERE {Columns.TourCacheLink.Tour} = {tourId} "
                               + "AND CacheRecordId = ?", recordId);
        }

        public void UnlinkAll(int tourId)
        {
            connection.Execute("DELETE FROM TourCacheLink "
                               + $"WHERE {Columns.TourCacheLink.Tour} = {tourId}");
        }

        /// <summary>
        /// Runs on the caller's thread, as LinkBunch does, so no other statement on the shared
        /// connection joins its transaction and errors reach the caller.
        /// </summary>
        public void UnlinkBunch(int tourId, IEnumerable<string> records)
        {
            connection.BeginTransaction();
            foreach (var record in records)
            {
                Unlink(tourId, record);
            }

            connection.Commit();
        }

        /// <summary>
        /// Values follow the column order TourId, CacheRecordId, and the composite primary key
        /// makes a repeated link a no-op.
        /// </summary>
        public void Link(int tourId, string recordId)
        {
            connection
                .Execute($"INSERT OR IGNORE INTO {Tables.TourCacheLink} VALUES({tourId}, ?)", recordId);
        }

        /// <summary>
        /// Counts the tours still linked to a record; zero means no tour references it.
        /// </summary>
        public int LinkCount(string recordId)
        {
            return connection
                .ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM TourCacheLink WHERE CacheRecordId = ?", recordId);
        }

        public void LinkBunch(int tourId, IEnumerable<string> records)
        {
            // One transaction wraps all the inserts so they commit together instead of once per
            // statement.
            connection.BeginTransaction();
            foreach (var record in records)
            {
                Link(tourId, record);
            }
            connection.Commit();
        }

        /// <summary>
        /// Cache domain set by the last call to Open.
        /// </summary>
        public Uri Domain { get; set; }

        public CacheRecord? Get(string recordKey)
        {
            try
            {
                // First throws on an empty result; the catch turns that, and any other query
                // error, into null.
                return connection.Query<CacheRecord>(
                    "SELECT * FROM CacheRecord WHERE Id = ? LIMIT 1", recordKey).First();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool Has(string key)
        {
            return Get(key) != null;
        }

        public void Put(CacheRecord record)
        {
            // An existing Id gets its Destination replaced; values follow the column order Id,
            // Destination.
            connection.Execute("INSERT OR REPLACE INTO CacheRecord VALUES(?, ?)", record.Id, record.Destination);
        }

        public void Dispose()
        {
            connection?.Dispose();
        }

        public void Remove(int tourId)
        {
            connection.Execute($"DELETE FROM {TourStateRecordTable} WHERE {TourStateRecordTourId} = {tourId}");
        }

        public void AddOrUpdate(int tourId, bool isOffline)
        {
            var updated = DateTime.Now;
            // IsOffline is stored as 1 or 0, and Updated as local time in year-month-day
            // hour:minute:second form followed by an offset such as +03:00. OR REPLACE keeps one
            // row per tour.
            connection.Execute(
                $"INSERT OR REPLACE INTO {TourStateRecordTable} VALUES ({tourId}, {(isOffline ? 1 : 0)}, '{updated:yyyy-MM-dd HH:mm:sszzz}')");
        }

        public TourStateRecord? Get(int tourId)
        {
            try
            {
                // Follows the same pattern as the record lookup: a tour with no row gives null.
                return connection
                    .Query<TourStateRecord>(
                        $"SELECT * FROM {TourStateRecordTable} WHERE {TourStateRecordTourId} = {tourId}")
                    .First();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
