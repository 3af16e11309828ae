/*
 * Keeps JSON records keyed by id in a SQLite database, with a static in-memory cache of parsed
 * records and a memo that maps a name to a key. ConnectAndEnsureSchema opens the shared connection
 * and runs two setup commands. Each query method calls Connect before its command. GetDictDriver
 * creates and fills the cache, so it has to run before GetDriverJson, UpdateDriver, Delete and
 * FindKeyByName, which use the cache without creating it. Each method catches exceptions, logs
 * them through Helpers.LogError and returns false, null or an empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using log4net;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

internal sealed class ClientInfo
{
    /// <summary>
    /// One connection is shared by every method and replaced only when it is null or not open.
    /// </summary>
    private static SqliteConnection connection;

    /// <summary>
    /// Stays null until GetDictDriver runs; after that it maps each id to its parsed JSON record.
    /// </summary>
    private static Dictionary<string, JObject> cache;

    public ClientInfo()
    {
    }

    private static string baseConnectionString;

    /// <summary>
    /// Connect rebuilds this on each call, so it always holds the password of the latest call.
    /// </summary>
    private static string connectionString;

    private static readonly ILog Log;

    /// <summary>
    /// Filled lazily by FindKeyByName and trimmed by Delete, never rebuilt from the cache as a
    /// whole.
    /// </summary>
    private static Dictionary<string, string> keysByName;

    /// <summary>
    /// Both the connection and the cache start out null; only the strings, the logger and the name
    /// map are set up here.
    /// </summary>
    static ClientInfo()
    {
        baseConnectionString = StringLookup.Get(-886302163);
        connectionString = ClientInfo.baseConnectionString;
        ClientInfo.Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        keysByName = new Dictionary<string, string>();
    }

    public static bool ConnectAndEnsureSchema()
    {
        // The && short-circuits, so the setup commands never run on a connection that failed to
        // open.
        return ClientInfo.Connect() && ClientInfo.EnsureSchema();
    }

    private static bool Connect()
    {
        try
        {
            // Starting from the base string on each call keeps the earlier password out of the
            // builder, and ReadWriteCreate creates the database file if it is missing.
            SqliteConnectionStringBuilder sqliteConnectionStringBuilder = new SqliteConnectionStringBuilder(ClientInfo.baseConnectionString)
            {
                Mode = SqliteOpenMode.ReadWriteCreate,
                Password = Helpers.GetShortId()
            };
            ClientInfo.connectionString = sqliteConnectionStringBuilder.ToString();
            // An open connection is kept as it is, even if the connection string built above has
            // changed since it was opened.
            if (ClientInfo.connection == null || ClientInfo.connection.State != ConnectionState.Open)
            {
                ClientInfo.connection = new SqliteConnection(ClientInfo.connectionString);
                ClientInfo.connection.Open();
            }
            // This pause runs on every Connect, even when the connection was already open, so each
            // database call takes at least 300 ms.
            System.Threading.Thread.Sleep(300);
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
            return false;
        }
        return true;
    }

    private static bool EnsureSchema()
    {
        try
        {
            new SqliteCommand(StringLookup.Get(-886301710), ClientInfo.connection).ExecuteNonQuery();
            new SqliteCommand(StringLookup.Get(-886301842), ClientInfo.connection).ExecuteNonQuery();
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
            return false;
        }
        return true;
    }

    private static string Escape(string value)
    {
        // Doubling single quotes lets the value sit inside a single-quoted SQL literal, so it's
        // becomes it''s; a null stays null, and string.Concat adds nothing for it.
        return value == null ? null : value.Replace("'", "''");
    }

    public static void UpdateDriver(string id, JObject entry)
    {
        try
        {
            // Entries whose field is empty are skipped with no write and no cache change; if the
            // field is missing, GetValue returns null and the ToString call throws, and that
            // exception is logged below.
            if (!string.IsNullOrEmpty(entry.GetValue(StringLookup.Get(-886303064)).ToString()))
            {
                // GetDriverJson needs the cache built by GetDictDriver; when it is still null,
                // GetDriverJson returns null and the cache write below throws.
                if (ClientInfo.GetDriverJson(id) != null)
                {
                    ClientInfo.Update(id, entry);
                }
                else
                {
                    ClientInfo.Insert(id, entry);
                }
                // Insert and Update log their own failures rather than throwing, so the cache
                // takes the new entry even when the write failed.
                ClientInfo.cache[id] = entry;
            }
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
        }
    }

    private static void Insert(string id, JObject entry)
    {
        try
        {
            ClientInfo.Connect();
            // The record is stored as the JSON text that JObject.ToString produces.
            new SqliteCommand(string.Concat(new string[] { StringLookup.Get(-886301897), ClientInfo.Escape(id), StringLookup.Get(-886301463), ClientInfo.Escape(entry.ToString()), StringLookup.Get(-886301442) }), ClientInfo.connection).ExecuteNonQuery();
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
        }
    }

    private static void Update(string id, JObject entry)
    {
        try
        {
            ClientInfo.Connect();
            new SqliteCommand(string.Concat(new string[] { StringLookup.Get(-886301499), ClientInfo.Escape(entry.ToString()), StringLookup.Get(-886301524), ClientInfo.Escape(id), StringLookup.Get(-886301556) }), ClientInfo.connection).ExecuteNonQuery();
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
        }
    }

    public static Dictionary<string, JObject> GetDictDriver()
    {
        try
        {
            // Rows are loaded only once; later calls return the same dictionary without querying.
            // If a duplicate key or bad JSON throws partway through, the partly filled cache is
            // kept and is not reloaded.
            if (ClientInfo.cache == null)
            {
                ClientInfo.cache = new Dictionary<string, JObject>();
                ClientInfo.Connect();
                using SqliteDataReader sqliteDataReader = new SqliteCommand(StringLookup.Get(-886301548), ClientInfo.connection).ExecuteReader();
                while (sqliteDataReader.Read())
                {
                    ClientInfo.cache.Add(sqliteDataReader[StringLookup.Get(-886302918)].ToString(), JObject.Parse(sqliteDataReader[StringLookup.Get(-886301577)].ToString()));
                }
            }
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
        }
        return ClientInfo.cache;
    }

    public static JObject GetDriverJson(string id)
    {
        JObject jObject = null;
        try
        {
            // Only a cache miss goes to the database; a hit is answered from memory.
            if (!ClientInfo.cache.ContainsKey(id))
            {
                ClientInfo.Connect();
                using SqliteDataReader sqliteDataReader = new SqliteCommand(string.Concat(StringLookup.Get(-886301626), ClientInfo.Escape(id), StringLookup.Get(-886301556)), ClientInfo.connection).ExecuteReader();
                if (sqliteDataReader.Read())
                {
                    // Stored under the key read from the row; if it differs from id, the
                    // lookup below still returns null.
                    ClientInfo.cache.Add(sqliteDataReader[StringLookup.Get(-886302918)].ToString(), JObject.Parse(sqliteDataReader[StringLookup.Get(-886301577)].ToString()));
                }
            }
            ClientInfo.cache.TryGetValue(id, out jObject);
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
        }
        return jObject;
    }

    public static void Delete(string id)
    {
        try
        {
            ClientInfo.Connect();
            new SqliteCommand(string.Concat(StringLookup.Get(-886301645), ClientInfo.Escape(id), StringLookup.Get(-886301556)), ClientInfo.connection).ExecuteNonQuery();
            // The entry and the name that maps to this id are removed only after the delete
            // succeeded.
            ClientInfo.cache.Remove(id);
            // FindKeyByValue may return null, and Dictionary.Remove throws on a null key, so an
            // empty key is passed instead.
            ClientInfo.keysByName.Remove(Helpers.FindKeyByValue(ClientInfo.keysByName, id) ?? string.Empty);
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
        }
    }

    public static string FindKeyByName(string name)
    {
        // This empty string is only returned when an exception is thrown; when no record matches,
        // TryGetValue sets key to null and null is returned.
        string key = string.Empty;
        try
        {
            // Searches the cache only, never the database. Once added, a name keeps its key until
            // Delete.
            if (!ClientInfo.keysByName.ContainsKey(name))
            {
                foreach (KeyValuePair<string, JObject> keyValuePair in ClientInfo.cache)
                {
                    // A record without the name field makes ToString throw, which ends the scan
                    // and returns an empty string.
                    if (!name.Equals(keyValuePair.Value.GetValue(StringLookup.Get(-886302491)).ToString()))
                    {
                        continue;
                    }
                    // When records share the name, the first one's key is kept.
                    ClientInfo.keysByName.Add(name, keyValuePair.Value.GetValue(StringLookup.Get(-886302918)).ToString());
                    break;
                }
            }
            ClientInfo.keysByName.TryGetValue(name, out key);
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
        }
        return key;
    }

    public static void ClearRecords(string id)
    {
        try
        {
            ClientInfo.Connect();
            // The second command runs only if the first one did not throw; the first takes no id.
            new SqliteCommand(StringLookup.Get(-886301214), ClientInfo.connection).ExecuteNonQuery();
            new SqliteCommand(string.Concat(StringLookup.Get(-886301241), ClientInfo.Escape(id), StringLookup.Get(-886301442)), ClientInfo.connection).ExecuteNonQuery();
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
        }
    }

    /// <summary>
    /// Returns true whenever the command ran without an exception, even if it changed no rows,
    /// because the count from ExecuteNonQuery is ignored.
    /// </summary>
    public static bool SetField(string id, string mac)
    {
        try
        {
            ClientInfo.Connect();
            // id goes before the middle fragment and mac after it, the reverse of Update's
            // order around the same fragment.
            new SqliteCommand(string.Concat(new string[] { StringLookup.Get(-886301261), ClientInfo.Escape(id), StringLookup.Get(-886301524), ClientInfo.Escape(mac), StringLookup.Get(-886301556) }), ClientInfo.connection).ExecuteNonQuery();
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
            return false;
        }
        return true;
    }

    public static string ReadFirstValue()
    {
        string str = string.Empty;
        try
        {
            ClientInfo.Connect();
            using SqliteDataReader sqliteDataReader = new SqliteCommand(StringLookup.Get(-886301286), ClientInfo.connection).ExecuteReader();
            // Only the first row is read; with no rows the result is an empty string, and a NULL
            // column also gives an empty string through DBNull.ToString.
            if (sqliteDataReader.Read())
            {
                str = sqliteDataReader[StringLookup.Get(-886301315)].ToString();
            }
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
        }
        return str;
    }

    public static string ReadValue(string id)
    {
        string str = string.Empty;
        try
        {
            ClientInfo.Connect();
            using SqliteDataReader sqliteDataReader = new SqliteCommand(string.Concat(StringLookup.Get(-886301368), ClientInfo.Escape(id), StringLookup.Get(-886301556)), ClientInfo.connection).ExecuteReader();
            // At most one matching row is read; if there is no match, or an exception is logged,
            // the result is the initial empty string.
            if (sqliteDataReader.Read())
            {
                str = sqliteDataReader[StringLookup.Get(-886301434)].ToString();
            }
        }
        catch (Exception exception)
        {
            Helpers.LogError(ClientInfo.Log, exception);
        }
        return str;
    }
}
