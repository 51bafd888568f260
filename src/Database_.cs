/*
 * Wraps one SqlConnection per instance and runs text commands or stored procedures through it,
 * reporting status in a ReturnCode. Each public method opens the connection on demand through
 * open, which builds it from the ConnectionString entry in bin\velrilio.config or a built-in
 * string. A finally block closes it again, so the connection object is reused across calls but not
 * held open between them. Commands are built by CreateCommand and wrapped by CreateDataAdapter,
 * and procedure calls read the parameter named ReturnValue that these add. Codes: 100 for a
 * completed text command, -101 for no connection, -110 with the message for a SqlException,
 * otherwise the procedure's RETURN value.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using COSystemLib.Base;
using System.Xml;

namespace velrilio
{
    /// <summary>
    /// Dispose releases the connection and clears the field, so a later call on the same instance
    /// builds a new connection through open.
    /// </summary>
    public class Database_ : IDisposable
    {
        /// <summary>
        /// Null until the first open; set back to null when opening throws a SqlException or on
        /// Dispose.
        /// </summary>
        private SqlConnection con = null;

        public Database_()
        {
        }

        /// <summary>
        /// Reads bin\velrilio.config, and the last add keyed ConnectionString wins. Any read error
        /// gives an empty string.
        /// </summary>
        private string GetConnectionString()
        {
            string strConnectionValue = "";
            // BaseDirectory is the application root, so this reads the bin folder's copy.
            // SendMessage finds the same file through Server.MapPath.
            string configFile = AppDomain.CurrentDomain.BaseDirectory + "bin\\velrilio.config";
            try
            {
                //得到配置信息
                using (XmlReader xr = XmlReader.Create(configFile))
                {
                    string strkey;
                    //取得表达式集合  
                    while (xr.ReadToFollowing("add"))
                    {
                        // ReadToFollowing matches add elements anywhere in the document, so a
                        // ConnectionString key in any section counts, and the last one read is
                        // kept.
                        strkey = xr.GetAttribute("key");
                        if (strkey == "ConnectionString")
                        {
                            // An element without a value attribute yields null here, which open
                            // treats the same as empty.
                            strConnectionValue = xr.GetAttribute("value");

                        }
                    }
                }
            }
            catch
            {
                strConnectionValue = "";
            }
            return strConnectionValue;
        }

        /// <summary>
        /// Builds the connection at most once per instance, then opens it only when its state is
        /// Closed.
        /// </summary>
        private void open()
        {
            try
            {
                if (con == null)
                {
                    string strConnectionValue = GetConnectionString();
                    // An empty or missing config entry falls back to the built-in connection
                    // string below.
                    if (string.IsNullOrEmpty(strConnectionValue))
                    {
                        strConnectionValue = "server=203.0.113.10;database=RENLENIA;Trusted_Connection=false;UId=YOUR_USER;Pwd=YOUR_PASSWORD;";
                    }
                    con = new SqlConnection(strConnectionValue);   
                }
 
                if(con!=null && con.State == ConnectionState.Closed)
                    con.Open();
            }
            catch (SqlException)
            {
                // A SqlException while opening is reported through PopMsg with -101, and the
                // connection object is dropped instead of rethrowing. RunProc(procName,
                // sqlParameters) checks for that null and returns -101 itself.
                ReturnCode rtCode = new ReturnCode();
                rtCode.Code=-101;
                PublicFuction.PopMsg(rtCode);
                con = null;
            }
        }

        /// <summary>
        /// Assumes con is not null; each call site checks con before calling.
        /// </summary>
        private void close()
        {
            try
            {
                con.Close();
            }
            catch (SqlException)
            {
                ReturnCode r = new ReturnCode();
                r.Code=-102;
                PublicFuction.PopMsg(r);
            }
        }

        /// <summary>
        /// A second call does nothing, because con is set to null after the first.
        /// </summary>
        public void Dispose()
        {
            // 注意，不要总是认为Close和Dispose是等价的，应该将Close看作Dispose的一种
            if (con != null)
            {
                con.Dispose();
                con = null;
            }
        }

        /**
         * <summary>
         * <para>描述：Execute(commandText,sqlParameters,DataTable) 根据指定的SQL和参数类型信息返回查询结果集。</para>
         * <para>完成时间：2006-02-06</para>
         * <param name="commandText">SQL语句</param>
         * <param name="sqlParameters">查询参数</param>
         * <returns>查询结果</returns>
         * </summary>
         */
        public ReturnCode ExecuteDataset(string commandText, ParameterList sqlParameters, DataTable dt)
        {
            // Used for both queries and statements: Fill runs the text command and adds any rows
            // it returns to dt. A code of 100 means Fill completed, whatever the row count. A
            // SqlException clears dt and returns -110 with its message. Other exception types are
            // not caught here; they propagate after the finally has closed the connection.
            ReturnCode r = new ReturnCode();
            try
            {
                // After a previous call's finally the state is Closed, so this reopens the same
                // connection object.
                if (con == null || con.State == ConnectionState.Closed)
                    open();

                // CreateDataAdapter attaches sqlParameters and appends their condition and
                // order-by text.
                SqlDataAdapter da = CreateDataAdapter(commandText, CommandType.Text, sqlParameters);
                da.Fill(dt);
                r.Code=100;
            }
            catch (SqlException e)
            {
                dt.Clear();
                r.Code = -110;
                r.Summary = e.Message;
            }

            finally
            {
                // Closing after every call keeps the instance reusable, since the next call sees
                // Closed and reopens.
                if (con != null && con.State == ConnectionState.Open)
                {
                    close();
                }
            }
            return r;
        }

        public ReturnCode ExecuteDataset(string commandText, ParameterList sqlParameters, string sTableName, DataSet ds)
        {
            // The new table is named sTableName and is added to ds even when the fill failed, so
            // ds gains a table on every call.
            DataTable dt = new DataTable(sTableName);
            ReturnCode r = ExecuteDataset(commandText, sqlParameters, dt);
            ds.Tables.Add(dt);
            return r;
        }

        public ReturnCode Query(string commandText, ParameterList sqlParameters, string tableName, DataSet ds)
        {
            return ExecuteDataset(commandText, sqlParameters, tableName, ds);
        }

        public ReturnCode Execute(string commandText, ParameterList sqlParameters)
        {
            // Fills a throwaway DataSet under SystemConst.ExecuteTableName and keeps only the
            // ReturnCode.
            DataSet d = new DataSet();
            return ExecuteDataset(commandText, sqlParameters, SystemConst.ExecuteTableName, d);
        }

        /**
         * <summary>
         * <para>描述：Execute(procName,sqlParameters) 根据指定的存储过程和参数类型信息执行存储过程,返回状态代码类。</para>
         * <para>完成时间：2006-02-06</para>
         * <param name="procName">存储过程名</param>
         * <param name="sqlParameters">执行参数</param>
         * <returns>状态代码类</returns>
         * </summary>
         */
        public ReturnCode RunProc(string procName, ParameterList sqlParameters)
        {

            // Runs procName with ExecuteNonQuery and returns the procedure's RETURN value from the
            // ReturnValue parameter.
            ReturnCode rt = new ReturnCode();
            try
            {
                if (con == null || con.State == ConnectionState.Closed)
                    open();

                // open swallows a SqlException and leaves con null; this returns -101 rather than
                // building a command without a connection.
                if (con == null)
                {
                    rt.Code = -101;
                    return rt;
                }
                // CreateCommand adds the caller's parameters and, because the type is
                // StoredProcedure, the ReturnValue parameter read below.
                SqlCommand cmd = CreateCommand(procName, CommandType.StoredProcedure, sqlParameters, null);
                cmd.ExecuteNonQuery();
                // The unboxing cast expects an int. SQL Server reports 0 as the RETURN status when
                // a procedure has no explicit RETURN value.
                rt.Code=(int)cmd.Parameters["ReturnValue"].Value; 
            }
            catch (SqlException e)
            {
                rt.Code=-110;
                rt.Summary=e.Message;
            }

            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                {
                    close();
                }
            }           
            return rt;
        }

        /**
         * <summary>
         * <para>描述：RunProc(procName,sqlParameters,DataTable) 根据指定的存储过程和参数类型信息执行存储过程,获得结果集填充DataTable，返回状态代码类。</para>
         * <para>完成时间：2006-02-06</para>
         * <param name="ProcedureName">存储过程名</param>
         * <param name="sqlParameters">执行参数</param>
         * <param name="SqlDT">结果集填充的目标</param>
         * <returns>状态代码类</returns>
         * </summary>
         */
        public ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataTable SqlDT)
        {
            // Fills SqlDT from the procedure's result set. The ReturnValue parameter is read after
            // Fill, once the result set has been consumed and the value is available.
            ReturnCode rCode = new ReturnCode();
            try
            {
                if (con == null || con.State == ConnectionState.Closed)
                    open();

                SqlDataAdapter da = CreateDataAdapter(ProcedureName, CommandType.StoredProcedure, sqlParameters);
                da.Fill(SqlDT);
                rCode.Code = (int)da.SelectCommand.Parameters["ReturnValue"].Value;

            }
            catch (SqlException e)
            {
                // Clear removes every row, including rows SqlDT held before the call, so partial
                // rows never accompany -110.
                SqlDT.Clear();
                rCode.Code = -110;
                rCode.Summary = e.Message;
            }

            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                {
                    close();
                }
            }

            return rCode;
        }

        /**
         * <summary>
         * <para>描述：RunProc(procName,sqlParameters,DataSet) 根据指定的存储过程和参数类型信息执行存储过程,获得结果集填充DataSet，返回状态代码类。</para>
         * <para>完成时间：2006-02-06</para>
         * <param name="ProcedureName">存储过程名</param>
         * <param name="sqlParameters">执行参数</param>
         * <param name="ds">结果集填充的目标</param>
         * <returns>状态代码类</returns>
         * </summary>
         */
        public ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataSet ds)
        {
            // Same flow as the DataTable overload, but each result set the procedure returns
            // becomes its own table in ds.
            ReturnCode rCode = new ReturnCode();
            try
            {
                if (con == null || con.State == ConnectionState.Closed)
                    open();

                SqlDataAdapter da = CreateDataAdapter(ProcedureName, CommandType.StoredProcedure, sqlParameters);
                da.Fill(ds);
                rCode.Code = (int)da.SelectCommand.Parameters["ReturnValue"].Value;

            }
            catch (SqlException e)
            {
                // ds.Clear empties every table in ds, including tables filled by earlier calls,
                // but keeps the tables themselves.
                ds.Clear();
                rCode.Code = -110;
                rCode.Summary = e.Message;
            }

            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                {
                    close();
                }
            }

            return rCode;
        }

        //private===================================

        /**
         * <summary>
         * <para>描述：CreateCommand(commandText,commandType,sqlParameters,transaction) 根据指定参数创建SqlCommand对象。</para>
         * <para>完成时间：2006-02-06</para>
         * <param name="commandText">SQL语句或SP名字</param>
         * <param name="commandType">指令类型</param>
         * <param name="sqlParameters">查询参数</param>
         * <param name="transaction">事务，无则传递null</param>
         * <returns>SqlCommand对象</returns>
         * </summary>
         */
        private SqlCommand CreateCommand(string commandText, CommandType commandType, ParameterList sqlParameters, SqlTransaction transaction)
        {
            // Binds the command to the instance's current connection, so open must already have
            // set con.
            SqlCommand cmd = new SqlCommand(commandText, con);
            cmd.CommandType = commandType;

            if (transaction != null)
            {
                cmd.Transaction = transaction;
            }

            if (sqlParameters != null && sqlParameters.ParametersCount > 0)
            {
                for (int i = 0; i < sqlParameters.ParametersCount; i++)
                {
                    // Entries are cast to SqlParameter; a null entry is skipped.
                    SqlParameter p = (SqlParameter)sqlParameters.getParameter(i);
                    if (p == null)
                    {
                        continue;
                    }

                    // An InputOutput parameter with no value is sent as DBNull, so the server
                    // receives an explicit NULL.
                    if ((p.Direction == ParameterDirection.InputOutput) && (p.Value == null))
                    {
                        p.Value = DBNull.Value;
                    }

                    cmd.Parameters.Add(p);
                }

                // The condition text and then the order-by text are appended directly after
                // commandText, in that order.
                if (sqlParameters.ConditionsCount > 0)
                {
                    cmd.CommandText = cmd.CommandText + sqlParameters.ConditionText;
                }

                if (sqlParameters.OrderBysCount > 0)
                {
                    cmd.CommandText = cmd.CommandText + sqlParameters.OrderBysText;

                }
            }

            // Every stored-procedure command gets a parameter named ReturnValue with direction
            // ReturnValue, which the RunProc methods read after execution.
            if (cmd.CommandType.Equals(CommandType.StoredProcedure))
            {
                cmd.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, string.Empty, DataRowVersion.Default, null));
            }

            return cmd;
        }

        /**
         * <summary>
          * <para>描述：CreateDataAdapter(sqlCommand,sqlParameters) 根据SqlCommand对象和查询参数创建SqlDataAdapter对象。</para>
          * <para>完成时间：2006-02-06</para>
          * <param name="commandText">SQL语句或SP名字</param>
          * <param name="commandType">指令类型</param>
          * <param name="sqlParameters">查询参数</param>
          * <returns>SqlDataAdapter对象</returns>
          * </summary>
          */
        private SqlDataAdapter CreateDataAdapter(string commandText, CommandType commandType, ParameterList sqlParameters)
        {
            // No transaction is used on this path.
            return CreateDataAdapter(commandText, commandType, sqlParameters, null);
        }

        /**
         * <summary>
          * <para>描述：CreateDataAdapter(sqlCommand,sqlParameters) 根据SqlCommand对象和查询参数创建SqlDataAdapter对象。</para>
          * <para>完成时间：2006-02-06</para>
          * <param name="commandText">SQL语句或SP名字</param>
          * <param name="commandType">指令类型</param>
          * <param name="sqlParameters">查询参数</param>
          * <returns>SqlDataAdapter对象</returns>
          * </summary>
          */
        private SqlDataAdapter CreateDataAdapter(string commandText, CommandType commandType, ParameterList sqlParameters, SqlTransaction transaction)
        {
            // Parameters are left off here (null) and added by the next overload, so they are not
            // attached twice.
            SqlCommand cmd = CreateCommand(commandText, commandType, null, transaction);
            return CreateDataAdapter(cmd, sqlParameters);
        }

        /**
          * <summary>
          * <para>描述：CreateDataAdapter(sqlCommand,sqlParameters) 根据SqlCommand对象和查询参数创建SqlDataAdapter对象。</para>
          * <para>完成时间：2006-02-06</para>
          * <param name="sqlCommand">SqlCommand对象</param>
          * <param name="sqlParameters">查询参数</param>
          * <returns>SqlDataAdapter对象</returns>
          * </summary>
          */
        private SqlDataAdapter CreateDataAdapter(SqlCommand sqlCommand, ParameterList sqlParameters)
        {
            // The adapter's SelectCommand is the cmd passed in. It receives the caller's
            // parameters, a ReturnValue parameter and the condition and order-by text. With null
            // sqlParameters the command is used unchanged.
            SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
            if (sqlParameters != null)
            {
                for (int i = 0; i < sqlParameters.ParametersCount; i++)
                {
                    da.SelectCommand.Parameters.Add((SqlParameter)sqlParameters.getParameter(i));
                }
                da.SelectCommand.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, string.Empty, DataRowVersion.Default, null));

                if (sqlParameters.ConditionsCount > 0)
                {
                    da.SelectCommand.CommandText = da.SelectCommand.CommandText + sqlParameters.ConditionText;
                }
                if (sqlParameters.OrderBysCount > 0)
                {
                    da.SelectCommand.CommandText = da.SelectCommand.CommandText + sqlParameters.OrderBysText;
                }
            }
            return da;
        }
    }
}
