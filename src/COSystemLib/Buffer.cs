using System.Collections;
using System.Data;
using velrilio;

namespace COSystemLib.Business.Runtime
{
    /// <summary>
    /// Holds the structure (columns, no rows) of every user table of the database, loaded once.
    /// </summary>
    public class Buffer
    {
        private static Hashtable structures;

        /// <summary>
        /// A Hashtable from table name to a DataTable with that table's columns and no rows.
        /// </summary>
        public static Hashtable getStructures()
        {
            lock (typeof(Buffer))
            {
                if (structures == null)
                {
                    Hashtable loaded = new Hashtable();
                    DataTable names = new DataTable();
                    // A failed read is not kept, so the next call tries again.
                    if (DataSource_.Query("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE'", null, names).Code != 100)
                    {
                        return loaded;
                    }
                    foreach (DataRow row in names.Rows)
                    {
                        string name = row["TABLE_NAME"].ToString();
                        DataTable structure = new DataTable(name);
                        DataSource_.Query("SELECT * FROM [" + name.Replace("]", "]]") + "] WHERE 1=0", null, structure);
                        loaded[name] = structure;
                    }
                    structures = loaded;
                }
                return structures;
            }
        }
    }
}
