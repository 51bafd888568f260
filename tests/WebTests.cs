/*
 * Checks the building-automation query BAControl and the SOAP web service. A static constructor
 * seeds one building, one unit and three controller devices, all tied to building 61 and unit 61.
 * The point tests match devices by description and filter by date range and status, and they
 * compare rows as flattened strings. The last test posts a raw SendMessage request to a service on
 * local port 8080, then reads the log file it writes.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using velrilio;
using Xunit;

public class WebTests
{
    static WebTests()
    {
        Db.Seed("INSERT INTO 楼(楼ID,楼名称) VALUES(@p0,@p1)", 61, "1号楼");
        Db.Seed("INSERT INTO 楼单元(单元ID,单元号,单元名称) VALUES(@p0,@p1,@p2)", 61, "1", "1单元");
        string device = "INSERT INTO 设备(设备ID,设备描述,设备型号,IP地址,楼ID,单元ID) VALUES(@p0,@p1,@p2,@p3,@p4,@p5)";
        Db.Seed(device, 601, "1号楼控制器", "BA-100", "10.0.0.61", 61, 61);
        Db.Seed(device, 602, "2号楼控制器", "BA-100", "10.0.0.62", 61, 61);
        Db.Seed(device, 603, "3号楼控制器", "BA-200", "10.0.0.63", 61, 61);
    }

    /// <summary>
    /// Each row is flattened to description/port/status/time, so a whole result can be compared as
    /// one string array.
    /// </summary>
    static string[] Points(DataTable dt)
    {
        return dt.Rows.Cast<DataRow>().Select(row => row["设备描述"] + "/" + row["端口号"] + "/" + row["状态"] + "/" + row["时间"]).ToArray();
    }

    [Fact]
    public void GetBAControlDataListsTheMatchingDevicesPoints()
    {
        // Of the three seeded descriptions, only 1号楼控制器 contains 1号楼. Its two ports come back for
        // that day, port 1 first.
        DataTable dt = new BAControl().GetBAControlData("1号楼", "2026-12-01", "2026-12-01 23:59:59", "");
        Assert.Equal(new[] { "1号楼控制器/1/1/2026-12-01 08:00:00", "1号楼控制器/2/0/2026-12-01 08:00:00" }, Points(dt));
        Assert.Equal("1号楼大堂照明", dt.Rows[0]["端口描述"]);
        Assert.Equal("10.0.0.61", dt.Rows[0]["IP地址"]);
        Assert.Equal("1单元", dt.Rows[0]["单元名称"]);
    }

    [Fact]
    public void GetBAControlDataFiltersByStatus()
    {
        // Empty dates drop the time range, and status 0 keeps only points with that status. The
        // match covers every device whose description contains 号楼控制器.
        Assert.Equal(new[] { "1号楼控制器/2/0/2026-12-01 08:00:00", "1号楼控制器/1/0/2026-12-02 20:00:00" },
            Points(new BAControl().GetBAControlData("号楼控制器", "", "", "0")));
    }

    [Fact]
    public void GetBAControlDataGivesNoRowsForADeviceWithoutRecords()
    {
        // Device 603 is seeded but has no point records, so the result is empty rather than an
        // error.
        Assert.Empty(new BAControl().GetBAControlData("3号楼控制器", "", "", "").Rows);
    }

    [Fact]
    public void ServiceSendMessageReachesTheIndoorUnit()
    {
        // A GUID makes the message unique, so the log check can't match text from an earlier run.
        string message = "hello " + Guid.NewGuid();
        WebClient client = new WebClient { Encoding = Encoding.UTF8 };
        client.Headers["Content-Type"] = "text/xml; charset=utf-8";
        // SOAP 1.1 needs the quoted SOAPAction header naming the operation. The empty ReturnInfo
        // sent in the body comes back filled in the response.
        client.Headers["SOAPAction"] = "\"http://tempuri.org/SendMessage\"";
        string response = client.UploadString("http://127.0.0.1:8080/Service.asmx",
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
            + "<SendMessage xmlns=\"http://tempuri.org/\"><BuildingNumber>1</BuildingNumber><Unit>2</Unit><Layer>3</Layer>"
            + "<Room>301</Room><Message>" + message + "</Message><ReturnInfo /></SendMessage></soap:Body></soap:Envelope>");

        Assert.Contains("<SendMessageResult>true</SendMessageResult>", response);
        Assert.Contains("<ReturnInfo>Message sent to room 1-2-3-301</ReturnInfo>", response);
        // The log path is relative to the test's base folder: four levels up, then into stubs.
        string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/sendmessage.log");
        Assert.Contains("1-2-3-301\t" + message, File.ReadAllText(log));
    }
}
