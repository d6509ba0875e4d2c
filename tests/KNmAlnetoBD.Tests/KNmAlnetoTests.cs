using System.Runtime.InteropServices;
using KNmAlnetoBD;
using Xunit;

public class KNmAlnetoTests
{
    [Fact]
    public void CallBeforeSetAppserverIsACOMExceptionNamingNullReference()
    {
        var ex = Assert.Throws<COMException>( () => new KNmAlneto().Generic( new object[] { "a" }, out _ ) );
        Assert.Contains( "System.NullReferenceException", ex.Message );
    }
}
