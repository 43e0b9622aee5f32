/*
 * Exposes certificate-store operations of the client: a service version check, listing stores and
 * certificates, reading certificate details, and byte-array signing. Except for the version check,
 * each call builds a request with GetRequestObj for one mode, sends it through RequestJson, and
 * converts a named field of the reply.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace PrineVia.Client
{
	public partial class BellariaClient
	{
		/// <summary>
		/// Reads the whole GET reply and compares versions numerically only when carmaVersion is
		/// non-empty; for example, a minimum of 2.1 against a server reporting 2.0.5 throws.
		/// </summary>
		public void CheckVersion()
		{
			try
			{
				var request = CarmaRequest.Create(url, accessToken);
				request.Method = "GET";
				string result;
				using (var reader = new StreamReader(request.GetResponseStream()))
				{
					result = reader.ReadToEnd();
				}
				dynamic response = jsonSerializer.Deserialize<dynamic>(result);
				if (!String.IsNullOrEmpty(response["carmaVersion"]))
				{
					string version = response["carmaVersion"];
					if (Version.Parse(MinimumRequiredVersion) > Version.Parse(version))
						throw new Exception(String.Format("Клиент не поддерживает версию сервиса КАРМА ({0}). Необходима версия не ниже {1}", version, MinimumRequiredVersion));
				}
			}
			catch (Exception e)
			{
				// Every failure, including transport and parsing errors, is rethrown as
				// BellariaServiceException carrying only the message, so callers see one exception
				// type.
				throw new BellariaServiceException(e.Message);
			}
		}
          public String[] EnumStores(String location, String address)
		{
			dynamic request = GetRequestObj(caMode.mode_enumstore, false);
			// The store address is sent with an empty password.
			request.storeAddress = new { location = location, address = address, password = "" };
			dynamic response = RequestJson(request);
			return ResultArrayToStringArray(response["stores"]);
		}
		public String[] EnumCertificates(CarmaStoreNameAddress storeAddress)
		{
			dynamic request = GetRequestObj(caMode.mode_enumcert, false);
			request.storeAddress = storeAddress;
			dynamic response = RequestJson(request);
			return ResultArrayToStringArray(response["certificates"]);
		}
		public CertInfo GetCertInfo(String certId, bool checkValidity = true) 
		{
			dynamic request = GetRequestObj(caMode.mode_getcertinfo2, false);
			request.senderCertId = certId; 
			// needExtraction follows checkValidity, which defaults to true.
			request.needExtraction = checkValidity;
			dynamic response = RequestJson(request);
			return CertInfo.ParseDictionary(response["certInfo"]);
		}

		public byte[] Sign2(Byte[] data, Byte[] signature, String cert, CertInclude certInclude, Boolean isAttached, Boolean addSigner = false, String comment = null, String uri = null)
		{
			// The stream is disposed once the stream overload returns, so that overload must
			// finish reading it before returning.
			using (var dataStream = new MemoryStream(data))
			{
				return Sign2(dataStream, signature, cert, certInclude, isAttached, addSigner, comment, uri);
			}
		}
	}
}
