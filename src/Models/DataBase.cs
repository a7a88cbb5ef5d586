using System;
using System.Data.Entity;
using System.IO;
using System.Linq;

namespace Models
{
    /// <summary>
    /// The context that the controllers hold: runs their queries and prepares the database.
    /// </summary>
    public class DataBase : GAEntities
    {
        static DataBase()
        {
            Database.SetInitializer<DataBase>(null);
        }

        /// <summary>
        /// Hands the query back, so that callers go on composing it and its entities stay tracked.
        /// </summary>
        public IQueryable<T> Execute<T>(IQueryable<T> query)
        {
            return query;
        }

        /// <summary>
        /// Creates the tables of the schema shipped with the code where they are missing.
        /// </summary>
        /// <returns>True when the database is ready, false when it can't be prepared</returns>
        public bool Initialize()
        {
            try
            {
                using (Stream stream = typeof(DataBase).Assembly.GetManifestResourceStream("Models.schema.sql"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    Database.ExecuteSqlCommand(TransactionalBehavior.EnsureTransaction, reader.ReadToEnd());
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }
    }
}
