// Stand-in for the SQLiteUnityKit wrapper (SqliteDatabase, DataTable, DataRow): hands on to Microsoft.Data.Sqlite.
// The database file lives in the PLAYER_DATA folder (default "player-data"); a new one is made from the schema
// that ships with the game, StreamingAssets/<name>.sql beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

public class DataRow
{
    readonly Dictionary<string, object> values = new Dictionary<string, object>();
    public object this[string column] { get { return values[column]; } internal set { values[column] = value; } }
}

public class DataTable
{
    public List<DataRow> Rows = new List<DataRow>();
}

public class SqliteDatabase
{
    readonly string connectionString;

    public SqliteDatabase(string dbName)
    {
        string folder = Environment.GetEnvironmentVariable("PLAYER_DATA");
        if (string.IsNullOrEmpty(folder)) folder = "player-data";
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, dbName);
        connectionString = new SqliteConnectionStringBuilder { DataSource = file }.ToString();
        if (File.Exists(file)) return;

        string schema = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", Path.GetFileNameWithoutExtension(dbName) + ".sql");
        if (!File.Exists(schema)) throw new FileNotFoundException("SqliteDatabase: no schema for " + dbName, schema);
        ExecuteNonQuery(File.ReadAllText(schema));
    }

    public void ExecuteNonQuery(string query)
    {
        using (var connection = new SqliteConnection(connectionString))
        using (SqliteCommand command = connection.CreateCommand())
        {
            connection.Open();
            command.CommandText = query;
            command.ExecuteNonQuery();
        }
    }

    // Integers come back as int (long only when too big), text as string, NULL as null.
    public DataTable ExecuteQuery(string query)
    {
        var table = new DataTable();
        using (var connection = new SqliteConnection(connectionString))
        using (SqliteCommand command = connection.CreateCommand())
        {
            connection.Open();
            command.CommandText = query;
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new DataRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        if (value is long n && n >= int.MinValue && n <= int.MaxValue) value = (int)n;
                        row[reader.GetName(i)] = value;
                    }
                    table.Rows.Add(row);
                }
            }
        }
        return table;
    }
}
