// Stand-in for the application server's service object, one per connection: the session holds
// the login and the company. Data lives in the server's one in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Microsoft.Data.Sqlite;
using KNmAlnetoBD.ServiceReference;

namespace AppServer
{
    class Service( Server server ) : IKNmAlnetoWCF
    {
        bool loggedIn;
        object company;

        void Check()
        {
            if ( !loggedIn )
                throw new FaultException( "Sesión no iniciada" );
        }

        /// <summary>Runs sql with values bound as @p1, @p2, … and returns its rows, NULL as null.</summary>
        object[] Query( string sql, object[] values, int count = -1 )
        {
            lock ( server.Db )
            {
                using var command = server.Db.CreateCommand();
                command.CommandText = sql;
                for ( int i = 0; i < ( values?.Length ?? 0 ); i++ )
                    command.Parameters.AddWithValue( "@p" + ( i + 1 ), values[i] ?? DBNull.Value );
                using var reader = command.ExecuteReader();
                var rows = new List<object>();
                while ( rows.Count != count && reader.Read() )
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues( row );
                    rows.Add( row.Select( v => v is DBNull ? null : v ).ToArray() );
                }
                return rows.ToArray();
            }
        }

        static string Table( string provider ) => "\"" + provider.Replace( "\"", "\"\"" ) + "\"";

        public int ProgramLogin( object[] pDataIN, out object[] pDataOUT, out string pStError )
        {
            loggedIn = server.Login( pDataIN );
            pDataOUT = loggedIn ? new[] { pDataIN[0] } : null;
            pStError = loggedIn ? "" : "Usuario o clave incorrectos";
            return loggedIn ? 0 : 1;
        }

        public int Generic( object[] pDataIN, out object[] pDataOUT )
        {
            Check();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Check();
            return DateTime.Now;
        }

        public void ActualizarSalidas( string pStCodProg )
        {
            Check();
            server.Log.WriteLine( "ActualizarSalidas " + pStCodProg );
        }

        public void AsignaEmpresa( object[] pDataIN )
        {
            Check();
            company = pDataIN[0];
            server.Log.WriteLine( "AsignaEmpresa " + string.Join( ",", pDataIN ) );
        }

        public int GenerarRMT( object[] pDataIN )
        {
            Check();
            server.Log.WriteLine( "GenerarRMT " + string.Join( ",", pDataIN ) );
            return pDataIN.Length == 0 ? 1 : 0;
        }

        public void BuscarPathProgramaArreglo( object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT )
        {
            Check();
            pDataOUT = pArrPrograma.Select( p => (object)Path.Combine( AppContext.BaseDirectory, p.ToString() ) ).ToArray();
        }

        public int EjecutarSQL( object[] pDataIN, out object[] pDataOUT, out string pStError )
        {
            Check();
            try
            {
                pDataOUT = Query( (string)pDataIN[0], pDataIN.Skip( 1 ).ToArray() );
                pStError = "";
                return 0;
            }
            catch ( SqliteException ex )
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }

        // A provider is a table; an SQL error here reaches the client as a fault with its message.

        public object AS_GetProviderNames()
        {
            Check();
            return string.Join( ",", Query( "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null ).Select( r => ( (object[])r )[0] ) );
        }

        public object AS_GetRecords( string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData )
        {
            Check();
            var rows = CommandText != "" ? Query( CommandText, Params, Count ) : Query( "SELECT * FROM " + Table( ProviderName ), null, Count );
            RecsOut = rows.Length;
            return rows;
        }

        public void AS_Execute( string ProviderName, string CommandText, ref object Params, ref object OwnerData )
        {
            Check();
            Query( CommandText, Params as object[] );
        }

        public object AS_ApplyUpdates( string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData )
        {
            Check();
            var errors = new List<object>();
            foreach ( object[] row in (object[])Delta )
            {
                try
                {
                    Query( "INSERT INTO " + Table( ProviderName ) + " VALUES (" + string.Join( ",", row.Select( ( v, i ) => "@p" + ( i + 1 ) ) ) + ")", row );
                }
                catch ( SqliteException ex )
                {
                    errors.Add( ex.Message );
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetParams( string ProviderName, ref object OwnerData )
        {
            Check();
            lock ( server.Db )
            {
                using var command = server.Db.CreateCommand();
                command.CommandText = "SELECT * FROM " + Table( ProviderName );
                using var reader = command.ExecuteReader();
                return Enumerable.Range( 0, reader.FieldCount ).Select( i => (object)reader.GetName( i ) ).ToArray();
            }
        }

        public object AS_RowRequest( string ProviderName, object Row, int RequestType, ref object OwnerData )
        {
            Check();
            var first = (string)( (object[])AS_GetParams( ProviderName, ref OwnerData ) )[0];
            return Query( "SELECT * FROM " + Table( ProviderName ) + " WHERE " + Table( first ) + " = @p1", new[] { Row } );
        }

        public object AS_DataRequest( string ProviderName, object[] Data )
        {
            Check();
            return Data;
        }
    }
}
