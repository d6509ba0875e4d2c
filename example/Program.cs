// The part a COM client plays: dotnet run --project example -- HOST PORT USER PASSWORD "SQL"
using System;
using KNmAlnetoBD;

var alneto = new KNmAlneto();
alneto.Set_Appserver( args[0], args[1] );
int login = alneto.ProgramLogin( new object[] { args[2], args[3] }, out _, out string error );
Console.WriteLine( "ProgramLogin: " + login + " " + error );
Console.WriteLine( "BuscarFechaServidor: " + alneto.BuscarFechaServidor() );
int result = alneto.EjecutarSQL( new object[] { args[4] }, out object rows, out error );
Console.WriteLine( "EjecutarSQL: " + result + " " + error );
foreach ( object[] row in (object[])rows ?? new object[0] )
    Console.WriteLine( string.Join( " | ", row ) );
alneto.Dispose();
