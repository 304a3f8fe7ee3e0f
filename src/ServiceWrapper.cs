using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the application server at net.tcp://valueA:valueB/KNmNosldWCF,
    /// where valueA is the server's host and valueB its port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// A channel created by a factory over NetTcpBinding, which gives the session the contract
        /// requires.
        /// </summary>
        public T Channel { get; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmNosldWCF"));
            Channel = factory.CreateChannel();
        }
    }
}
