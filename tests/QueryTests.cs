/*
 * Exercises CardInfo and FixInfo against seeded rows. A static constructor writes three alarm log
 * rows, 501 to 503, on successive days. The card test seeds a house, an owner synced through
 * CustomerSync, a unit, a door unit and two cards. Each test compares the IDs or fields that come
 * back, covering date, subject, building, unit and room filters and a newest-first order.
 */
using System.Data;
using System.Linq;
using velrilio;
using Xunit;

public class QueryTests
{
    static QueryTests()
    {
        // Rows 501 and 503 share subject, unit and room but differ in building, so a building
        // filter can split them.
        string alarm = "INSERT INTO 报警日志(报警ID,报警时间,报警主题,楼,单元,房间) VALUES(@p0,@p1,@p2,@p3,@p4,@p5)";
        Db.Seed(alarm, 501, "2026-11-01 08:00:00", "测试火警", 1, 2, 301);
        Db.Seed(alarm, 502, "2026-11-02 09:00:00", "测试水浸", 1, 3, 302);
        Db.Seed(alarm, 503, "2026-11-03 10:00:00", "测试火警", 2, 2, 301);
    }

    static int[] IDs(DataTable dt)
    {
        return dt.Rows.Cast<DataRow>().Select(row => (int)row["报警ID"]).ToArray();
    }

    [Fact]
    public void QueryCardInfoListsTheOwnersCardsWithStatusText()
    {
        Db.SeedHouse(104, "1-1-104");
        new CustomerSync().SyncCustomer("1-1-104", "C104", "孙九", "男", "1960-01-01", "");
        // The person ID is read back from the row the sync wrote, so both cards point at that
        // owner.
        object person = Db.Rows("SELECT 人员ID FROM 人员信息 WHERE 姓名=@p0", "孙九").Rows[0][0];
        Db.Seed("INSERT INTO 楼单元(单元ID,单元号,单元名称) VALUES(@p0,@p1,@p2)", 41, "3", "3单元");
        Db.Seed("INSERT INTO 单元门口机(门口机ID,门口号,单元ID) VALUES(@p0,@p1,@p2)", 41, "01", 41);
        string card = "INSERT INTO 卡(卡ID,CardID,卡拥有人,卡记录时间,人员ID,房屋ID) VALUES(@p0,@p1,@p2,@p3,@p4,@p5)";
        Db.Seed(card, 401, "CARD-401", "孙九", "2026-01-01", person, 104);
        Db.Seed(card, 402, "CARD-402", "孙九", "2026-01-02", person, 104);
        Db.Seed("INSERT INTO 卡适用范围(卡ID,门口机ID,状态) VALUES(@p0,@p1,@p2)", 401, 41, 1);
        // Card 401 has state 1 and card 402 has state 0, and the test expects these to become two
        // different status texts.
        Db.Seed("INSERT INTO 卡适用范围(卡ID,门口机ID,状态) VALUES(@p0,@p1,@p2)", 402, 41, 0);

        DataTable cards = new CardInfo().QueryCardInfo("C104");
        Assert.Equal(2, cards.Rows.Count);
        DataRow issued = cards.Select("CardID='CARD-401'")[0];
        Assert.Equal("中心已发卡", issued["状态"]);
        Assert.Equal("01", issued["门口号"]);
        Assert.Equal("3单元", issued["单元名称"]);
        Assert.Equal("1-1-104", issued["物业房屋编码"]);
        Assert.Equal("中心已登记", cards.Select("CardID='CARD-402'")[0]["状态"]);
    }

    [Fact]
    public void FixInfoQueryAppliesTheFiltersNewestFirst()
    {
        FixInfo fix = new FixInfo();
        // The subject filter 测试 matches all three rows, and they come back newest first: 503, 502,
        // 501.
        Assert.Equal(new[] { 503, 502, 501 }, IDs(fix.Query(null, "", "测试", null, null, null)));
        // Building 1 keeps 501 and 502, since 503 is in building 2.
        Assert.Equal(new[] { 502, 501 }, IDs(fix.Query("", null, "测试", "1", null, null)));
        Assert.Equal(new[] { 503 }, IDs(fix.Query("2026-11-02", "2026-11-03 23:59:59", "火警", "2", "2", "301")));
        Assert.Equal(new[] { 502 }, IDs(fix.Query("2026-11-02", "2026-11-02 23:59:59", "测试", null, "3", "302")));
    }

    [Fact]
    public void FixInfoQueryMatchesNothingForANonNumericBuilding()
    {
        // The building 1号 is not a number, and the query then gives no rows rather than failing.
        Assert.Empty(new FixInfo().Query(null, null, "测试", "1号", null, null).Rows);
    }

    [Fact]
    public void FixInfoQueryWithMinIDKeepsLaterIDs()
    {
        FixInfo fix = new FixInfo();
        // The seventh argument keeps only IDs above 501, and a non-numeric value such as abc gives
        // no rows.
        Assert.Equal(new[] { 503, 502 }, IDs(fix.Query(null, null, "测试", null, null, null, "501")));
        Assert.Equal(new[] { 503 }, IDs(fix.Query(null, null, "测试", null, "2", null, "501")));
        Assert.Empty(fix.Query(null, null, "测试", null, null, null, "abc").Rows);
    }
}
