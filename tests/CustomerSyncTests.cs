/*
 * xUnit tests that run CustomerSync against the database and check the 业主 and 人员信息 rows it writes.
 * They cover inserting and then updating a room's owner, unknown rooms and owner codes, and
 * deleting relations, which keeps the owner's own person row.
 */
using System.Data;
using velrilio;
using Xunit;

public class CustomerSyncTests
{
    CustomerSync sync = new CustomerSync();

    /// <summary>
    /// Rows[0] throws when no owner has the code, so a missing owner fails the test that calls
    /// this.
    /// </summary>
    static object OwnerID(string customerCode)
    {
        return Db.Rows("SELECT 业主ID FROM 业主 WHERE 物业业主编码=@p0", customerCode).Rows[0][0];
    }

    [Fact]
    public void SyncCustomerInsertsThenUpdatesTheOwnerOfTheRoom()
    {
        Db.SeedHouse(101, "1-1-101");
        Assert.Equal(100, sync.SyncCustomer("1-1-101", "C101", "张三", "男", "1980-01-01", "新业主").Code);
        // A second owner for the same room updates the existing row instead of adding one. The
        // asserts below show that the name and code change while the first remark stays, and that
        // the apostrophe in the name is stored intact.
        Assert.Equal(100, sync.SyncCustomer("1-1-101", "C101B", "O'Neil", "女", "1981-02-03", "不保存").Code);

        DataTable owners = Db.Rows("SELECT 业主ID,业主名,物业业主编码,业主信息描述 FROM 业主 WHERE 房屋ID=@p0", 101);
        Assert.Single(owners.Rows);
        Assert.Equal("O'Neil", owners.Rows[0]["业主名"]);
        Assert.Equal("C101B", owners.Rows[0]["物业业主编码"]);
        Assert.Equal("新业主", owners.Rows[0]["业主信息描述"]);
        DataTable people = Db.Rows("SELECT 姓名,性别,生日,是否为业主,与业主关系 FROM 人员信息 WHERE 业主ID=@p0", owners.Rows[0]["业主ID"]);
        Assert.Single(people.Rows);
        Assert.Equal(new object[] { "O'Neil", "女", "1981-02-03", 1, "业主" }, people.Rows[0].ItemArray);
    }

    [Fact]
    public void SyncCustomerWritesNothingForAnUnknownRoom()
    {
        // An unknown room is not an error: the code is still 100, though no owner row is written.
        Assert.Equal(100, sync.SyncCustomer("9-9-999", "C999", "王五", "男", "1980-01-01", "").Code);
        Assert.Empty(Db.Rows("SELECT 业主ID FROM 业主 WHERE 物业业主编码=@p0", "C999").Rows);
    }

    [Fact]
    public void SyncRelationCustomerAddsAMemberUnderTheOwner()
    {
        Db.SeedHouse(102, "1-1-102");
        sync.SyncCustomer("1-1-102", "C102", "赵六", "男", "1970-01-01", "");
        Assert.Equal(100, sync.SyncRelationCustomer("C102", "子", "赵小六", "男", "2010-05-06").Code);

        DataTable members = Db.Rows("SELECT 姓名,与业主关系 FROM 人员信息 WHERE 是否为业主=0 AND 业主ID=@p0", OwnerID("C102"));
        Assert.Single(members.Rows);
        Assert.Equal(new object[] { "赵小六", "子" }, members.Rows[0].ItemArray);
        // An owner code that matches no owner row gives -100.
        Assert.Equal(-100, sync.SyncRelationCustomer("C998", "子", "无名", "男", "2010-05-06").Code);
    }

    [Fact]
    public void DelRelationCustomerKeepsTheOwnerRow()
    {
        Db.SeedHouse(103, "1-1-103");
        sync.SyncCustomer("1-1-103", "C103", "钱七", "女", "1975-01-01", "");
        sync.SyncRelationCustomer("C103", "女", "钱小七", "女", "2005-01-01");
        sync.SyncRelationCustomer("C103", "子", "钱小八", "男", "2007-01-01");

        Assert.Equal(100, sync.DelRelationCustomer("C103").Code);
        DataTable left = Db.Rows("SELECT 姓名,是否为业主 FROM 人员信息 WHERE 业主ID=@p0", OwnerID("C103"));
        Assert.Single(left.Rows);
        Assert.Equal(new object[] { "钱七", 1 }, left.Rows[0].ItemArray);
    }
}
