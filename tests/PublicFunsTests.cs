/*
 * Checks that room codes have their dashes turned into underscores, and that DataSource_'s
 * parameter factories set size, direction and value.
 */
using System.Data;
using System.Data.SqlClient;
using velrilio;
using Xunit;

public class PublicFunsTests
{
    [Fact]
    public void TransformRoomCodeUsesUnderscores()
    {
        Assert.Equal("1_2_301", PublicFuns.TransformRoomCode("1-2-301"));
    }

    [Fact]
    public void MakeParamFollowsSizeAndDirectionRules()
    {
        DataSource_ ds = new DataSource_();
        SqlParameter sized = ds.MakeInParam("@name", SqlDbType.NVarChar, 20, "x");
        Assert.Equal(20, sized.Size);
        Assert.Equal(ParameterDirection.Input, sized.Direction);
        // A size of 0 leaves Size at 0, here for an Int input.
        Assert.Equal(0, ds.MakeParam("@id", SqlDbType.Int, 0, ParameterDirection.Input, 1).Size);

        SqlParameter output = ds.MakeOutParam("@out", SqlDbType.Int, 4);
        Assert.Equal(ParameterDirection.Output, output.Direction);
        Assert.Null(output.Value);

        // A null input value comes back as a null Value.
        Assert.Null(ds.MakeInParam("@empty", SqlDbType.Int, 4, null).Value);
    }
}
