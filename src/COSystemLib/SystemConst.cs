namespace COSystemLib.Base
{
    /// <summary>
    /// The table names that DataSource_ and Database_ fill.
    /// </summary>
    public class SystemConst
    {
        public const string DefaultTableName = "Table";
        public const string ExecuteTableName = "ExecuteTable";
    }
}
