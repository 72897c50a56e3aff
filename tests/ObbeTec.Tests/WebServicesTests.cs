/*
 * Runs the web-service server against a catalogue file and a feedback file, then drives it through
 * the SOAP client. The test checks product listing and lookup, update discovery through both plain
 * and Begin/End calls, storing and reading update children, feedback written to disk, and fault
 * reporting.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Services.Protocols;
using ObbeTec.Plugins.com.obbetec.webservices;
using ObbeTec.WebServicesServer;
using Xunit;

namespace ObbeTec.Tests
{
	public class WebServicesTests
	{
		[Fact]
		public void J20_ClientCallsAreAnsweredFromTheCatalogue()
		{
			// Port 0 makes the OS choose a free loopback port; the listener is stopped so the
			// server can bind that same port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string feedbackFile = Path.Combine(TestHome.Folder("feedback"), "feedback.txt");
			using (Server server = new Server(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.xml"), feedbackFile))
			{
				server.Start();
				ObbeTecWebServices client = new ObbeTecWebServices();
				client.Url = server.Url;

				ProductKeyInfo[] products = client.GetProductKeyInfos();
				Assert.Contains(products, p => p.Name == "ObbeTec Font Tools" && p.Version == "0.2.10");
				ProductKeyInfo old = new ProductKeyInfo { Name = "ObbeTec Font Tools", Version = "0.2.5" };
				Assert.Equal("Printing of selected fonts, faster folder loading.", client.GetProductInfo(new ProductKeyInfo { Name = "ObbeTec Font Tools" }).Description);

				// An installed 0.2.5 should yield only 0.2.10, so the second product contributes
				// no update.
				ProductUpdate[] updates = client.EndGetProductUpdates(client.BeginGetProductUpdates(new[] { old, new ProductKeyInfo { Name = "Font Manager", Version = "0.1" } }, null, null));
				Assert.Equal(new[] { "0.2.10" }, updates.Select(u => u.Product.Version));
				// A product already at the newest version gets no updates.
				Assert.Empty(client.GetProductUpdates(new[] { new ProductKeyInfo { Name = "ObbeTec Font Tools", Version = "0.2.10" } }));

				ProductKeyInfo update = products.First(p => p.Version == "0.2.10");
				client.SetProductUpdateChildren(update, new[] { old });
				Assert.Equal("0.2.5", client.EndGetProductUpdateChildren(client.BeginGetProductUpdateChildren(update, null, null)).Single().Version);

				client.SubmitUserFeedback(new UserFeedback { ProdKeyInfo = old, UserComment = "Prints well" });
				Assert.Contains("Prints well", File.ReadAllText(feedbackFile));

				// An unknown product comes back as a SOAP fault, and the next call shows the
				// server still answers afterward.
				Assert.Throws<SoapException>(() => client.GetProductInfo(new ProductKeyInfo { Name = "Unknown", Version = "1" }));
				Assert.NotEmpty(client.GetProductKeyInfos());
			}
		}
	}
}
