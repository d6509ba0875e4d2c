/*
 * Exercises KNmAlneto end to end against an in-process AppServer stub reached over loopback,
 * checking return codes, out data and the COMException messages that errors come out as. Most
 * tests share one server on a free port that logs to Output, so they also share its single
 * in-memory database and its log. The two tests that create tables use their own table names, and
 * the log checks look for substrings rather than the whole text. The dropped-session test starts
 * its own server with a one-second idle limit, so its sleeps leave the shared server alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using AppServer;
using KNmAlnetoBD;
using Xunit;

public class KNmAlnetoTests
{
    /// <summary>
    /// Collects the shared server's log, which the server wraps in TextWriter.Synchronized so that
    /// sessions on different threads can write to it.
    /// </summary>
    static readonly StringWriter Output = new StringWriter();
    /// <summary>
    /// Port 0 lets the listener pick a free port, which tests read back through Port; the
    /// 600-second idle limit keeps sessions open for the length of any test.
    /// </summary>
    static readonly Server Shared = new Server( 0, "ana", "secreto", 600, Output );

    /// <summary>
    /// ProgramLogin's result is ignored, so a wrong password still gives a client, and the last
    /// part of the dropped-session test relies on that.
    /// </summary>
    static KNmAlneto Connect( Server server, string password = "secreto" )
    {
        var alneto = new KNmAlneto();
        alneto.Set_Appserver( "localhost", server.Port.ToString() );
        alneto.ProgramLogin( new object[] { "ana", password }, out _, out _ );
        return alneto;
    }

    [Fact]
    public void CallBeforeSetAppserverIsACOMExceptionNamingNullReference()
    {
        // No Set_Appserver call comes first, and the failure inside KNmAlneto is expected as a
        // COMException whose message names NullReferenceException.
        var ex = Assert.Throws<COMException>( () => new KNmAlneto().Generic( new object[] { "a" }, out _ ) );
        Assert.Contains( "System.NullReferenceException", ex.Message );
    }

    [Fact]
    public void ProgramLoginAnswersZeroWithDataOrOneWithTheError()
    {
        using var alneto = new KNmAlneto();
        alneto.Set_Appserver( "localhost", Shared.Port.ToString() );
        Assert.Equal( 1, alneto.ProgramLogin( new object[] { "ana", "mal" }, out _, out string error ) );
        Assert.Equal( "Usuario o clave incorrectos", error );
        // On success the stub answers the user name as the only element of the data.
        Assert.Equal( 0, alneto.ProgramLogin( new object[] { "ana", "secreto" }, out object data, out _ ) );
        Assert.Equal( new object[] { "ana" }, data );
    }

    [Fact]
    public void GenericRoundTripsTheArrayAndSendsDBNullAsEmptyString()
    {
        using var alneto = Connect( Shared );
        // The stub's Generic returns its input unchanged, so this checks that a string, an int and
        // a double keep their types across the round trip.
        Assert.Equal( 0, alneto.Generic( new object[] { "a", 2, 3.5 }, out object data ) );
        Assert.Equal( new object[] { "a", 2, 3.5 }, data );
        // The stub only echoes, so the single empty-string element shows that the client sends
        // DBNull.Value as an array holding an empty string.
        alneto.Generic( DBNull.Value, out data );
        Assert.Equal( new object[] { "" }, data );
    }

    [Fact]
    public void ServerCallsReachTheServer()
    {
        using var alneto = Connect( Shared );
        // The date is the server's DateTime.Now, so a minute either way allows for the time the
        // call takes.
        Assert.InRange( alneto.BuscarFechaServidor(), DateTime.Now.AddMinutes( -1 ), DateTime.Now.AddMinutes( 1 ) );
        alneto.ActualizarSalidas( "PRG01" );
        alneto.AsignaEmpresa( new object[] { "EMP7" } );
        Assert.Equal( 0, alneto.GenerarRMT( new object[] { "rmt", 3 } ) );
        // The stub's GenerarRMT answers 1 only for an empty array.
        Assert.Equal( 1, alneto.GenerarRMT( new object[0] ) );
        // The void calls are checked through the shared log, which holds lines from every test,
        // hence Contains.
        Assert.Contains( "ActualizarSalidas PRG01", Output.ToString() );
        Assert.Contains( "AsignaEmpresa EMP7", Output.ToString() );
        Assert.Contains( "GenerarRMT rmt,3", Output.ToString() );
        alneto.BuscarPathProgramaArreglo( new object[] { "a.exe", "b.exe" }, "", "U", "ana", out object paths );
        // The server runs in this process, so its AppContext.BaseDirectory is the test's own.
        Assert.Equal( new object[] { Path.Combine( AppContext.BaseDirectory, "a.exe" ), Path.Combine( AppContext.BaseDirectory, "b.exe" ) }, paths );
    }

    [Fact]
    public void EjecutarSQLReturnsRowsOrTheError()
    {
        using var alneto = Connect( Shared );
        Assert.Equal( 0, alneto.EjecutarSQL( new object[] { "CREATE TABLE sql1 (id INTEGER, name TEXT)" }, out _, out _ ) );
        // Values after the SQL text bind in order to @p1, @p2 and @p3, giving the rows (1, 'uno')
        // and (2, NULL).
        alneto.EjecutarSQL( new object[] { "INSERT INTO sql1 VALUES (@p1, @p2), (@p3, NULL)", 1, "uno", 2 }, out _, out _ );
        Assert.Equal( 0, alneto.EjecutarSQL( new object[] { "SELECT * FROM sql1 ORDER BY id" }, out object rows, out _ ) );
        // SQLite hands INTEGER columns back as long, hence 1L, and the stub turns NULL into null.
        Assert.Equal( new object[] { new object[] { 1L, "uno" }, new object[] { 2L, null } }, rows );
        Assert.Equal( 1, alneto.EjecutarSQL( new object[] { "SELECT * FROM missing" }, out _, out string error ) );
        Assert.Contains( "no such table: missing", error );
        // A bare string in place of an object array is expected to surface as a COMException
        // naming InvalidCastException.
        var ex = Assert.Throws<COMException>( () => alneto.EjecutarSQL( "SELECT 1", out _, out _ ) );
        Assert.Contains( "System.InvalidCastException", ex.Message );
    }

    [Fact]
    public void ProviderCallsWorkOnTables()
    {
        using var alneto = Connect( Shared );
        object owner = null, parameters = null;
        alneto.AS_Execute( "prov", "CREATE TABLE prov (id INTEGER PRIMARY KEY, name TEXT)", ref parameters, ref owner );
        // With no failed rows the stub returns null, which reaches the client as DBNull.Value.
        Assert.Equal( DBNull.Value, alneto.AS_ApplyUpdates( "prov", new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } }, 0, out int errors, ref owner ) );
        Assert.Equal( 0, errors );
        // The stub inserts row by row and goes on after a failure: id 1 exists already, so that
        // insert fails on the UNIQUE key while id 3 goes in, leaving one error and three rows.
        var failed = (object[])alneto.AS_ApplyUpdates( "prov", new object[] { new object[] { 1, "otro" }, new object[] { 3, "tres" } }, 0, out errors, ref owner );
        Assert.Equal( 1, errors );
        Assert.Contains( "UNIQUE", (string)failed.Single() );
        parameters = new object[] { "uno", "dos" };
        alneto.AS_Execute( "prov", "UPDATE prov SET name = upper(name) WHERE name IN (@p1, @p2)", ref parameters, ref owner );

        // With Count -1 the stub's Query never reaches its row limit, and with no CommandText it
        // reads the whole table; Params comes back as an empty string.
        parameters = DBNull.Value;
        Assert.Equal( new object[] { new object[] { 1L, "UNO" }, new object[] { 2L, "DOS" }, new object[] { 3L, "tres" } },
            alneto.AS_GetRecords( "prov", -1, out int count, 0, null, ref parameters, ref owner ) );
        Assert.Equal( 3, count );
        Assert.Equal( "", parameters );
        parameters = new object[] { 1 };
        // Count 2 caps the rows at two, and ids 2 and 3 are the only ones above 1, so the cap and
        // the filter agree here.
        Assert.Equal( new object[] { new object[] { "DOS" }, new object[] { "tres" } },
            alneto.AS_GetRecords( "prov", 2, out count, 0, "SELECT name FROM prov WHERE id > @p1 ORDER BY id", ref parameters, ref owner ) );
        Assert.Equal( 2, count );

        Assert.Contains( "prov", ( (string)alneto.AS_GetProviderNames() ).Split( ',' ) );
        Assert.Equal( new object[] { "id", "name" }, alneto.AS_GetParams( "prov", ref owner ) );
        // The stub looks the row up by the first column, id, so 3 finds the row whose name the
        // earlier update left in lower case.
        Assert.Equal( new object[] { new object[] { 3L, "tres" } }, alneto.AS_RowRequest( "prov", 3, 0, ref owner ) );
        Assert.Equal( new object[] { "a", 1 }, alneto.AS_DataRequest( "prov", new object[] { "a", 1 } ) );
    }

    [Fact]
    public void CallBeforeLoginGivesOnlyTheFaultText()
    {
        using var alneto = new KNmAlneto();
        alneto.Set_Appserver( "localhost", Shared.Port.ToString() );
        // Before login the stub throws a FaultException with this text, and the COMException
        // message is exactly that text, with no exception type in front.
        Assert.Equal( "Sesión no iniciada", Assert.Throws<COMException>( () => alneto.AS_GetProviderNames() ).Message );
    }

    [Fact]
    public void DroppedSessionRelogsInForRetryingCallsOnly()
    {
        // With a one-second idle limit, each two-second sleep below outlasts the server's read
        // timeout, so the session is dropped.
        var server = new Server( 0, "ana", "secreto", 1, TextWriter.Null );
        using var alneto = Connect( server );
        Thread.Sleep( 2000 );
        object owner = null, parameters = DBNull.Value;
        // AS_GetRecords still returns the row after the drop, so this call is retried after a new
        // login.
        Assert.Equal( new object[] { new object[] { 7L } }, alneto.AS_GetRecords( "", -1, out _, 0, "SELECT 7", ref parameters, ref owner ) );
        Thread.Sleep( 2000 );
        // After another drop, Generic is not retried and fails with the inactivity text at the end
        // of its message.
        var ex = Assert.Throws<COMException>( () => alneto.Generic( new object[] { "a" }, out _ ) );
        Assert.EndsWith( "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message );

        using var rejected = Connect( server, "mal" );
        Thread.Sleep( 2000 );
        // For a client whose login was refused, the call after the drop fails with exactly the
        // login error text.
        Assert.Equal( "Usuario o clave incorrectos", Assert.Throws<COMException>( () => rejected.EjecutarSQL( new object[] { "SELECT 1" }, out _, out _ ) ).Message );
    }

    [Fact]
    public void LoginWithNoServerReturnsOneWithTheConnectionError()
    {
        // Starting a listener on port 0 and stopping it at once gives a port that was free and has
        // no listener now.
        var listener = new TcpListener( IPAddress.Loopback, 0 );
        listener.Start();
        int port = ( (IPEndPoint)listener.LocalEndpoint ).Port;
        listener.Stop();
        var alneto = new KNmAlneto();
        alneto.Set_Appserver( "localhost", port.ToString() );
        Assert.Equal( 1, alneto.ProgramLogin( new object[] { "ana", "secreto" }, out object data, out string error ) );
        // On a failed connection the data comes back as 0 and the error names host and port.
        Assert.Equal( 0, data );
        Assert.Contains( "localhost:" + port, error );
        alneto.Dispose();
    }
}
