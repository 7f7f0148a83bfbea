/*
 * Builds the client for the Kvalitetskontroll SOAP service over HTTPS and exposes it through
 * Service. The constructor adds TLS 1.2 to the process-wide allowed protocols, takes the endpoint
 * from the KK_SERVICE_URL environment variable or the built-in address, and on failure shows a
 * message box and rethrows.
 */
namespace Fennotor.Integration.KvalitetsKontroll
{
    using System;
    using System.Net;
    using System.ServiceModel;
    using System.Windows.Forms;

    public class KKWebServer
    {
        public TestServiceRef.serveruniPortType Service { get; set; }

        public KKWebServer()
        {
            try
            {
                //Tvinge bruk av TLS1.2
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                BasicHttpsBinding myBinding = new BasicHttpsBinding();
                // Raises WCF's default 65536-byte reply limit so that large responses are not
                // rejected.
                myBinding.MaxReceivedMessageSize = 1000000000;
                EndpointAddress myEndpoint = new EndpointAddress(Environment.GetEnvironmentVariable("KK_SERVICE_URL") ?? "https://ks.kvalitetskontroll.no/ws/uni?wsdl");

                Service = new TestServiceRef.serveruniPortTypeClient(myBinding, myEndpoint);
            }
            catch (Exception exp)
            {
                // Thrown on, so the caller fails with the cause instead of a null Service.
                MessageBox.Show("KK - KKWebServer - KKWebServer \n" + exp.Message);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}
