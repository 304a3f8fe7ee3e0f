using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the application server at net.tcp://host:port/KNmNosldWCF.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// A channel created by a factory over NetTcpBinding, which gives the session the contract
        /// requires.
        /// </summary>
        public T Channel { get; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmNosldWCF"));
            Channel = factory.CreateChannel();
        }
    }
}
