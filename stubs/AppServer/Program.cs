// Stand-in for the application server, which can't be had here: speaks the net.tcp framing and
// binary encoding that the WCF client packages send, and answers ServiceReference.IKNmAlnetoWCF
// through Service, one object per connection.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using Microsoft.Data.Sqlite;
using KNmAlnetoBD.ServiceReference;

namespace AppServer
{
    public class Server
    {
        const string Ns = "http://kactus";
        readonly TcpListener listener;
        readonly string user, password;
        readonly int idleSeconds;
        internal readonly TextWriter Log;
        internal readonly SqliteConnection Db = new SqliteConnection( "Data Source=:memory:" );

        public int Port => ( (IPEndPoint)listener.LocalEndpoint ).Port;

        public static void Main( string[] args )
        {
            new Server( int.Parse( args[0] ), args[1], args[2], args.Length > 3 ? int.Parse( args[3] ) : 600, Console.Out );
            Console.WriteLine( "Listening on 127.0.0.1:" + args[0] );
            Thread.Sleep( Timeout.Infinite );
        }

        /// <summary>Listens on 127.0.0.1:port (0 takes a free port) and serves each connection on its own thread.</summary>
        public Server( int port, string user, string password, int idleSeconds, TextWriter log )
        {
            this.user = user;
            this.password = password;
            this.idleSeconds = idleSeconds;
            Log = TextWriter.Synchronized( log );
            Db.Open();
            listener = new TcpListener( IPAddress.Loopback, port );
            listener.Start();
            new Thread( () =>
            {
                while ( true )
                {
                    var socket = listener.AcceptSocket();
                    new Thread( () => Serve( socket ) ) { IsBackground = true }.Start();
                }
            } ) { IsBackground = true }.Start();
        }

        internal bool Login( object[] data ) => data?.Length == 2 && Equals( data[0], user ) && Equals( data[1], password );

        void Serve( Socket socket )
        {
            // A read that waits longer than the inactivity limit ends the session.
            socket.ReceiveTimeout = idleSeconds * 1000;
            var service = new Service( this );
            var encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            var buffers = BufferManager.CreateBufferManager( 0, int.MaxValue );
            try
            {
                using var stream = new NetworkStream( socket );
                for ( int record; ( record = ReadByte( stream ) ) != 0x0C; )
                {
                    if ( record == 0x00 ) { ReadByte( stream ); ReadByte( stream ); }
                    else if ( record == 0x01 || record == 0x03 ) ReadByte( stream );
                    else if ( record == 0x02 ) stream.ReadExactly( new byte[ReadSize( stream )] );
                    else return;
                }
                stream.WriteByte( 0x0B );
                while ( ReadByte( stream ) == 0x06 )
                {
                    int size = ReadSize( stream );
                    var buffer = buffers.TakeBuffer( size );
                    stream.ReadExactly( buffer, 0, size );
                    var request = encoder.ReadMessage( new ArraySegment<byte>( buffer, 0, size ), buffers, encoder.ContentType );
                    var reply = Dispatch( service, request, encoder.MessageVersion );
                    var bytes = encoder.WriteMessage( reply, int.MaxValue, buffers );
                    stream.WriteByte( 0x06 );
                    for ( uint n = (uint)bytes.Count; ; n >>= 7 )
                    {
                        stream.WriteByte( (byte)( n < 0x80 ? n : ( n & 0x7F ) | 0x80 ) );
                        if ( n < 0x80 ) break;
                    }
                    stream.Write( bytes.Array, bytes.Offset, bytes.Count );
                    buffers.ReturnBuffer( bytes.Array );
                }
                stream.WriteByte( 0x07 );
            }
            catch ( IOException )
            {
                // Aborts the connection, as the real server does with a session it ends.
                socket.LingerState = new LingerOption( true, 0 );
            }
            finally { socket.Close(); }
        }

        static int ReadByte( Stream stream )
        {
            int b = stream.ReadByte();
            return b < 0 ? throw new IOException( "connection closed" ) : b;
        }

        static int ReadSize( Stream stream )
        {
            int size = 0;
            for ( int shift = 0, b = 0x80; ( b & 0x80 ) != 0; shift += 7 )
                size |= ( ( b = ReadByte( stream ) ) & 0x7F ) << shift;
            return size;
        }

        /// <summary>
        /// Calls the contract member whose Action the request names, with the wrapped in/ref
        /// parameters, and answers its result and out/ref parameters, or a fault.
        /// </summary>
        static Message Dispatch( Service service, Message request, MessageVersion version )
        {
            // A request whose Action no contract member carries makes First throw
            // InvalidOperationException; a WCF service host answers such a request with an
            // action-not-supported fault.
            var method = typeof( IKNmAlnetoWCF ).GetMethods().First( m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action );
            var operation = method.GetCustomAttribute<OperationContractAttribute>();
            var known = method.GetCustomAttributes<ServiceKnownTypeAttribute>().Select( k => k.Type ).ToArray();
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            var body = request.GetReaderAtBodyContents();
            body.ReadStartElement( method.Name, Ns );
            foreach ( var p in parameters.Where( p => !p.IsOut ) )
                args[p.Position] = Serializer( p.ParameterType, p.Name, known ).ReadObject( body );
            Message reply;
            try
            {
                object result = method.Invoke( service, args );
                reply = Message.CreateMessage( version, operation.ReplyAction, new Body( writer =>
                {
                    writer.WriteStartElement( method.Name + "Response", Ns );
                    if ( method.ReturnType != typeof( void ) )
                        Serializer( method.ReturnType, method.Name + "Result", known ).WriteObject( writer, result );
                    foreach ( var p in parameters.Where( p => p.ParameterType.IsByRef ) )
                        Serializer( p.ParameterType, p.Name, known ).WriteObject( writer, args[p.Position] );
                    writer.WriteEndElement();
                } ) );
            }
            catch ( TargetInvocationException ex )
            {
                // Every exception from the service member, FaultException or not, becomes a Sender
                // fault whose reason is its own message; a WCF service host with default settings
                // passes the message on only for a FaultException and sends a generic
                // internal-error text for other exceptions.
                reply = Message.CreateMessage( version, new FaultCode( "Sender" ), ex.InnerException.Message, "http://www.w3.org/2005/08/addressing/soap/fault" );
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer( Type type, string name, Type[] known ) =>
            new DataContractSerializer( type.IsByRef ? type.GetElementType() : type, name, Ns, known );

        class Body( Action<XmlDictionaryWriter> write ) : BodyWriter( true )
        {
            protected override void OnWriteBodyContents( XmlDictionaryWriter writer ) => write( writer );
        }
    }
}
