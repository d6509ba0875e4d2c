using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the channel of the contract T to the application server at
    /// net.tcp://host:port/T's name, over a net.tcp binding without security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper( String host, String port )
        {
            var factory = new ChannelFactory<T>( new NetTcpBinding( SecurityMode.None ),
                new EndpointAddress( "net.tcp://" + host + ":" + port + "/" + typeof( T ).Name ) );
            Channel = factory.CreateChannel();
        }
    }
}
