using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session-bound channel to the application server: valueA is its host name,
    /// valueB its port, and the address is net.tcp://{valueA}:{valueB}/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/"));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
