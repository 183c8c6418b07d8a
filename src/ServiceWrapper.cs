using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the sessionful client channel of a service contract from the server name and port
    /// that Set_Appserver keeps. The endpoint is net.tcp://{server}:{port}/{contract name without
    /// its leading I}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            string stDireccion = "net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name.Substring(1);
            ChannelFactory<T> oFactory = new ChannelFactory<T>(new NetTcpBinding(), new EndpointAddress(stDireccion));
            Channel = oFactory.CreateChannel();
            // The factory is released with its channel.
            ((ICommunicationObject)Channel).Closed += delegate { oFactory.Abort(); };
        }
    }
}
