/*
 * Sends certificate operations to a service and reads back the results. Most methods build a
 * request object for a mode with GetRequestObj and set extra fields on it. They send it with
 * RequestJsonBin when there is a binary payload, or with RequestJson when there is none, and then
 * read named keys from the returned dictionary. The ShowSign overloads turn file paths or byte
 * arrays into a stream for a stream-based ShowSign.
 */
using System;
using System.IO;
using PrineVia;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrineVia.Client {
	public partial class BellariaClient {
		public string[] GetRecipientsList(byte[] encodedData) {
			var requestObj = GetRequestObj(caMode.mode_getreciplist);

			var result = RequestJsonBin(requestObj, encodedData);

			return ResultArrayToStringArray(result["certificates"]);
		}

		public CertInfo[] SetCertWithPrivateKey(byte[] cert, string password) {
			var requestObj = GetRequestObj(caMode.mode_setcertpk);

			// The password is sent only when it is non-empty. It goes under "params" as Base64 of
			// its UTF-8 bytes.
			if (!String.IsNullOrEmpty(password))
				((IDictionary<String, Object>)requestObj).Add("params", Convert.ToBase64String(Encoding.UTF8.GetBytes(password)));

			var result = RequestJsonBin(requestObj, cert);

			// Each "certInfos" element must be a Dictionary<String, Object>, or the cast throws
			// InvalidCastException.
			return ((object[])ResultArrayToObjectArray(result["certInfos"])).Select(p=> { return CertInfo.ParseDictionary((Dictionary<String, Object>)p); }).ToArray();
		}

		public CertInfo[] SetCert2(byte[] cert) {
			var requestObj = GetRequestObj(caMode.mode_setcert2);

			var result = RequestJsonBin(requestObj, cert);

			return ((object[])ResultArrayToObjectArray(result["certInfos"])).Select(p => { return CertInfo.ParseDictionary((Dictionary<String, Object>)p); }).ToArray();
		}

		public CertInfo[] ParseCert(byte[] cert) {
			var requestObj = GetRequestObj(caMode.mode_parsecert);

			var result = RequestJsonBin(requestObj, cert);

			return ((object[])ResultArrayToObjectArray(result["certInfos"])).Select(p => { return CertInfo.ParseDictionary((Dictionary<String, Object>)p); }).ToArray();
		}

		public byte[] GetCert(String certId) {
			var requestObj = GetRequestObj(caMode.mode_getcert);

			requestObj.senderCertId = certId;

			var result = RequestJson(requestObj);

			// "fileData" holds Base64 text, which is decoded back to the raw certificate bytes.
			var certBase64 = (String)result["fileData"];
			return Convert.FromBase64String(certBase64);
		}

		public void Import(byte[] zip) {
			// The import request carries the bundle's byte length as "size"; it is built through
			// GetRequestObj, since RequestJsonBin sets fileDataSize on it.
			var requestObj = GetRequestObj(caMode.mode_import);
			requestObj.size = zip.Length;
			RequestJsonBin(requestObj, zip);
		}

		public void ShowCert2(String certId) {
			var requestObj = GetRequestObj(caMode.mode_showcert);

			requestObj.senderCertId = certId;

			RequestJson(requestObj);
		}

		public void ShowSign(String dataFilename, String signatureFilename) {
			// A named but absent file fails here, before any stream is opened. A null or empty
			// name means that part is omitted.
			if (!String.IsNullOrEmpty(dataFilename) && !File.Exists(dataFilename)) throw new FileNotFoundException(dataFilename);
			if (!String.IsNullOrEmpty(signatureFilename) && !File.Exists(signatureFilename)) throw new FileNotFoundException(signatureFilename);

			Stream data=null;

			if (String.IsNullOrEmpty(dataFilename)) {
				// With no data file, a single zero byte is passed as the data.
				data = new MemoryStream(new byte[1]);
			}else{
				data=new FileStream(dataFilename,FileMode.Open,FileAccess.Read);
			}

			// Disposing here closes the file stream even if ShowSign throws.
			using(data){
				var signature=String.IsNullOrEmpty(signatureFilename)?null:File.ReadAllBytes(signatureFilename);
				ShowSign(data,signature);
			}
		}

		public void ShowSign(byte[] data, byte[] signature) {
			// A null data array makes the MemoryStream constructor throw ArgumentNullException.
			using (MemoryStream ms = new MemoryStream(data)) {
				ShowSign(ms, signature);
			}
		}
	}
}
