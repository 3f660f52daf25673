// Stand-in for the WCF transfer service (EltatoWCFService): hosts TransferService on
// http://127.0.0.1:<port>/EltatoWCFService (basicHttpBinding, streamed) until the process is ended.
using System;
using System.ServiceModel;
using System.Threading;
using System.Xml;

namespace EltatoWCFService
{
    static class Program
    {
        static void Main(string[] args)
        {
            string strPort = args.Length > 0 ? args[0] : "8082";
            BasicHttpBinding objBinding = new BasicHttpBinding();
            objBinding.TransferMode = TransferMode.Streamed;
            objBinding.MaxReceivedMessageSize = long.MaxValue;
            objBinding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            objBinding.SendTimeout = TimeSpan.FromMinutes(10);
            objBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            ServiceHost objHost = new ServiceHost(typeof(TransferService));
            objHost.AddServiceEndpoint(typeof(IEltatoWCFService), objBinding, "http://127.0.0.1:" + strPort + "/EltatoWCFService");
            objHost.Open();
            Console.WriteLine("EltatoWCFService stand-in listening on port " + strPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
