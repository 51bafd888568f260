/*
 * Queries the 报警日志 table with optional filters and returns the rows newest first. The two Query
 * overloads build the same filter chain, and the second also keeps only rows whose 报警ID is above
 * MinID. Text filters are quoted through PublicFuns.SqlText, and numeric ones go through
 * PublicFuns.SqlNumber.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;

using COSystemLib.Base;

namespace velrilio
{
    public class FixInfo
    {
        public FixInfo()
        {
        }

        /// <summary>
        /// A null or empty argument adds no condition, so all-empty arguments return every row. The
        /// time bounds are inclusive and are passed as the caller's strings. title is a substring
        /// match.
        /// </summary>
        public DataTable Query(string StartTime, string EndTime, string title, string BuildingNo, string Unit, string Room)
        {
            string strQuery = "";
            strQuery = "SELECT * FROM 报警日志 WHERE 1=1 \r\n";
            if (StartTime != null && StartTime.Length > 0)
            {
                strQuery += "AND 报警时间 >= '" + PublicFuns.SqlText(StartTime) + "' \r\n";
            }
            if (EndTime != null && EndTime.Length > 0)
            {
                strQuery += "AND 报警时间 <= '" + PublicFuns.SqlText(EndTime) + "' \r\n";
            }
            if (title != null && title.Length > 0)
            {
                strQuery += "AND 报警主题 LIKE '%" + PublicFuns.SqlText(title) + "%' \r\n";
            }
            if (BuildingNo != null && BuildingNo.Length > 0)
            {
                // SqlNumber turns a non-numeric value into NULL, and 楼= NULL matches nothing under
                // SQL Server's default NULL comparison. A bad building number therefore returns no
                // rows rather than dropping the filter.
                strQuery += "AND 楼= " + PublicFuns.SqlNumber(BuildingNo) + " \r\n";
            }
            if (Unit != null && Unit.Length > 0)
            {
                strQuery += "AND 单元=" + PublicFuns.SqlNumber(Unit) + " \r\n";
            }
            if (Room != null && Room.Length > 0)
            {
                strQuery += "AND 房间 = " + PublicFuns.SqlNumber(Room) + " \r\n";
            }
            strQuery += " ORDER BY 报警时间 DESC";
            // The ReturnCode is not checked. A SqlException leaves dt empty and any other
            // exception is caught below, so the caller gets a table, never null.
            DataTable dt = new DataTable();
            try
            {
                DataSource_.Query(strQuery, null, dt);
                return dt;
            }
            catch (Exception)
            {
                return dt;
            }
        }

        public DataTable Query(string StartTime, string EndTime, string title, string BuildingNo, string Unit, string Room,string MinID)
        {
            string strQuery = "";
            // Example: a MinID of "120" gives 报警ID > 120, so only later alarms come back. A
            // non-numeric MinID gives 报警ID > NULL, which matches no row.
            strQuery = "SELECT * FROM 报警日志 WHERE 1=1 AND 报警ID > "+PublicFuns.SqlNumber(MinID)+" \r\n";
            if (StartTime != null && StartTime.Length > 0)
            {
                strQuery += "AND 报警时间 >= '" + PublicFuns.SqlText(StartTime) + "' \r\n";
            }
            if (EndTime != null && EndTime.Length > 0)
            {
                strQuery += "AND 报警时间 <= '" + PublicFuns.SqlText(EndTime) + "' \r\n";
            }
            if (title != null && title.Length > 0)
            {
                strQuery += "AND 报警主题 LIKE '%" + PublicFuns.SqlText(title) + "%' \r\n";
            }
            if (BuildingNo != null && BuildingNo.Length > 0)
            {
                strQuery += "AND 楼= " + PublicFuns.SqlNumber(BuildingNo) + " \r\n";
            }
            if (Unit != null && Unit.Length > 0)
            {
                strQuery += "AND 单元=" + PublicFuns.SqlNumber(Unit) + " \r\n";
            }
            if (Room != null && Room.Length > 0)
            {
                strQuery += "AND 房间 = " + PublicFuns.SqlNumber(Room) + " \r\n";
            }
            strQuery += " ORDER BY 报警时间 DESC";
            DataTable dt = new DataTable();
            try
            {
                DataSource_.Query(strQuery, null, dt);
                return dt;
            }
            catch (Exception)
            {
                return dt;
            }
        }

    }
}
