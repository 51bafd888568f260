/*
 * Checks DataSource_ against the database. A static constructor seeds three houses whose codes
 * start with DS- and a stored procedure that counts and lists those codes and returns 7. The tests
 * run a query built from conditions and order-bys, the procedure through its three RunProc
 * overloads, failing SQL, and the schema lookup. Each test asserts the ReturnCode code that comes
 * back.
 */
using System.Collections;
using System.Data;
using System.Linq;
using COSystemLib.Base;
using velrilio;
using Xunit;

public class DataSourceTests
{
    static DataSourceTests()
    {
        // The IDs run 901 to 903 while the codes run b, a, c, so a sort by code gives a different
        // order from a sort by ID.
        Db.SeedHouse(901, "DS-b");
        Db.SeedHouse(902, "DS-a");
        Db.SeedHouse(903, "DS-c");
        // The procedure's RETURN value of 7 differs from the 100 the other calls give, so the
        // tests can see RunProc pass the procedure's own return value through as its code.
        Db.Seed("CREATE PROCEDURE HousesByCode @code NVARCHAR(50), @count INT OUTPUT AS\r\n"
            + "SELECT @count=COUNT(*) FROM 房屋信息 WHERE 物业房屋编码 LIKE @code\r\n"
            + "SELECT 物业房屋编码 FROM 房屋信息 WHERE 物业房屋编码 LIKE @code ORDER BY 物业房屋编码\r\n"
            + "RETURN 7");
    }

    DataSource_ source = new DataSource_();

    ParameterList ProcParameters(out System.Data.SqlClient.SqlParameter count)
    {
        ParameterList list = new ParameterList();
        list.addParameter(source.MakeInParam("@code", SqlDbType.NVarChar, 50, "DS-%"));
        list.addParameter(count = source.MakeOutParam("@count", SqlDbType.Int, 4));
        return list;
    }

    [Fact]
    public void QueryAppendsConditionsAndOrderBys()
    {
        ParameterList list = new ParameterList();
        list.addParameter(source.MakeInParam("@code", SqlDbType.NVarChar, 50, "DS-%"));
        list.addCondition("物业房屋编码 LIKE @code");
        // The second condition drops 903 (DS-c), and ordering by code puts DS-a (ID 902) before
        // DS-b (901).
        list.addCondition("房屋ID < 903");
        list.addOrderBy("物业房屋编码");
        DataSet ds = new DataSet();
        Assert.Equal(100, DataSource_.Bind("SELECT 物业房屋编码 FROM 房屋信息", list, ds).Code);
        Assert.Equal(new object[] { "DS-a", "DS-b" }, ds.Tables[SystemConst.DefaultTableName].Rows.Cast<DataRow>().Select(row => row[0]).ToArray());
    }

    [Fact]
    public void RunProcReturnsTheCodeOutputsAndRows()
    {
        System.Data.SqlClient.SqlParameter count;
        Assert.Equal(7, DataSource_.RunProc("HousesByCode", ProcParameters(out count)).Code);
        // All three seeded codes match DS-%, so the output parameter holds 3.
        Assert.Equal(3, count.Value);

        DataTable dt = new DataTable();
        Assert.Equal(7, DataSource_.RunProc("HousesByCode", ProcParameters(out count), dt).Code);
        Assert.Equal("DS-a", dt.Rows[0][0]);
        Assert.Equal(3, dt.Rows.Count);

        DataSet ds = new DataSet();
        Assert.Equal(7, DataSource_.RunProc("HousesByCode", ProcParameters(out count), ds).Code);
        Assert.Equal(3, ds.Tables[0].Rows.Count);
    }

    [Fact]
    public void AnSqlErrorGivesMinus110WithTheMessage()
    {
        DataTable dt = new DataTable();
        ReturnCode r = DataSource_.Query("SELECT * FROM 不存在的表", null, dt);
        Assert.Equal(-110, r.Code);
        Assert.Contains("不存在的表", r.Summary);
        // A missing procedure also gives -110, here with a null parameter list.
        Assert.Equal(-110, DataSource_.RunProc("NoSuchProc", null).Code);
    }

    [Fact]
    public void GetStructuresHoldsTheSchemasTables()
    {
        Hashtable structures = DataSource_.getStructures();
        foreach (string table in new[] { "设备", "楼", "楼单元", "卡", "卡适用范围", "单元门口机", "人员信息", "业主", "房屋信息", "报警日志" })
        {
            Assert.Empty(((DataTable)structures[table]).Rows);
        }
        // The count of 10 pins the result to exactly the listed tables, and each of them has
        // columns but no rows.
        Assert.Equal(10, structures.Count);
        Assert.True(((DataTable)structures["业主"]).Columns.Contains("物业业主编码"));
    }
}
