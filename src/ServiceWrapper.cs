using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session-bound channel to the application server at net.tcp://{host}:{port}/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        public ServiceWrapper(string host, string port)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
