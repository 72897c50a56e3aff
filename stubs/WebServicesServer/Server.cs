// Local replacement for the product web-services server behind server.obbetec.php, which can't be
// had. It answers ObbeTecWebServices' SOAP calls (rpc/encoded) over HTTP on 127.0.0.1, reading and
// writing each envelope with System.Xml.Serialization's SOAP mappings of the client's own classes.
// The products come from catalogue.xml beside it; feedback is appended to a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using ObbeTec.Plugins.com.obbetec.webservices;

namespace ObbeTec.WebServicesServer
{
	public class Server : IDisposable
	{
		const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		const string EncodingNs = "http://schemas.xmlsoap.org/soap/encoding/";
		readonly HttpListener listener = new HttpListener();
		readonly List<ProductUpdate> catalogue;
		readonly string feedbackFile;
		readonly Dictionary<string, ProductKeyInfo[]> children = new Dictionary<string, ProductKeyInfo[]>();
		readonly Dictionary<string, XmlSerializer[]> serializers = new Dictionary<string, XmlSerializer[]>();

		public Server(int port, string catalogueFile, string feedbackFile)
		{
			using (Stream s = File.OpenRead(catalogueFile))
				catalogue = new List<ProductUpdate>((ProductUpdate[])new XmlSerializer(typeof(ProductUpdate[]), new XmlRootAttribute("Catalogue")).Deserialize(s));
			this.feedbackFile = feedbackFile;
			Url = "http://127.0.0.1:" + port + "/server.obbetec.php";
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		/// <summary>The address to give the client's Url.</summary>
		public string Url { get; private set; }

		public static void Main(string[] args)
		{
			string here = AppDomain.CurrentDomain.BaseDirectory;
			int port = args.Length > 0 ? int.Parse(args[0]) : 8642;
			Server server = new Server(port, Path.Combine(here, "catalogue.xml"), Path.Combine(here, "feedback.txt"));
			server.Start();
			Console.WriteLine("Serving " + server.Url);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			listener.Start();
			Thread loop = new Thread(delegate ()
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); }
					catch (Exception) { break; }
					Serve(context);
				}
			});
			loop.IsBackground = true;
			loop.Start();
		}

		public void Dispose()
		{
			listener.Close();
		}

		void Serve(HttpListenerContext context)
		{
			// The whole request is read first: a body left unread stalls the client's next call on
			// the same kept-alive connection.
			MemoryStream request = new MemoryStream();
			context.Request.InputStream.CopyTo(request);
			request.Position = 0;
			string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
			string name = action.Substring(action.LastIndexOf('/') + 1);
			MemoryStream answer = new MemoryStream();
			XmlWriter writer = XmlWriter.Create(answer, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
			writer.WriteStartElement("soap", "Envelope", SoapNs);
			writer.WriteAttributeString("xmlns", "soapenc", null, EncodingNs);
			writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
			writer.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
			writer.WriteStartElement("soap", "Body", SoapNs);
			try
			{
				MethodInfo method = typeof(ObbeTecWebServices).GetMethod(name);
				if (method == null || method.GetCustomAttributes(typeof(SoapRpcMethodAttribute), false).Length == 0)
					throw new ArgumentException("No operation " + name);
				XmlSerializer[] operation = Operation(method);
				object[] args;
				using (XmlReader reader = XmlReader.Create(request))
				{
					reader.ReadToFollowing("Body", SoapNs);
					reader.ReadStartElement();
					reader.MoveToContent();
					args = (object[])operation[0].Deserialize(reader);
				}
				object result = Call(name, args);
				writer.WriteAttributeString("soap", "encodingStyle", SoapNs, EncodingNs);
				operation[1].Serialize(writer, method.ReturnType == typeof(void) ? new object[0] : new object[] { result });
				context.Response.StatusCode = 200;
			}
			catch (Exception e)
			{
				Exception cause = e is TargetInvocationException ? e.InnerException : e;
				writer.WriteStartElement("soap", "Fault", SoapNs);
				writer.WriteElementString("faultcode", "soap:Client");
				writer.WriteElementString("faultstring", cause.Message);
				// a detail element tells the client the body, not a header, was at fault
				writer.WriteElementString("detail", "");
				writer.WriteEndElement();
				context.Response.StatusCode = 500;
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.Close();
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = answer.Length;
			context.Response.OutputStream.Write(answer.ToArray(), 0, (int)answer.Length);
			context.Response.Close();
		}

		/// <summary>The request and response serializers of a client method, as its SOAP attributes map them.</summary>
		XmlSerializer[] Operation(MethodInfo method)
		{
			XmlSerializer[] pair;
			if (serializers.TryGetValue(method.Name, out pair))
				return pair;
			SoapRpcMethodAttribute rpc = (SoapRpcMethodAttribute)method.GetCustomAttributes(typeof(SoapRpcMethodAttribute), false)[0];
			List<XmlReflectionMember> inputs = new List<XmlReflectionMember>();
			foreach (ParameterInfo p in method.GetParameters())
				inputs.Add(new XmlReflectionMember { MemberName = p.Name, MemberType = p.ParameterType });
			List<XmlReflectionMember> outputs = new List<XmlReflectionMember>();
			if (method.ReturnType != typeof(void))
				outputs.Add(new XmlReflectionMember { MemberName = "return", MemberType = method.ReturnType });
			SoapReflectionImporter importer = new SoapReflectionImporter();
			importer.IncludeTypes(typeof(ObbeTecWebServices));
			XmlMapping[] mappings = {
				importer.ImportMembersMapping(method.Name, rpc.RequestNamespace, inputs.ToArray(), true, true, false),
				importer.ImportMembersMapping(method.Name + "Response", rpc.ResponseNamespace, outputs.ToArray(), true, true, false) };
			pair = XmlSerializer.FromMappings(mappings);
			serializers[method.Name] = pair;
			return pair;
		}

		object Call(string name, object[] args)
		{
			switch (name)
			{
				case "GetProductKeyInfos":
					return catalogue.ConvertAll(u => KeyOf(u.Product)).ToArray();
				case "GetProductInfo":
					ProductKeyInfo wanted = (ProductKeyInfo)args[0];
					ProductUpdate found = null;
					foreach (ProductUpdate u in catalogue)
						if (wanted != null && u.Product.Name == wanted.Name && (string.IsNullOrEmpty(wanted.Version) || u.Product.Version == wanted.Version)
							&& (found == null || CompareVersions(u.Product.Version, found.Product.Version) > 0))
							found = u;
					if (found == null)
						throw new ArgumentException("No product " + (wanted == null ? "" : wanted.Name + " " + wanted.Version) + " in the catalogue");
					return found.Product;
				case "GetProductUpdates":
					List<ProductUpdate> updates = new List<ProductUpdate>();
					foreach (ProductKeyInfo client in (ProductKeyInfo[])args[0] ?? new ProductKeyInfo[0])
					{
						List<ProductUpdate> newer = catalogue.FindAll(u => u.Product.Name == client.Name && CompareVersions(u.Product.Version, client.Version) > 0);
						newer.Sort((a, b) => CompareVersions(a.Product.Version, b.Product.Version));
						updates.AddRange(newer);
					}
					return updates.ToArray();
				case "SetProductUpdateChildren":
					ProductKeyInfo[] affected = (ProductKeyInfo[])args[1] ?? new ProductKeyInfo[0];
					lock (children)
						children[Key((ProductKeyInfo)args[0])] = affected;
					return affected.Length + " products affected by " + Key((ProductKeyInfo)args[0]);
				case "GetProductUpdateChildren":
					ProductKeyInfo[] stored;
					lock (children)
						return children.TryGetValue(Key((ProductKeyInfo)args[0]), out stored) ? stored : new ProductKeyInfo[0];
				case "SubmitUserFeedback":
					UserFeedback feedback = (UserFeedback)args[0];
					File.AppendAllText(feedbackFile, DateTime.Now.ToString("s") + " " + (feedback.ProdKeyInfo == null ? "" : Key(feedback.ProdKeyInfo)) + ": " + feedback.UserComment + " [" + feedback.ApplicationData + "]" + Environment.NewLine);
					return null;
				default:
					throw new ArgumentException("No operation " + name);
			}
		}

		static ProductKeyInfo KeyOf(ProductInfo product)
		{
			return new ProductKeyInfo { Name = product.Name, Version = product.Version, Type = product.Type, License = product.License };
		}

		static string Key(ProductKeyInfo key)
		{
			return key == null ? "" : key.Name + " " + key.Version;
		}

		/// <summary>Compares dotted versions part by part, numbers as numbers: 0.2.10 is newer than 0.2.5.</summary>
		public static int CompareVersions(string a, string b)
		{
			string[] pa = (a ?? "").Split('.'), pb = (b ?? "").Split('.');
			for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
			{
				string x = i < pa.Length ? pa[i] : "0", y = i < pb.Length ? pb[i] : "0";
				int nx, ny;
				int c = int.TryParse(x, out nx) && int.TryParse(y, out ny) ? nx.CompareTo(ny) : string.CompareOrdinal(x, y);
				if (c != 0)
					return c;
			}
			return 0;
		}
	}
}
