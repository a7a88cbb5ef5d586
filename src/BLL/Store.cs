/*
 * Maps model classes onto PostgreSQL tables by reflection: the table is the class name in lower
 * case, and each column matches a property name exactly. Each public call opens its own connection
 * from the GAEntities connection string and disposes it before returning, so calls share no
 * connection or transaction. Values travel as parameters @p0, @p1 and so on. Conditions and key
 * names from callers go into the SQL as written. Insert and Update write only properties that are
 * not null.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Npgsql;

namespace BLL
{
    /// <summary>
    /// Keeps the web handlers' models in PostgreSQL, in the database of the GAEntities connection
    /// string: a model class is a table, its properties the columns; values go as parameters.
    /// </summary>
    public static class Store
    {
        static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] values)
        {
            var command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        static NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["GAEntities"].ConnectionString);
            connection.Open();
            return connection;
        }

        static string Table<T>() { return typeof(T).Name.ToLowerInvariant(); }

        /// <summary>The rows of T's table that match a condition, which names its values @p0, @p1...</summary>
        public static List<T> Query<T>(string condition, params object[] values) where T : new()
        {
            // All rows are read into the list before the connection is disposed, so the caller
            // gets a list that needs no open connection.
            var rows = new List<T>();
            using (NpgsqlConnection connection = Open())
            using (NpgsqlDataReader reader = Command(connection, "SELECT * FROM " + Table<T>() + " WHERE " + condition, values).ExecuteReader())
                while (reader.Read())
                {
                    var row = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                        if (!reader.IsDBNull(i))
                            typeof(T).GetProperty(reader.GetName(i)).SetValue(row, reader.GetValue(i));
                    rows.Add(row);
                }
            return rows;
        }

        public static int Count<T>(string condition, params object[] values)
        {
            using (NpgsqlConnection connection = Open())
                return Convert.ToInt32(Command(connection, "SELECT count(*) FROM " + Table<T>() + " WHERE " + condition, values).ExecuteScalar());
        }

        static int Execute(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = Open())
                return Command(connection, sql, values).ExecuteNonQuery();
        }

        static List<PropertyInfo> Given<T>(T row, string except = null)
        {
            // A null property is left out of both insert and update, and an update also leaves out
            // its key.
            return typeof(T).GetProperties().Where(p => p.Name != except && p.GetValue(row) != null).ToList();
        }

        /// <summary>Inserts the row's given values; a key left out takes its default.</summary>
        public static int Insert<T>(T row)
        {
            List<PropertyInfo> given = Given(row);
            // roles { rolename = "admin" } gives INSERT INTO roles (rolename) VALUES (@p0), so
            // roleid takes the table's default.
            return Execute("INSERT INTO " + Table<T>() + " (" + string.Join(", ", given.Select(p => p.Name)) + ") VALUES ("
                + string.Join(", ", given.Select((p, i) => "@p" + i)) + ")", given.Select(p => p.GetValue(row)).ToArray());
        }

        /// <summary>Writes the row's given values over the row with the same key; the others stay.</summary>
        public static int Update<T>(T row, string key) where T : new()
        {
            List<PropertyInfo> given = Given(row, key);
            if (given.Count == 0)
                return Query<T>(key + " = @p0", typeof(T).GetProperty(key).GetValue(row)).Count;
            var values = given.Select(p => p.GetValue(row)).ToList();
            // The key goes last, so its parameter number is given.Count: userinfo { userid = "u1",
            // username = "ann" } gives UPDATE userinfo SET username = @p0 WHERE userid = @p1.
            values.Add(typeof(T).GetProperty(key).GetValue(row));
            return Execute("UPDATE " + Table<T>() + " SET " + string.Join(", ", given.Select((p, i) => p.Name + " = @p" + i))
                + " WHERE " + key + " = @p" + given.Count, values.ToArray());
        }

        public static int Delete<T>(T row, string key)
        {
            // Only the key property is read; the row's other values play no part.
            return Execute("DELETE FROM " + Table<T>() + " WHERE " + key + " = @p0", typeof(T).GetProperty(key).GetValue(row));
        }
    }
}
