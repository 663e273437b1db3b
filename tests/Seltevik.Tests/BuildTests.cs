/*
 * Checks that the Seltevik.Core assembly loads under its expected name.
 */
namespace Seltevik.Tests;

public class BuildTests
{
    [Fact]
    public void CoreAssemblyLoads()
    {
        Assert.Equal("Seltevik.Core", typeof(Seltevik.Core.Data.ModelBase).Assembly.GetName().Name);
    }
}
