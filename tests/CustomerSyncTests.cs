using System.Data;
using velrilio;
using Xunit;

public class CustomerSyncTests
{
    CustomerSync sync = new CustomerSync();

    static object OwnerID(string customerCode)
    {
        return Db.Rows("SELECT 业主ID FROM 业主 WHERE 物业业主编码=@p0", customerCode).Rows[0][0];
    }

    [Fact]
    public void SyncCustomerInsertsThenUpdatesTheOwnerOfTheRoom()
    {
        Db.SeedHouse(101, "J1-1-101");
        Assert.Equal(100, sync.SyncCustomer("J1-1-101", "J1-A", "张三", "男", "1980-01-01", "新业主").Code);
        Assert.Equal(100, sync.SyncCustomer("J1-1-101", "J1-B", "O'Neil", "女", "1981-02-03", "不保存").Code);

        DataTable owners = Db.Rows("SELECT 业主ID,业主名,物业业主编码,业主信息描述 FROM 业主 WHERE 房屋ID=@p0", 101);
        Assert.Single(owners.Rows);
        Assert.Equal("O'Neil", owners.Rows[0]["业主名"]);
        Assert.Equal("J1-B", owners.Rows[0]["物业业主编码"]);
        Assert.Equal("新业主", owners.Rows[0]["业主信息描述"]);
        DataTable people = Db.Rows("SELECT 姓名,性别,生日,是否为业主,与业主关系 FROM 人员信息 WHERE 业主ID=@p0", owners.Rows[0]["业主ID"]);
        Assert.Single(people.Rows);
        Assert.Equal(new object[] { "O'Neil", "女", "1981-02-03", 1, "业主" }, people.Rows[0].ItemArray);
    }

    [Fact]
    public void SyncCustomerWritesNothingForAnUnknownRoom()
    {
        Assert.Equal(100, sync.SyncCustomer("J1-no-such-room", "J1-C", "王五", "男", "1980-01-01", "").Code);
        Assert.Empty(Db.Rows("SELECT 业主ID FROM 业主 WHERE 物业业主编码=@p0", "J1-C").Rows);
    }

    [Fact]
    public void SyncRelationCustomerAddsAMemberUnderTheOwner()
    {
        Db.SeedHouse(102, "J2-1-102");
        sync.SyncCustomer("J2-1-102", "J2-A", "赵六", "男", "1970-01-01", "");
        Assert.Equal(100, sync.SyncRelationCustomer("J2-A", "子", "赵小六", "男", "2010-05-06").Code);

        DataTable members = Db.Rows("SELECT 姓名,与业主关系 FROM 人员信息 WHERE 是否为业主=0 AND 业主ID=@p0", OwnerID("J2-A"));
        Assert.Single(members.Rows);
        Assert.Equal(new object[] { "赵小六", "子" }, members.Rows[0].ItemArray);
        Assert.Equal(-100, sync.SyncRelationCustomer("J2-no-such-owner", "子", "无名", "男", "2010-05-06").Code);
    }

    [Fact]
    public void DelRelationCustomerKeepsTheOwnerRow()
    {
        Db.SeedHouse(103, "J3-1-103");
        sync.SyncCustomer("J3-1-103", "J3-A", "钱七", "女", "1975-01-01", "");
        sync.SyncRelationCustomer("J3-A", "女", "钱小七", "女", "2005-01-01");
        sync.SyncRelationCustomer("J3-A", "子", "钱小八", "男", "2007-01-01");

        Assert.Equal(100, sync.DelRelationCustomer("J3-A").Code);
        DataTable left = Db.Rows("SELECT 姓名,是否为业主 FROM 人员信息 WHERE 业主ID=@p0", OwnerID("J3-A"));
        Assert.Single(left.Rows);
        Assert.Equal(new object[] { "钱七", 1 }, left.Rows[0].ItemArray);
    }
}
