/*
 * Static entry point that the other classes use for database work. Each call creates a fresh
 * Database_, which opens and closes its own connection, forwards to it, and passes its ReturnCode
 * straight back. Every non-procedure call runs through Database_.ExecuteDataset, so a query and an
 * update differ only in where the result table goes. The instance methods at the end build
 * SqlParameter objects and do not touch the static members.
 */
using System;
using System.Web;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

using COSystemLib.Base;
using COSystemLib.Business;
using System.CodeDom.Compiler;

namespace velrilio
{
    public class DataSource_
    {
        private static Hashtable tables = new Hashtable();
        /// <summary>
        /// Shared by all instances, and reset to the current time whenever one is constructed.
        /// </summary>
        private static DateTime lastLoadTime;

        public DataSource_()
        {
            // Because a static field is written from the constructor, the most recently created
            // instance sets the value every instance sees.
            lastLoadTime = System.DateTime.Now;
        }

        /**
         * <summary>
         * <para>描述：getStructures() 获得结构集(Datatable)的Hashtable的名字集合.</para>
         * <para>完成时间：2006-02-06</para>
         * <returns>Hashtable的名字集合</returns>
         * </summary>
         */
        public static Hashtable getStructures()
        {
            // Passes through the Hashtable from COSystemLib's runtime buffer, not the local tables
            // field.
            return COSystemLib.Business.Runtime.Buffer.getStructures();
        }

        /**
         * <summary>
         * <para>描述：Bind(commandText,sqlParameters,DataSet) 根据查询语句、查询参数、结果集返回查询数据.</para>
         * <para>完成时间：2006-02-06</para>
         * <param name="commandText">查询语句</param>
         * <param name="sqlParameters">查询条件参数</param>
         * <param name="dtTable">返回数据集</param>
         * <returns>状态代码</returns>
         * </summary>
         */
        public static ReturnCode Bind(string commandText, ParameterList sqlParameters, DataSet ds)
        {
            // Bind and the first Query overload do the same thing: each adds a table named
            // SystemConst.DefaultTableName to ds. DataSet rejects a second table with the same
            // name, so pass a DataSet that does not already hold one.
            Database_ db = new Database_();
            return db.ExecuteDataset(commandText, sqlParameters, SystemConst.DefaultTableName, ds);
        }

        /**
         * <summary>
         * <para>描述：Query(commandText,sqlParameters,DataSet) 根据查询语句、查询参数、结果集返回查询数据.</para>
         * <para>完成时间：2006-02-06</para>
         * <param name="commandText">查询语句</param>
         * <param name="sqlParameters">查询条件参数</param>
         * <param name="dtTable">返回数据集</param>
         * <returns>状态代码</returns>
         * </summary>
         */
        public static ReturnCode Query(string commandText, ParameterList sqlParameters, DataSet ds)
        {
            Database_ db = new Database_();
            return db.ExecuteDataset(commandText, sqlParameters, SystemConst.DefaultTableName, ds);
        }

        /**
         * <summary>
         * <para>描述：Query(commandText,sqlParameters,tableName,DataSet) 根据查询语句、查询参数、命名结果集返回查询数据.</para>
         * <para>完成时间：2006-02-06</para>
         * <param name="commandText">查询语句</param>
         * <param name="sqlParameters">查询条件参数</param>
         * <param name="tableName">命名表名</para>
         * <param name="dtTable">返回数据集</param>
         * <returns>状态代码</returns>
         * </summary>
         */
        public static ReturnCode Query(string commandText, ParameterList sqlParameters, string tableName, DataSet ds)
        {
            // Lets several results share one DataSet under distinct table names.
            Database_ db = new Database_();
            return db.ExecuteDataset(commandText, sqlParameters, tableName, ds);
        }

        /**
         * <summary>
         * <para>描述：Query(commandText,sqlParameters,dtTable) 根据查询语句、查询参数、结果表返回查询数据.</para>
         * <para>完成时间：2006-05-03</para>
         * <param name="commandText">查询语句</param>
         * <param name="sqlParameters">查询条件参数</param>
         * <param name="dt">返回数据集</param>
         * <returns>状态代码</returns>
         * </summary>
         * 
         */
        public static ReturnCode Query(string commandText, ParameterList sqlParameters, DataTable dt)
        {
            // Fills the caller's table directly. Fill adds to any rows it already holds, and a
            // SqlException clears it.
            Database_ db = new Database_();
            return db.ExecuteDataset(commandText, sqlParameters, dt);
        }

        /**
         * <summary>
         * <para>描述：Execute(commandText,sqlParameters) 根据更新语句、更新、插入、删除参数,执行更新、插入、删除等语句.</para>
         * <para>完成时间：2006-02-06</para>
         * <param name="commandText">查询语句</param>
         * <param name="sqlParameters">更新、插入、删除参数</param>
         * <returns>状态代码类</returns>
         * </summary>
         */
        public static ReturnCode Execute(string commandText, ParameterList sqlParameters)
        {
            // The statement runs through the same fill path as a query. Any rows it returns land
            // in a throwaway DataSet, so only the ReturnCode reaches the caller.
            DataSet ds = new DataSet();
            Database_ db = new Database_();
            return db.ExecuteDataset(commandText, sqlParameters, SystemConst.ExecuteTableName, ds);
        }

        /**
         * <summary>
         * <para>描述：RunProc(procName,sqlParameters) 根据指定的存储过程和参数类型信息执行存储过程,返回状态代码类。</para>
         * <para>完成时间：2006-02-06</para>
         * <param name="procName">存储过程名</param>
         * <param name="sqlParameters">执行参数</param>
         * <returns>状态代码类</returns>
         * </summary>
         */
        public static ReturnCode RunProc(string procName, ParameterList sqlParameters)
        {
            Database_ db = new Database_();
            // Returns the procedure's RETURN value on success, -101 when no connection could be
            // opened, and -110 with the message on a SqlException.
            return db.RunProc(procName, sqlParameters);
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
        public static ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataTable SqlDT)
        {
            Database_ db = new Database_();
            // Fills SqlDT from the procedure's result set and reports its RETURN value, or -110
            // after clearing SqlDT.
            return db.RunProc(ProcedureName, sqlParameters, SqlDT);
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
        public static ReturnCode RunProc(string ProcedureName, ParameterList sqlParameters, DataSet ds)
        {
            Database_ db = new Database_();
            // Each result set becomes a table in ds.
            return db.RunProc(ProcedureName, sqlParameters, ds);
        }

        //工具函数================
        public SqlParameter MakeInParam(string ParamName, SqlDbType DbType, int Size, Object Value)
        {
            // Creates an input parameter; a Size of 0 or less leaves the size unset.
            return MakeParam(ParamName, DbType, Size, ParameterDirection.Input, Value);
        }

        public SqlParameter MakeOutParam(string ParamName, SqlDbType DbType, int Size)
        {
            // No value is passed, so MakeParam leaves Value unset for this output parameter.
            return MakeParam(ParamName, DbType, Size, ParameterDirection.Output, null);
        }

        /// <summary>
        /// A Size greater than 0 uses the sized constructor; otherwise Size keeps its default.
        /// Value is assigned for every direction except Output with a null value, so an input
        /// parameter built with null gets Value set to null.
        /// </summary>
        public SqlParameter MakeParam(string ParamName, SqlDbType DbType, Int32 Size, ParameterDirection Direction, object Value)
        {
            SqlParameter param;

            if (Size > 0)
                param = new SqlParameter(ParamName, DbType, Size);
            else
                param = new SqlParameter(ParamName, DbType);

            param.Direction = Direction;
            if (Direction != ParameterDirection.Output || Value != null)
                param.Value = Value;
            return param;
        }
    }
}
