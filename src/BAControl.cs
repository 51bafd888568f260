/*
 * Builds a table of monitoring-point readings for controller devices. Device rows come from a
 * database query, and for each device a web service is asked for its records in a time window.
 * Each record is split on '#' and can be filtered by status. GetUrl supplies the service address
 * from bin\velrilio.config, and a built-in address is used when it yields nothing. Any exception
 * in GetBAControlData makes it return null rather than a partial table.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using COSystemLib.Base;
using COSystemLib.Business;

namespace velrilio
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of calls.
    /// </summary>
    public class BAControl
    {
        public BAControl()
        {
            
        }

        /// <summary>
        /// Returns one row per service record per device. The five device columns are copied from
        /// the query row, and 端口号, 端口描述, 状态 and 时间 come from '#'-separated fields 0, 1, 3 and 4 of
        /// the record; field 2 is not used. An empty BAControlName matches every device, and an
        /// empty BAStatus keeps every record.
        /// </summary>
        public DataTable GetBAControlData(string BAControlName, string StartTime, string EndTime, string BAStatus)
        {
            try
            {
                string strBAURL = GetUrl();
                // An empty result from GetUrl, which includes a missing or unreadable config file,
                // falls back to the fixed service address below.
                if (string.IsNullOrEmpty(strBAURL))
                {
                    strBAURL = "http://203.0.113.10:801/WebService/BAControlSearch.asmx";
                }

                DataTable dtAllControl = new DataTable();
                // WHERE 1=1 lets the optional name filter be appended as an AND clause. DISTINCT
                // collapses identical device rows.
                string strSql ="SELECT DISTINCT a.设备描述,a.设备型号,a.IP地址,b.楼名称,c.单元名称 FROM 设备 a \r\n"
                                +"LEFT JOIN 楼 b ON a.楼ID =b.楼ID \r\n"
                                +"LEFT JOIN 楼单元 c ON a.单元ID=c.单元ID WHERE 1=1 \r\n";
                if (!string.IsNullOrEmpty(BAControlName))
                {
                    // The name is a substring match, and SqlText doubles single quotes so that a
                    // name like O'Neil stays inside the literal.
                    strSql += "AND a.设备描述 LIKE '%"+PublicFuns.SqlText(BAControlName)+"%' \r\n";
                }
                // The ReturnCode is not checked. A SqlException in the query layer leaves the
                // table empty (see Database_.ExecuteDataset), so the loop below adds nothing.
                DataSource_.Query(strSql, null, dtAllControl);

                // Every result column is a string, including 时间, so values are stored exactly as
                // the service sent them.
                DataTable dtBAControlInfo = new DataTable();
                dtBAControlInfo.Columns.Add("设备描述",typeof(string));
                dtBAControlInfo.Columns.Add("设备型号",typeof(string));
                dtBAControlInfo.Columns.Add("IP地址",typeof(string));
                dtBAControlInfo.Columns.Add("楼名称",typeof(string));
                dtBAControlInfo.Columns.Add("单元名称",typeof(string));
                dtBAControlInfo.Columns.Add("端口号",typeof(string));
                dtBAControlInfo.Columns.Add("端口描述",typeof(string));
                dtBAControlInfo.Columns.Add("状态",typeof(string));
                dtBAControlInfo.Columns.Add("时间",typeof(string));

                //调用WebService获取状态数据
                ws_ba.BAControlSearch ws = new ws_ba.BAControlSearch();
                // One proxy is created and reused for every device in the loop.
                ws.Url = strBAURL;
                if (dtAllControl != null && dtAllControl.Rows.Count > 0)
                {
                    string strBAControlName, strBAControlModel, strBAControlIP, strBuildingName, strUnitName;
                    string[] arrBAData = null;
                    //逐个查询返回的读写控制器,获取监控点状态
                    for(int k=0; k<= dtAllControl.Rows.Count-1; k++)
                    {
                        // ToString on a DBNull from an unmatched LEFT JOIN gives an empty string,
                        // so a missing building or unit name becomes empty.
                        strBAControlName = dtAllControl.Rows[k]["设备描述"].ToString();
                        strBAControlModel = dtAllControl.Rows[k]["设备型号"].ToString();
                        strBAControlIP = dtAllControl.Rows[k]["IP地址"].ToString();
                        strBuildingName = dtAllControl.Rows[k]["楼名称"].ToString();
                        strUnitName = dtAllControl.Rows[k]["单元名称"].ToString();
                        // Cleared for each device; the null-or-empty check below then skips
                        // devices with no records.
                        arrBAData = null;
                        // Makes one web service call per device, keyed by the device description
                        // rather than its IP, and passes the caller's time strings unchanged.
                        arrBAData = ws.GetBADataByControl(strBAControlName,StartTime,EndTime);
                        if(arrBAData!=null&&arrBAData.Length>0)
                        {
                           foreach(string strBAData in arrBAData)
                           { //  设备描述——读写控制器描述
                             //  地址——读写控制器IP地址
                             //  类型——读写控制器类型
                             //  ——BAC端口号——产生监控数据的端口号
                             //  ——BAC端口描述——产生监控数据的端口描述
                             //  状态——监控点的输出状态
                             //  时间——读写控制器处理数据的时间  
                               if (string.IsNullOrEmpty(BAStatus) || BAStatus==strBAData.Split('#')[3])
                               {
                                   // Example: the record "3#Fan#x#1#12:00" with BAStatus empty or
                                   // "1" gives 端口号 3, 端口描述 Fan, 状态 1 and 时间 12:00; with BAStatus
                                   // "0" it is skipped.
                                   DataRow row = dtBAControlInfo.NewRow();
                                   row["设备描述"] = strBAControlName;
                                   row["设备型号"] = strBAControlModel;
                                   row["IP地址"] = strBAControlIP;
                                   row["楼名称"] = strBuildingName;
                                   row["单元名称"] = strUnitName;
                                   row["端口号"] = strBAData.Split('#')[0];
                                   row["端口描述"] = strBAData.Split('#')[1];
                                   row["状态"] = strBAData.Split('#')[3];
                                   row["时间"] = strBAData.Split('#')[4];
                                   dtBAControlInfo.Rows.Add(row);  
                               }

                           }
                        }
                    }
                }
                // An empty table, not null, is returned when no device matches or no records come
                // back.
                return dtBAControlInfo;
                
            }
            catch
            {
                // Any exception discards the rows built so far and yields null. This includes
                // exceptions from the web service, from the query layer, or from a record with
                // fewer than five '#' fields.
                return null;
            }
       }

        /// <summary>
        /// Scans every add element in bin\velrilio.config, and the last one keyed
        /// WebServiceURL_BAControl wins. A missing file or bad XML yields an empty string.
        /// </summary>
        private string GetUrl()
        {
            string strURLValues = "";
            // BaseDirectory is the application root, so the file is read from its bin folder.
            string configFile = AppDomain.CurrentDomain.BaseDirectory + "bin\\velrilio.config";
            try
            {
                //得到配置信息
                using (System.Xml.XmlReader xr = System.Xml.XmlReader.Create(configFile))
                {
                    string strkey;
                    //取得表达式集合  
                    while (xr.ReadToFollowing("add"))
                    {
                        // ReadToFollowing finds add elements at any depth, so a matching key in
                        // any section counts.
                        strkey = xr.GetAttribute("key");
                        if (strkey == "WebServiceURL_BAControl")
                        {
                            // A matching element without a value attribute sets the result to
                            // null, which the caller's IsNullOrEmpty check also treats as missing.
                            strURLValues = xr.GetAttribute("value");
                        }
                    }
                }
            }
            catch
            {
                strURLValues = "";
            }
            return strURLValues;
        }
    }
}
