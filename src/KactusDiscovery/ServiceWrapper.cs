using System.ServiceModel;
namespace KactusDiscovery {
    /// <summary>
    /// Opens a channel of contract T to the service at net.tcp://valueA:valueB/T.
    /// valueA is the host name of the machine that runs the service, valueB its TCP port.
    /// </summary>
    public class ServiceWrapper<T> {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB) {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
