/*
 * Client side of a SOAP web service for product information, updates and user feedback, plus the
 * data types it exchanges. Each remote operation has a blocking method and a Begin/End pair for
 * asynchronous use. Each passes its arguments as an object array to the base class's Invoke or
 * BeginInvoke and casts the first result element to the declared return type. The data classes are
 * plain field bags mapped to SOAP-encoded types, with string pairs holding open-ended extra
 * values.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
 
namespace ObbeTec.Plugins.com.obbetec.webservices {
	using System.Xml.Serialization;
	

	/// <summary>
	/// Uses an RPC-style SOAP binding. SoapInclude registers ProductUpdate and assocArrayPair so
	/// the serializer recognizes them where they appear inside other types.
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="ObbeTecWebServicesBinding", Namespace="http://webservices.obbetec.example/")]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ProductUpdate))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(assocArrayPair))]
	public class ObbeTecWebServices : System.Web.Services.Protocols.SoapHttpClientProtocol {
		
		/// <summary>
		/// Sets the default endpoint; callers may change Url before invoking any operation.
		/// </summary>
		public ObbeTecWebServices() {
			this.Url = "http://webservices.obbetec.example/server.obbetec.php";
		}
		
		/// <summary>
		/// Blocks until the response arrives, and a SOAP fault or transport failure surfaces as an
		/// exception from Invoke. The operation takes no arguments, hence the empty array.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("http://webservices.obbetec.example/server.obbetec.php/GetProductKeyInfos", RequestNamespace="http://webservices.obbetec.example/", ResponseNamespace="http://webservices.obbetec.example/")]
		[return: System.Xml.Serialization.SoapElementAttribute("return")]
		public ProductKeyInfo[] GetProductKeyInfos() {
			object[] results = this.Invoke("GetProductKeyInfos", new object[0]);
			return ((ProductKeyInfo[])(results[0]));
		}
		
		/// <summary>
		/// Starts the call without blocking. The callback and asyncState go to the base class, and
		/// the returned IAsyncResult must later be passed to EndGetProductKeyInfos.
		/// </summary>
		public System.IAsyncResult BeginGetProductKeyInfos(System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("GetProductKeyInfos", new object[0], callback, asyncState);
		}
		
		/// <summary>
		/// Waits for completion if needed and rethrows any failure of the call; the first result
		/// element holds the array.
		/// </summary>
		public ProductKeyInfo[] EndGetProductKeyInfos(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((ProductKeyInfo[])(results[0]));
		}
		
		/// <summary>
		/// Sends one ProductKeyInfo and casts the reply to ProductInfo. The order of the argument
		/// array must match the remote parameter list.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("http://webservices.obbetec.example/server.obbetec.php/GetProductInfo", RequestNamespace="http://webservices.obbetec.example/", ResponseNamespace="http://webservices.obbetec.example/")]
		[return: System.Xml.Serialization.SoapElementAttribute("return")]
		public ProductInfo GetProductInfo(ProductKeyInfo productKeyInfo) {
			object[] results = this.Invoke("GetProductInfo", new object[] {
						productKeyInfo});
			return ((ProductInfo)(results[0]));
		}
		
		public System.IAsyncResult BeginGetProductInfo(ProductKeyInfo productKeyInfo, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("GetProductInfo", new object[] {
						productKeyInfo}, callback, asyncState);
		}
		
		public ProductInfo EndGetProductInfo(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((ProductInfo)(results[0]));
		}
		
		/// <summary>
		/// Sends the client's ProductKeyInfo array as a single argument and receives an array of
		/// ProductUpdate.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("http://webservices.obbetec.example/server.obbetec.php/GetProductUpdates", RequestNamespace="http://webservices.obbetec.example/", ResponseNamespace="http://webservices.obbetec.example/")]
		[return: System.Xml.Serialization.SoapElementAttribute("return")]
		public ProductUpdate[] GetProductUpdates(ProductKeyInfo[] clientProducts) {
			object[] results = this.Invoke("GetProductUpdates", new object[] {
						clientProducts});
			return ((ProductUpdate[])(results[0]));
		}
		
		public System.IAsyncResult BeginGetProductUpdates(ProductKeyInfo[] clientProducts, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("GetProductUpdates", new object[] {
						clientProducts}, callback, asyncState);
		}
		
		public ProductUpdate[] EndGetProductUpdates(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((ProductUpdate[])(results[0]));
		}
		
		/// <summary>
		/// Takes two arguments in this order: the update's key info, then the affected products.
		/// The reply is a plain string.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("http://webservices.obbetec.example/server.obbetec.php/SetProductUpdateChildren", RequestNamespace="http://webservices.obbetec.example/", ResponseNamespace="http://webservices.obbetec.example/")]
		[return: System.Xml.Serialization.SoapElementAttribute("return")]
		public string SetProductUpdateChildren(ProductKeyInfo update, ProductKeyInfo[] affected) {
			object[] results = this.Invoke("SetProductUpdateChildren", new object[] {
						update,
						affected});
			return ((string)(results[0]));
		}
		
		public System.IAsyncResult BeginSetProductUpdateChildren(ProductKeyInfo update, ProductKeyInfo[] affected, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("SetProductUpdateChildren", new object[] {
						update,
						affected}, callback, asyncState);
		}
		
		public string EndSetProductUpdateChildren(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((string)(results[0]));
		}
		
		/// <summary>
		/// Takes one key info and returns an array of key infos.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("http://webservices.obbetec.example/server.obbetec.php/GetProductUpdateChildren", RequestNamespace="http://webservices.obbetec.example/", ResponseNamespace="http://webservices.obbetec.example/")]
		[return: System.Xml.Serialization.SoapElementAttribute("return")]
		public ProductKeyInfo[] GetProductUpdateChildren(ProductKeyInfo update) {
			object[] results = this.Invoke("GetProductUpdateChildren", new object[] {
						update});
			return ((ProductKeyInfo[])(results[0]));
		}
		
		public System.IAsyncResult BeginGetProductUpdateChildren(ProductKeyInfo update, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("GetProductUpdateChildren", new object[] {
						update}, callback, asyncState);
		}
		
		public ProductKeyInfo[] EndGetProductUpdateChildren(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((ProductKeyInfo[])(results[0]));
		}
		
		/// <summary>
		/// Has no return element, so Invoke's result is ignored; the call still blocks until the
		/// server answers.
		/// </summary>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("http://webservices.obbetec.example/server.obbetec.php/SubmitUserFeedback", RequestNamespace="http://webservices.obbetec.example/", ResponseNamespace="http://webservices.obbetec.example/")]
		public void SubmitUserFeedback(UserFeedback feedback) {
			this.Invoke("SubmitUserFeedback", new object[] {
						feedback});
		}
		
		public System.IAsyncResult BeginSubmitUserFeedback(UserFeedback feedback, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("SubmitUserFeedback", new object[] {
						feedback}, callback, asyncState);
		}
		
		/// <summary>
		/// Only completes the call and surfaces failures; there is no value to return.
		/// </summary>
		public void EndSubmitUserFeedback(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
	}
	
	/// <summary>
	/// Identifies a product by name, version, type and license. It is returned by
	/// GetProductKeyInfos and is the direct argument of four of the six operations.
	/// </summary>
	[System.Xml.Serialization.SoapTypeAttribute("ProductKeyInfo", "http://webservices.obbetec.example/")]
	public class ProductKeyInfo {
		
		public string Name;
		
		public string Version;
		
		public string Type;
		
		public string License;
		
		public assocArrayPair[] Extra;
	}
	
	/// <summary>
	/// A single key/value string pair; arrays of it hold the Extra data and the installation file
	/// lists.
	/// </summary>
	[System.Xml.Serialization.SoapTypeAttribute("assocArrayPair", "http://webservices.obbetec.example/")]
	public class assocArrayPair {
		
		public string key;
		
		public string value;
	}
	

	

	/// <summary>
	/// Sent through SubmitUserFeedback: the product concerned, the user's comment and application
	/// data as a string.
	/// </summary>
	[System.Xml.Serialization.SoapTypeAttribute("UserFeedback", "http://webservices.obbetec.example/")]
	public class UserFeedback {
		
		public ProductKeyInfo ProdKeyInfo;
		
		public string UserComment;
		
		public string ApplicationData;
	}
	
	/// <summary>
	/// Installation details attached to a ProductUpdate, held as lists of string pairs.
	/// </summary>
	[System.Xml.Serialization.SoapTypeAttribute("InstallationData", "http://webservices.obbetec.example/")]
	public class InstallationData {
		
		public assocArrayPair[] Files;
		
		public assocArrayPair[] Extra;
	}
	
	/// <summary>
	/// One entry returned by GetProductUpdates. Downloadable is carried as a string, not a boolean,
	/// so callers must interpret its text.
	/// </summary>
	[System.Xml.Serialization.SoapTypeAttribute("ProductUpdate", "http://webservices.obbetec.example/")]
	public class ProductUpdate {
		
		public ProductInfo Product;
		
		public InstallationData InstallData;
		
		public string Downloadable;
		
		public string DownloadUrl;
		
		public assocArrayPair[] Extra;
	}

	/// <summary>
	/// Product details returned by GetProductInfo and nested in ProductUpdate; Date is a string,
	/// not a DateTime.
	/// </summary>
	[System.Xml.Serialization.SoapTypeAttribute("ProductInfo", "http://webservices.obbetec.example/")]
	public class ProductInfo {
		
		public string Name;
		
		public string Version;
		
		public string Date;
		
		public string Description;
		
		public string Website;
		
		public string Type;
		
		public string License;
		
		public assocArrayPair[] Extra;
	}
}
