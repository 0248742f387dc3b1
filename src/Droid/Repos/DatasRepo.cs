/*
 * Local SQLite storage for the app's interventions (Inter), customer accounts, customer contacts
 * and material references, kept in one database file. Each query or write opens a fresh connection
 * inside a lock on one shared object, so database work from this class runs one call at a time.
 * Most methods are async and run that work inside Task.Run. InitDb creates the tables, and ResetDb
 * deletes the file and calls it again. Inter writes stamp Timestamp with DateTime.Now.Ticks, which
 * InterGetDirty and InterDeleteOlderThan later filter on, and then raise IntersUpdated unless
 * ShutdownUpdateEvents is set.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace SwatMobile.Droid.Repos
{
    public static class DatasRepo
    {
        /// <summary>
        /// Public and writable: every method reads this value when it opens its connection, so
        /// assigning a new path sends all later calls to another file.
        /// </summary>
        public static string DbFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "swat-mobile.db3");
        /// <summary>
        /// The only lock used here; holding it for the whole life of each connection keeps two of
        /// these methods from opening connections at the same time.
        /// </summary>
        private static readonly object _dbLocker = new object();

        /// <summary>
        /// CreateTable keeps an existing table's rows, so this can run against a database that
        /// already holds data.
        /// </summary>
        public static void InitDb()
        {
            lock (_dbLocker)
            {
                using (var connection = new SQLiteConnection(DbFilePath))
                {
                    connection.CreateTable<Inter>();
                    connection.CreateTable<CustomerAccount>();
                    connection.CreateTable<CustomerContact>();
                    connection.CreateTable<MaterielRef>();
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// The file is removed before the tables are recreated, so every stored row is lost,
        /// including Inter rows whose Timestamp would still be picked up by InterGetDirty.
        /// </summary>
        public static void ResetDb()
        {
            if (File.Exists(DbFilePath))
                File.Delete(DbFilePath);

            InitDb();
        }

        /// <summary>
        /// Both bounds are strict: with keepChangedSince = 1000, a row with Timestamp 1000 is kept
        /// and a row with 999 is deleted if its StartTime is before maxdate. keepChangedSince is in
        /// DateTime ticks, the same scale the Inter writers store.
        /// </summary>
        public static async Task InterDeleteOlderThan(DateTime maxdate, long keepChangedSince)
        {
            await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        // Hard delete by StartTime, except records changed since keepChangedSince
                        // (not uploaded yet). Unlike InterDelete it leaves no soft-delete marker and
                        // raises no IntersUpdated event.
                        connection.Table<Inter>().Delete(i => i.StartTime < maxdate && i.Timestamp < keepChangedSince);
                    }
                }
            });
        }

        /// <summary>
        /// Case-insensitive search: a substring match on Name, Alias1 or Alias2, or an exact match
        /// on Id, with results ordered by Name.
        /// </summary>
        public static async Task<CustomerAccount[]> CustomerAccountSearch(string keyword)
        {
            return await Task.Run(() =>
            {
                // Runs inside the task, before the lock is taken, so a null keyword makes the
                // returned task fail with NullReferenceException.
                keyword = keyword.ToLower();
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        return connection.Table<CustomerAccount>().Where(cust => cust.Name.ToLower().Contains(keyword) || cust.Alias1.ToLower().Contains(keyword) || cust.Alias2.ToLower().Contains(keyword) || cust.Id.ToLower() == keyword).OrderBy(cust => cust.Name).ToArray();
                    }
                }
            });
        }

        /// <summary>
        /// Lookup by primary key; sqlite-net's Find returns null when no row matches.
        /// </summary>
        public static async Task<CustomerAccount> CustomerAccountById(string Id)
        {
            return await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        return connection.Find<CustomerAccount>(Id);
                    }
                }
            });
        }

        public static async Task<CustomerContact> CustomerContactById(Guid Id)
        {
            return await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        return connection.Find<CustomerContact>(Id);
                    }
                }
            });
        }

        /// <summary>
        /// Contacts whose AccountId equals customerId, sorted by Nom and then by Prenom.
        /// </summary>
        public static async Task<CustomerContact[]> CustomerContactByAccount(string customerId)
        {
            return await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        return connection.Table<CustomerContact>().Where(c => c.AccountId == customerId).OrderBy(c=>c.Nom).ThenBy(c=>c.Prenom).ToArray();
                    }
                }
            });
        }

        /// <summary>
        /// Account and contact writes leave Timestamp unchanged and raise no IntersUpdated.
        /// </summary>
        public static async Task CustomerAccountAddNew(CustomerAccount act)
        {
            await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        connection.Insert(act);
                    }
                }
            });
        }

        public static async Task CustomerAccountUpdate(CustomerAccount act)
        {
            await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        connection.Update(act);
                    }
                }
            });
        }

        public static async Task CustomerContactAddNew(CustomerContact ct)
        {
            await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        connection.Insert(ct);
                    }
                }
            });
        }

        public static async Task CustomerContactUpdate(CustomerContact ct)
        {
            await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        connection.Update(ct);
                    }
                }
            });
        }

        /// <summary>
        /// Uses the integer primary key, while InterByUID filters on the UID column and returns the
        /// first match or null.
        /// </summary>
        public static async Task<Inter> InterById(int id)
        {
            return await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        return connection.Find<Inter>(id);
                    }
                }
            });
        }

        public static async Task<Inter> InterByUID(Guid uid)
        {
            return await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        return connection.Find<Inter>(i => i.UID == uid);
                    }
                }
            });
        }

        /// <summary>
        /// Hides soft-deleted rows, which have Deleted set, and orders the rest by StartTime.
        /// </summary>
        public static async Task<Inter[]> InterGetAll()
        {
            return await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        return connection.Table<Inter>().Where(i=>i.Deleted==null).OrderBy(i => i.StartTime).ToArray();
                    }
                }
            });
        }

        /// <summary>
        /// With ts null every row is returned. Otherwise the filter is inclusive, so ts = 1000
        /// returns a row stamped 1000. Soft-deleted rows are included, so deletions show up as
        /// changes too.
        /// </summary>
        public static async Task<Inter[]> InterGetDirty(long? ts)
        {
            return await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        var query = connection.Table<Inter>();
                        if(ts.HasValue)
                            query = query.Where(i => i.Timestamp >= ts.Value);                        
                        return query.ToArray();
                    }
                }
            });
        }
        
        /// <summary>
        /// With updateTs false the caller's Timestamp is stored as given. The returned value is
        /// i.Id as it stands after Insert. The event is raised after the lock is released, on the
        /// Task.Run thread.
        /// </summary>
        public static async Task<int> InterAddNew(Inter i, bool updateTs=true)
        {
            return await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        if(updateTs)
                            i.Timestamp = DateTime.Now.Ticks;
                        // A missing or empty UID is replaced before the insert, so InterByUID can
                        // find the new row.
                        if(i.UID == null || i.UID == Guid.Empty)
                            i.UID = Guid.NewGuid();
                        connection.Insert(i);
                    }
                }
                RaiseIntersUpdated();
                return i.Id;
            });
        }

        /// <summary>
        /// Soft delete on the passed object: Deleted and Timestamp get the same tick value.
        /// InterGetDirty still returns the row, and InterGetAll then hides it.
        /// </summary>
        public static async Task InterDelete(Inter i)
        {
            await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        i.Deleted = i.Timestamp = DateTime.Now.Ticks;
                        connection.Update(i);
                    }
                }
                RaiseIntersUpdated();
            });
        }

        public static async Task InterSave(Inter i, bool updateTs = true)
        {
            await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        if (updateTs)
                            i.Timestamp = DateTime.Now.Ticks;
                        if (string.IsNullOrEmpty(i.TodoTasks))
                            i.TodoTasks = string.Join("\r\n", i.Tasks.Where(l => !string.IsNullOrEmpty(l.Desc)).Select(l => l.Desc.Trim()));
                        connection.Update(i);
                    }
                }
                RaiseIntersUpdated();
            });
        }

        /// <summary>
        /// Synchronous, unlike the other reads, so the calling thread waits for the lock and the
        /// query.
        /// </summary>
        public static MaterielRef[] MaterielGetAll()
        {
            lock (_dbLocker)
            {
                using (var connection = new SQLiteConnection(DbFilePath))
                {
                    return connection.Table<MaterielRef>().ToArray();                    
                }
            }
        }

        /// <summary>
        /// Counts every Inter row, soft-deleted ones included, so it can exceed
        /// InterGetAll().Length.
        /// </summary>
        public static async Task<int> InterCount()
        {
            return await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        return connection.Table<Inter>().Count();
                    }
                }
            });
        }

        public static async Task<int> CustomerCount()
        {
            return await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        return connection.Table<CustomerAccount>().Count();
                    }
                }
            });
        }

        public static async Task<int> ContactCount()
        {
            return await Task.Run(() =>
            {
                lock (_dbLocker)
                {
                    using (var connection = new SQLiteConnection(DbFilePath))
                    {
                        return connection.Table<CustomerContact>().Count();
                    }
                }
            });
        }

        /// <summary>
        /// While true, RaiseIntersUpdated does nothing, so Inter writes in that period notify no
        /// subscriber.
        /// </summary>
        public static bool ShutdownUpdateEvents = false;
        /// <summary>
        /// Handlers run on whichever thread raises the event, which for the Inter writers is a
        /// thread-pool thread.
        /// </summary>
        public static event Action IntersUpdated;
        public static void RaiseIntersUpdated()
        {
            if(!ShutdownUpdateEvents)
                IntersUpdated?.Invoke();
        }
    }

    /// <summary>
    /// Material reference keyed by its Ref string; InitDb creates its table, and only
    /// MaterielGetAll reads it here.
    /// </summary>
    public class MaterielRef
    {
        [PrimaryKey]
        public string Ref { get; set; }
        public string Label { get; set; }
    }
}
