/*
 * Stores machine variable values and production runs in a local SQLite file, and keeps the last
 * value of each variable in memory so that unchanged values are not written again. Callers use the
 * shared Default instance and call Initialize first: it creates the version table, builds the V1
 * schema when no version row exists, then loads the newest stored value of each VariableName into
 * the cache. SetValue compares with that cache and inserts a timestamped row only on change, while
 * SetProductionData appends one row per call. Each database method opens its own connection and
 * swallows errors or writes them to the console instead of throwing.
 */
using Seltevik.Config;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;

namespace Seltevik.App.Core.DataCollection
{
    public class DataService : IDataService
    {
        private string _connectionString;
        private string _dbFileName;                
        /// <summary>
        /// Cache keyed by VariableName.ToString(), holding the last value read from or written to
        /// the database; SetValue relies on it to skip repeats.
        /// </summary>
        private Dictionary<string, long> _data = new Dictionary<string, long>();        

        /// <summary>
        /// Created eagerly; the private constructor leaves this as the only instance.
        /// </summary>
        public static IDataService Default { get; private set; } = new DataService();

        private DataService()
        {
            // Only the path and connection string are built here; nothing touches the file until
            // Initialize opens a connection.
            _dbFileName = $"{PathSettings.DataPath}\\seltevik.db";            
            _connectionString = $"Data Source={_dbFileName}";            
        }

        /// <summary>
        /// Creates the version-history table if needed, then lets CheckVersion decide whether the
        /// schema must be built; any exception, such as an unreachable data path, is swallowed so
        /// startup carries on without a database.
        /// </summary>
        private void CheckDatabase()
        {
            try
            {
                // Open the connection to the database
                using (var connection = new SqliteConnection(_connectionString))
                {
                    connection.Open();

                    // Define the SQL statement to create the table if it doesn't exist
                    string createTableQuery = @"
                    CREATE TABLE IF NOT EXISTS __VersionHistory (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        ts INTEGER NOT NULL,
                        version TEXT NOT NULL
                    )";

                    // Create the command to execute
                    using (var command = new SqliteCommand(createTableQuery, connection))
                    {
                        // Execute the command
                        command.ExecuteNonQuery();
                    }

                    connection.Close();
                }
                // Reached only when table creation succeeded, since an exception jumps past it.
                CheckVersion();
            }
            catch (Exception)
            {
            }           
        }

        /// <summary>
        /// Looks up the newest version row by ts; an empty history means a new database.
        /// </summary>
        private void CheckVersion()
        {
            try
            {
                using (var connection = new SqliteConnection(_connectionString))
                {
                    connection.Open();

                    string sqlQuery = "SELECT Id, ts, version FROM __VersionHistory ORDER BY ts DESC LIMIT 1";

                    using (var command = new SqliteCommand(sqlQuery, connection))
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                int id = reader.GetInt32(0);
                                long ts = reader.GetInt64(1);
                                string version = reader.GetString(2);
                            }
                            else
                            {
                                // No version row yet, so the V1 tables are created.
                                Update1();
                            }
                        }
                    }

                    connection.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        #region Update database versions

        /// <summary>
        /// Creates ValueTable and Production, both keyed by ts (Unix milliseconds), then records V1
        /// so CheckVersion skips this on later starts.
        /// </summary>
        private void Update1()
        {
            try
            {
                // Open the connection to the database
                using (var connection = new SqliteConnection(_connectionString))
                {
                    connection.Open();

                    // Define the SQL statement to create the table if it doesn't exist
                    string createTableQuery = @"
                    CREATE TABLE IF NOT EXISTS ValueTable (
                        ts INTEGER PRIMARY KEY,
                        name TEXT NOT NULL,
                        value INTEGER NOT NULL
                    )";

                    // Create the command to execute
                    using (var command = new SqliteCommand(createTableQuery, connection))
                    {
                        // Execute the command
                        command.ExecuteNonQuery();
                    }

                    createTableQuery = @"
                    CREATE TABLE IF NOT EXISTS Production (
                        ts INTEGER PRIMARY KEY,
                        profile TEXT NOT NULL,
                        count INTEGER NOT NULL,
                        seconds INTEGER NOT NULL,
                        material TEXT NOT NULL,
                        width REAL NOT NULL,
                        length REAL NOT NULL
                    )";

                    //Create the command to execute
                    using (var command = new SqliteCommand(createTableQuery, connection))
                    {
                        //Execute the command
                        command.ExecuteNonQuery();
                    }
                    
                    connection.Close();
                }

                // Runs only if both CREATE statements succeeded; otherwise no version row is
                // written, and the next Initialize retries, which IF NOT EXISTS makes harmless.
                SetVersionHistory("V1");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Appends a version row stamped with the current Unix-millisecond time, which CheckVersion
        /// sorts on to find the latest version.
        /// </summary>
        private void SetVersionHistory(string version)
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                try
                {
                    connection.Open();

                    // Prepare data to insert
                    long timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();                    

                    // Create the insert query
                    string insertQuery = @"
                    INSERT INTO __VersionHistory (ts, version)
                    VALUES (@timestamp, @version)";

                    using (var command = new SqliteCommand(insertQuery, connection))
                    {
                        // Add parameters to the command
                        command.Parameters.AddWithValue("@timestamp", timestamp);                        
                        command.Parameters.AddWithValue("@version", version);

                        // Execute the insert command
                        int rowsAffected = command.ExecuteNonQuery();
                        if (rowsAffected > 0)
                        {
                            Console.WriteLine("New entry inserted successfully.");
                        }
                        else
                        {
                            Console.WriteLine("Failed to insert new entry.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred while inserting data: " + ex.Message);
                }
            }
        }

        #endregion

        /// <summary>
        /// Loads the newest stored value of one variable into the cache; a variable that was never
        /// stored gets no entry, so SetValue treats its first value as new.
        /// </summary>
        private void ReadLastValue(VariableName vn)
        {
            try
            {
                using (var connection = new SqliteConnection(_connectionString))
                {
                    connection.Open();

                    string sqlQuery = "SELECT name, value FROM ValueTable WHERE name=@valueName  ORDER BY ts DESC LIMIT 1";

                    using (var command = new SqliteCommand(sqlQuery, connection))
                    {
                        command.Parameters.AddWithValue("@valueName", vn.ToString());

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                long value = reader.GetInt64(1);

                                // Add throws if the key is already cached, as on a second
                                // Initialize; the catch absorbs it and the cached value stays.
                                _data.Add(vn.ToString(), value);                                
                            }
                        }
                    }

                    connection.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Must run before SetValue; without it every variable's first SetValue inserts a row even
        /// when the stored value is the same.
        /// </summary>
        public void Initialize()
        {
            CheckDatabase();            
            foreach (VariableName vn in Enum.GetValues(typeof(VariableName))) ReadLastValue(vn);
        }

        /// <summary>
        /// Writes MachineState 0 through SetValue, so a row is added only when the cached state is
        /// not already 0.
        /// </summary>
        public void Dispose()
        {
            SetValue(VariableName.MachineState, 0);
        }

        /// <summary>
        /// Example: with MachineState cached as 3, SetValue(MachineState, 3) writes nothing, while
        /// SetValue(MachineState, 5) inserts a row and caches 5.
        /// </summary>
        public void SetValue(VariableName vn, long value)
        {
            // Sentinel for an uncached variable: any value other than long.MinValue then counts as
            // changed and is inserted.
            long oldValue = long.MinValue;

            // An uncached value is cached before the insert; the comparison below still sees the
            // sentinel, so the first value is written.
            if (!_data.ContainsKey(vn.ToString()))
                _data.Add(vn.ToString(), value);
            else
                oldValue = _data[vn.ToString()];

            if (oldValue != value)
            {
                // InsertIntoDatabase only logs failures, so the cache moves on regardless and a
                // failed value is not retried until it changes.
                InsertIntoDatabase(vn, value);                
                _data[vn.ToString()] = value;
            }            
        }

        /// <summary>
        /// Appends one Production row per call with count fixed at 1 and ts set to the current
        /// Unix-millisecond time; two calls in the same millisecond collide on the ts primary key,
        /// and the second insert is only logged as an error.
        /// </summary>
        public void SetProductionData(ProductionData productionData)
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                try
                {
                    connection.Open();

                    // Prepare data to insert
                    long timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();                   

                    string insertQuery = @"
                    INSERT INTO Production (ts, profile, count, seconds, material, width, length)
                    VALUES (@timestamp, @profile, 1, @seconds, @material, @width, @length)";

                    using (var command = new SqliteCommand(insertQuery, connection))
                    {
                        // Add parameters to the command
                        command.Parameters.AddWithValue("@timestamp", timestamp);
                        command.Parameters.AddWithValue("@profile", productionData.ProfileName);                                                
                        command.Parameters.AddWithValue("@seconds", productionData.Seconds);
                        command.Parameters.AddWithValue("@material", productionData.MaterialName);
                        command.Parameters.AddWithValue("@width", productionData.Width);
                        command.Parameters.AddWithValue("@length", productionData.Length);


                        // Execute the insert command
                        int rowsAffected = command.ExecuteNonQuery();
                        if (rowsAffected > 0)
                        {
                            Console.WriteLine("New entry inserted successfully.");
                        }
                        else
                        {
                            Console.WriteLine("Failed to insert new entry.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred while inserting data: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Inserts one variable row, choosing a ts that does not clash with any existing row, since
        /// ts is the table-wide primary key.
        /// </summary>
        private void InsertIntoDatabase(VariableName name, long value)
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                try
                {
                    connection.Open();

                    // Prepare data to insert
                    long timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                    // Candidates are now plus each existing ts+1 at or after now; the smallest
                    // candidate not already used is taken. Example: now 1000 with rows at 1000 and
                    // 1001 gives candidates 1000, 1001, 1002, of which only 1002 is free.
                    string insertQuery = @"
                    INSERT INTO ValueTable (ts, name, value)
                    SELECT MIN(t), @name, @value FROM (SELECT @timestamp AS t UNION SELECT ts + 1 FROM ValueTable WHERE ts >= @timestamp)
                    WHERE t NOT IN (SELECT ts FROM ValueTable)";

                    using (var command = new SqliteCommand(insertQuery, connection))
                    {
                        // Add parameters to the command
                        command.Parameters.AddWithValue("@timestamp", timestamp);
                        command.Parameters.AddWithValue("@name", name.ToString());                        
                        command.Parameters.AddWithValue("@value", value);

                        // Execute the insert command
                        int rowsAffected = command.ExecuteNonQuery();
                        if (rowsAffected > 0)
                        {
                            Console.WriteLine("New entry inserted successfully.");
                        }
                        else
                        {
                            Console.WriteLine("Failed to insert new entry.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred while inserting data: " + ex.Message);
                }
            }
        }
    }
}
