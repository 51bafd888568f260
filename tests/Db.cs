using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using COSystemLib.Base;
using velrilio;
using Xunit;

/// <summary>
/// Seeds and reads rows through DataSource_, with the values as parameters @p0, @p1, ...
/// </summary>
static class Db
{
    // Under Mono, the AppDomain that xunit makes for the tests has a base folder without the
    // trailing separator that ASP.NET gives, so BaseDirectory + "bin\\velrilio.config" in the code
    // would miss the file beside the tests. This puts the separator back before any test runs.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void EndBaseDirectoryWithSeparator()
    {
        AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
        setup.ApplicationBase = setup.ApplicationBase.TrimEnd('/') + "/";
    }

    static ParameterList Parameters(object[] values)
    {
        ParameterList list = new ParameterList();
        for (int i = 0; i < values.Length; i++)
        {
            list.addParameter(new SqlParameter("@p" + i, values[i]));
        }
        return list;
    }

    public static void Seed(string sql, params object[] values)
    {
        Assert.Equal(100, DataSource_.Execute(sql, Parameters(values)).Code);
    }

    public static void SeedHouse(int houseID, string roomCode)
    {
        Seed("INSERT INTO 房屋信息(房屋ID,物业房屋编码) VALUES(@p0,@p1)", houseID, roomCode);
    }

    public static DataTable Rows(string sql, params object[] values)
    {
        DataTable dt = new DataTable();
        Assert.Equal(100, DataSource_.Query(sql, Parameters(values), dt).Code);
        return dt;
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
