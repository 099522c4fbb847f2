using System.Net;
using System.Net.Sockets;
using com.bratanix;
using Xunit;

namespace CalteRel.Tests
{
    public class cTAXCLIENTTests : IClassFixture<TaxApi>
    {
        private readonly TaxApi tax;

        public cTAXCLIENTTests(TaxApi tax) => this.tax = tax;

        [Fact]
        public void Model5SplitsSignatureFromDataAndAnUnknownIdGetsTheDeviceCode()
        {
            // With Model5 set, the record is split at the semicolon into signature and data, as
            // the asserts below show.
            tax.Add("signed", "SIGNATURE;DATA");
            var client = new cTAXCLIENT { Model5 = true, Command = 14, StrId = "signed", CompleteHost = tax.Host, TimeOut = 5000 };

            Assert.Equal(0, client.GetSign(string.Empty));
            Assert.Equal("SIGNATURE", client.sigBufStr);
            Assert.Equal("DATA", client.outBufStr);

            client.StrId = "unknown";
            Assert.Equal(1, client.GetSign(string.Empty));
            Assert.Empty(client.outBufBytes);
        }

        [Fact]
        public void AReplyThatStopsAfterAZeroStatusIsAnError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var client = new cTAXCLIENT { CompleteHost = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, TimeOut = 500 };
                var reply = listener.AcceptSocketAsync();
                // The fake server sends only a four-byte zero status and keeps the socket open
                // until after the assert. The client never receives a length or a record, and
                // GetSign returns -9.
                var answered = reply.ContinueWith(t => t.Result.Send(new byte[4]));

                Assert.Equal(-9, client.GetSign("data"));
                answered.Wait();
                reply.Result.Close();
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void CompleteHostWithoutPortKeepsTheTaxApiPort()
        {
            // A host without a port gets 20100 appended.
            Assert.Equal("localhost:20100", new cTAXCLIENT { CompleteHost = "localhost" }.CompleteHost);
        }
    }
}
