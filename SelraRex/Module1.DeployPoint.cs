/*
 * Talks to a deployment-point web server over HTTPS POST. It enrolls the machine by fetching a
 * root CA certificate and a client certificate into the local-machine stores, downloads and
 * unpacks zip payloads, and uploads files, logs and inventory records. It can also read a news
 * string from the server. Each call builds a form-encoded or multipart body from the machine name,
 * the user name and the domain returned by Get_ADDomainName, posts it, and turns any exception
 * into a logged false (or, for the news call, a returned message). The calls built on DP_URL,
 * apart from the two enrollment calls, attach The_Client_Certificate_DP, so that field must hold
 * the enrolled certificate before they run.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using SelraRex.My;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Windows.Forms;
namespace SelraRex
{
	public static partial class Module1
	{
		public static bool DP_CAReq()
		{
			bool success = false;
			if (Operators.CompareString(DP_URL, "", false) != 0)
			{
				string PostUrl = DP_URL + ":4444/CAREQ.aspx";
				Module1.Log("Request CA Root certificate from " + PostUrl);
				try
				{
					// ServicePointManager settings are process-wide, so TLS 1.2 chosen here also
					// applies to later requests in this module that do not set it themselves.
					System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
					string SystemName = Environment.MachineName;
					string UserName = Environment.UserName;
					string DomainName = Module1.Get_ADDomainName();
					// A fresh GUID is sent as PassWord on every call; in this method nothing reads
					// it back.
					Guid guid = Guid.NewGuid();
					string PassWord = guid.ToString();
					UTF8Encoding encoding = new UTF8Encoding();
					// The three names are URL-encoded; the GUID needs no encoding since its text
					// holds only hex digits and hyphens.
					string postData = string.Format("DomainName={0}&SystemName={1}&UserName={2}&PassWord={3}", HttpUtility.UrlEncode(DomainName), HttpUtility.UrlEncode(SystemName), HttpUtility.UrlEncode(UserName), PassWord);
					byte[] data = encoding.GetBytes(postData);
					var request = WebRequest.Create(PostUrl) as HttpWebRequest;
					// The request authenticates with the process's Windows credentials and demands
					// mutual authentication; no client certificate is attached here.
					request.Credentials = CredentialCache.DefaultCredentials;
					request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequired;
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = data.Length;
					// ContentLength is fixed to the byte count above, so exactly those bytes must
					// be written before GetResponse is called.
					Stream stream = request.GetRequestStream();
					stream.Write(data, 0, data.Length);
					stream.Close();
					// GetResponse throws a WebException for error status codes, which lands in the
					// outer catch; the else branch below only sees a successful response whose
					// description is not "OK".
					var response = request.GetResponse() as HttpWebResponse;
					Stream responseStream = response.GetResponseStream();
					string responseStatus = response.StatusDescription;
					if (Operators.CompareString(responseStatus, "OK", false) == 0)
					{
						Module1.Log("Import CA Root certificate");
						byte[] data2;
						using (BinaryReader reader = new BinaryReader(responseStream))
						{
							// Takes at most 1,000,000 bytes of the body; the next line parses them
							// as a certificate and throws into the outer catch if they are not
							// one.
							data2 = reader.ReadBytes(1000000);
							reader.Close();
						}
						X509Certificate2 CACert = new X509Certificate2(data2);
						// Only a self-signed CA certificate goes into the trusted root store.
						X509BasicConstraintsExtension Constraints = CACert.Extensions["2.5.29.19"] as X509BasicConstraintsExtension;
						// Throws unless the Basic Constraints extension is present, marks a CA,
						// and the subject and issuer names compare equal as strings; the outer
						// catch logs the message and false is returned with nothing stored.
						if (Constraints == null || !Constraints.CertificateAuthority || CACert.SubjectName.Name != CACert.IssuerName.Name)
							throw new System.Security.Cryptography.CryptographicException("Not a root CA certificate: " + CACert.Subject);
						X509Store CertStore = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
						// Opening the LocalMachine Root store for writing needs administrative
						// rights; a failure to open is caught by the outer handler.
						CertStore.Open(OpenFlags.ReadWrite);
						try
						{
							CertStore.Add(CACert);
							Module1.Log("Import CA Root certificate OK");
							success = true;
						}
						catch (Exception ex)
						{
							// SetProjectError and ClearProjectError set and then reset the Visual
							// Basic Err object around the log call; every handler below uses the
							// same pair.
							ProjectData.SetProjectError(ex);
							Module1.Log("Import CA Root certificate Error: " + ex.Message);
							ProjectData.ClearProjectError();
							// Returning here still runs the finally block, so the store is closed
							// on failure too.
							return false;
						}
						finally
						{
							CertStore.Close();
						}
					}
					else
					{
						// The body of a non-OK reply is logged as text and success stays false.
						StreamReader reader2 = new StreamReader(responseStream);
						string html = reader2.ReadToEnd();
						Module1.Log("Request CA Root certificate Error: " + html);
					}
				}
				catch (Exception ex2)
				{
					ProjectData.SetProjectError(ex2);
					success = false;
					Module1.Log("Request CA Root certificate Error: " + ex2.Message);
					ProjectData.ClearProjectError();
				}
			}
			return success;
		}

		/// <summary>
		/// Requests a client certificate with its private key for X500Name and installs it in the
		/// local-machine My store. Both DP_URL and X500Name must be non-empty; the
		/// non-short-circuit &amp; evaluates both comparisons before the branch is taken.
		/// </summary>
		public static bool DP_CertReq()
		{
			bool success = false;
			if (Operators.CompareString(DP_URL, "", false) != 0 & Operators.CompareString(X500Name, "", false) != 0)
			{
				string PostUrl = DP_URL + "/enroll/CERTREQ.aspx";
				Module1.Log("Request client certificate from " + PostUrl);
				try
				{
					System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
					string SystemName = Environment.MachineName;
					string UserName = Environment.UserName;
					string DomainName = Module1.Get_ADDomainName();
					Guid guid = Guid.NewGuid();
					// The GUID doubles as the PKCS#12 password. The reply is opened with
					// guid.ToString() below, so the server must protect the returned file with the
					// PassWord value it received in this same request.
					string PassWord = guid.ToString();
					UTF8Encoding encoding = new UTF8Encoding();
					string postData = string.Format("X500Name={0}&DomainName={1}&SystemName={2}&UserName={3}&PassWord={4}", new object[]
					{
						HttpUtility.UrlEncode(Module1.X500Name),
						HttpUtility.UrlEncode(DomainName),
						HttpUtility.UrlEncode(SystemName),
						HttpUtility.UrlEncode(UserName),
						PassWord
					});
					byte[] data = encoding.GetBytes(postData);
					var request = WebRequest.Create(PostUrl) as HttpWebRequest;
					request.Credentials = CredentialCache.DefaultCredentials;
					request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequired;
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = data.Length;
					Stream stream = request.GetRequestStream();
					stream.Write(data, 0, data.Length);
					stream.Close();
					var response = request.GetResponse() as HttpWebResponse;
					Stream responseStream = response.GetResponseStream();
					string responseStatus = response.StatusDescription;
					if (Operators.CompareString(responseStatus, "OK", false) == 0)
					{
						Module1.Log("Import client certificate");
						byte[] data2;
						using (BinaryReader reader = new BinaryReader(responseStream))
						{
							data2 = reader.ReadBytes(1000000);
							reader.Close();
						}
						// MachineKeySet places the private key in the machine key store, and
						// PersistKeySet keeps it after the object is released, so the key stays
						// usable once the certificate sits in the store. A wrong password or
						// non-PFX data throws into the outer catch.
						X509Certificate2 ClientCert = new X509Certificate2(data2, guid.ToString(), X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
						X509Store CertStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
						CertStore.Open(OpenFlags.ReadWrite);
						try
						{
							// Keep_Private_Key receives the certificate, the raw PFX bytes and the
							// same password before the store add; if it throws, the add is skipped
							// and false is returned.
							Keep_Private_Key(ClientCert, data2, guid.ToString());
							CertStore.Add(ClientCert);
							Module1.Log("Import client certificate OK");
							success = true;
						}
						catch (Exception ex)
						{
							ProjectData.SetProjectError(ex);
							Module1.Log("Import client certificate Error: " + ex.Message);
							ProjectData.ClearProjectError();
							return false;
						}
						finally
						{
							CertStore.Close();
						}
					}
					else
					{
						StreamReader reader2 = new StreamReader(responseStream);
						string html = reader2.ReadToEnd();
						// A non-OK reply leaves the My store untouched and the method returns
						// false.
						Module1.Log("Request client certificate Error: " + html);
					}
				}
				catch (Exception ex2)
				{
					ProjectData.SetProjectError(ex2);
					success = false;
					Module1.Log("Request client certificate Error: " + ex2.Message);
					ProjectData.ClearProjectError();
				}
			}
			return success;
		}

		/// <summary>
		/// Posts Path to File_Get.aspx, saves the reply as a zip in a new GUID-named temp folder,
		/// and extracts every entry under Destination. Returns true only if both download and
		/// extraction finish; the temp folder is removed either way.
		/// </summary>
		public static bool DP_File_Get(string Path, string Destination)
		{
			bool success = false;
			string TempPath = System.IO.Path.GetTempPath();
			Guid guid = Guid.NewGuid();
			// A new GUID per call gives each call its own temp folder, so concurrent downloads
			// never share PayLoad.Zip.
			string TempDirName = System.IO.Path.Combine(TempPath, guid.ToString());
			if (Operators.CompareString(DP_URL, "", false) != 0)
			{
				string PostUrl = DP_URL + "/File_Get.aspx";
				Module1.Log("Requesting file " + Path);
				try
				{
					// SecurityProtocol is not set in this method, so the process-wide value left
					// by an earlier call applies.
					string SystemName = Environment.MachineName;
					string UserName = Environment.UserName;
					string DomainName = Module1.Get_ADDomainName();
					string postData = string.Format("DomainName={0}&SystemName={1}&UserName={2}&Path={3}", new object[]
					{
						HttpUtility.UrlEncode(DomainName),
						HttpUtility.UrlEncode(SystemName),
						HttpUtility.UrlEncode(UserName),
						HttpUtility.UrlEncode(Path)
					});
					UTF8Encoding encoding = new UTF8Encoding();
					byte[] data = encoding.GetBytes(postData);
					var request = WebRequest.Create(PostUrl) as HttpWebRequest;
					// The request is authenticated with The_Client_Certificate_DP in addition to
					// the Windows credentials.
					request.ClientCertificates.Add(Module1.The_Client_Certificate_DP);
					request.Credentials = CredentialCache.DefaultCredentials;
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = data.Length;
					Stream stream = request.GetRequestStream();
					stream.Write(data, 0, data.Length);
					stream.Close();
					var response = request.GetResponse() as HttpWebResponse;
					Stream responseStream = response.GetResponseStream();
					Directory.CreateDirectory(TempDirName);
					// The reply is copied in reads of at most 16,346 bytes until Read returns 0; a
					// read may return fewer bytes, which is why each write uses bytesRead.
					byte[] buff = new byte[16346];
					using (FileStream fs = new FileStream(TempDirName + "\\PayLoad.Zip", FileMode.Create, FileAccess.Write, FileShare.None))
					{
						int bytesRead = responseStream.Read(buff, 0, buff.Length);
						while (bytesRead > 0)
						{
							fs.Write(buff, 0, bytesRead);
							bytesRead = responseStream.Read(buff, 0, buff.Length);
						}
						fs.Close();
					}
					// A reply that is not a valid zip makes ZipFile.Read throw, so the method logs
					// a failure and returns false.
					using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(TempDirName + "\\PayLoad.Zip"))
					{
						using (IEnumerator<Ionic.Zip.ZipEntry> enumerator = zip.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								Ionic.Zip.ZipEntry ze = enumerator.Current;
								// Existing files under Destination are replaced without prompting;
								// the folder paths stored in the archive are recreated beneath
								// Destination.
								ze.Extract(Destination, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
							}
						}
					}
					success = true;
					Module1.Log("Get File OK : ");
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					Module1.Log("Get File Fail: " + ex.Message);
					success = false;
					ProjectData.ClearProjectError();
				}
				finally
				{
					// Runs on both success and failure; the existence check covers failures that
					// occur before the folder is created, such as a failed request.
					if (Directory.Exists(TempDirName))
					{
						Directory.Delete(TempDirName, true);
					}
				}
			}
			return success;
		}

		/// <summary>
		/// Zips a metadata XML record together with the file at Path and uploads the archive as
		/// multipart form data to File_Put.aspx. Destination travels only inside that metadata.
		/// Returns true once the server answers without an exception.
		/// </summary>
		public static bool DP_File_Put(string Path, string Destination)
		{
			bool success = false;
			if (Operators.CompareString(DP_URL, "", false) != 0)
			{
				string PostUrl = DP_URL + "/File_Put.aspx";
				Module1.Log(string.Concat(new string[]
				{
					"Sending file ",
					Path,
					"\" To ",
					PostUrl
				}));
				string SystemName = Environment.MachineName;
				string UserName = Environment.UserName;
				string DomainName = Module1.Get_ADDomainName();
				string TempPath = System.IO.Path.GetTempPath();
				Guid guid = Guid.NewGuid();
				string TempDirName = System.IO.Path.Combine(TempPath, guid.ToString());
				try
				{
					Directory.CreateDirectory(TempDirName);
					// MetaData.DomainName comes from Environment.UserDomainName, while the HTTP
					// headers use Get_ADDomainName, so the two values can differ.
					Module1.FileMetaData_Structure_Type MetaData = default(Module1.FileMetaData_Structure_Type);
					MetaData.SystemName = Environment.MachineName;
					MetaData.UserName = Environment.UserName;
					MetaData.DomainName = Environment.UserDomainName;
					MetaData.Destination = Destination;
					// structToXML takes an object by reference, so the struct is boxed into Record
					// first.
					object Record = MetaData;
					string MetaData_XML = XML.structToXML(ref Record);
					string MetaName = TempDirName + "\\Meta.Xml";
					// The append flag has no effect here because the folder is new and Meta.Xml
					// cannot exist yet.
					MyProject.Computer.FileSystem.WriteAllText(MetaName, MetaData_XML, true);
                    using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                    {
                        // Both files are placed at the archive root under their own file names,
                        // next to each other.
                        zip.AddFile(MetaName, "\\");
                        zip.AddFile(Path, "\\");
                        zip.Save(TempDirName + "\\Payload.Zip");
                    };
					// The boundary is a run of dashes plus the current tick count in hex, so each
					// request gets a distinct boundary.
					string formDataBoundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
					byte[] boundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + formDataBoundary + "\r\n");
					byte[] endBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + formDataBoundary + "--\r\n");
					var request = WebRequest.Create(PostUrl) as HttpWebRequest;
					request.Headers.Add("SystemName", SystemName);
					request.Headers.Add("UserName", UserName);
					request.Headers.Add("DomainName", DomainName);
					request.ContentType = "multipart/form-data; boundary=" + formDataBoundary;
					request.Method = "POST";
					request.KeepAlive = true;
					request.ClientCertificates.Add(Module1.The_Client_Certificate_DP);
					request.Credentials = CredentialCache.DefaultCredentials;
					Stream requestStream = request.GetRequestStream();
					// The identifying values are written as plain text right after the first
					// boundary, with no part header; the same values also travel as HTTP headers.
					string PostData = string.Format("DomainName={0}&SystemName={1}&UserName={2}", DomainName, SystemName, UserName);
					byte[] data = Encoding.UTF8.GetBytes(PostData);
					requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
					requestStream.Write(data, 0, data.Length);
					// The zip was saved just above, so this branch normally runs; if the file were
					// missing, only the form text and the end boundary would be sent.
					if (File.Exists(TempDirName + "\\Payload.Zip"))
					{
						int bytesRead = 0;
						byte[] buff = new byte[2048];
						string header = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/zip\r\n\r\n", "The_Payload", "Payload.Zip");
						byte[] headerBytes = Encoding.UTF8.GetBytes(header);
						requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
						requestStream.Write(headerBytes, 0, headerBytes.Length);
						FileStream fileStream = new FileStream(TempDirName + "\\Payload.Zip", FileMode.Open, FileAccess.Read);
						// Copies the archive in chunks of up to 2,048 bytes until Read returns 0.
						for (bytesRead = fileStream.Read(buff, 0, buff.Length); bytesRead != 0; bytesRead = fileStream.Read(buff, 0, buff.Length))
						{
							requestStream.Write(buff, 0, bytesRead);
						}
						fileStream.Close();
					}
					requestStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
					requestStream.Close();
					// The reply text is read and discarded; reaching this point without an
					// exception is what counts as success.
					StreamReader streamReader = new StreamReader(request.GetResponse().GetResponseStream());
					streamReader.ReadToEnd();
					success = true;
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					Module1.Log("DP_File_Put Fail:  " + ex.Message);
					success = false;
					ProjectData.ClearProjectError();
				}
				finally
				{
					// Cleanup errors are swallowed so that a locked temp file cannot turn a
					// finished upload into false or raise an exception out of the method.
					try
					{
						Directory.Delete(TempDirName, true);
					}
					catch (Exception ex2)
					{
						ProjectData.SetProjectError(ex2);
						ProjectData.ClearProjectError();
					}
				}
			}
			return success;
		}

		/// <summary>
		/// Uploads a log file to The_Url with The_Cert and sends the file's times and its final
		/// "Finished - " text as HTTP headers. Unlike the DP_URL calls, the target and the
		/// certificate come from the caller; an empty The_Url returns false without a request.
		/// </summary>
		public static bool DP_WU_Log_Put(string The_Url, X509Certificate2 The_Cert, string LogFileName)
		{
			bool success = false;
			if (Operators.CompareString(The_Url, "", false) != 0)
			{
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
				Module1.Log(string.Concat(new string[]
				{
					"Sending file ",
					LogFileName,
					"\" To ",
					The_Url
				}));
				string SystemName = Environment.MachineName;
				string DomainName = Module1.Get_ADDomainName();
				DateTime Create_Time = DateAndTime.Now;
				DateTime Modify_Time = DateAndTime.Now;
				string Exit_String = "";
				// The initial Now values are replaced by the file's own timestamps; these two
				// calls run outside the try block.
				Create_Time = File.GetCreationTime(LogFileName);
				Modify_Time = File.GetLastWriteTime(LogFileName);
				try
				{
					StreamReader sr = new StreamReader(LogFileName);
					// Every line is scanned and the last match wins. For example, "Finished - Code
					// 0" leaves Exit_String as "Code 0", because Substring(11) drops the 11
					// characters of "Finished - ". With no match, Exit_String stays empty.
					while (!sr.EndOfStream)
					{
						string line = sr.ReadLine();
						if (line.StartsWith("Finished - "))
						{
							Exit_String = line.Substring(11);
						}
					}
					sr.Close();
					string formDataBoundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
					byte[] boundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + formDataBoundary + "\r\n");
					byte[] endBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + formDataBoundary + "--\r\n");
					var request = WebRequest.Create(The_Url) as HttpWebRequest;
					request.Headers.Add("Tenant_ID", Module1.Tenant_ID);
					request.Headers.Add("DomainName", DomainName);
					request.Headers.Add("SystemName", SystemName);
					// All three times are local. The quoted colons keep ':' whatever the culture's
					// time separator is.
					request.Headers.Add("Create_Time", Create_Time.ToString("yyyy-MM-dd HH':'mm':'ss"));
					request.Headers.Add("Modify_Time", Modify_Time.ToString("yyyy-MM-dd HH':'mm':'ss"));
					request.Headers.Add("Exit_String", Exit_String);
					request.Headers.Add("Now", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"));
					request.ContentType = "multipart/form-data; boundary=" + formDataBoundary;
					request.Method = "POST";
					request.KeepAlive = true;
					request.ClientCertificates.Add(The_Cert);
					request.Credentials = CredentialCache.DefaultCredentials;
					Stream requestStream = request.GetRequestStream();
					string PostData = string.Format("DomainName={0}&SystemName={1}", DomainName, SystemName);
					byte[] data = Encoding.UTF8.GetBytes(PostData);
					requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
					requestStream.Write(data, 0, data.Length);
					// The log is sent unchanged in a part labelled application/zip with the
					// filename Payload.Zip; it is not compressed here.
					if (File.Exists(LogFileName))
					{
						int bytesRead = 0;
						byte[] buff = new byte[2048];
						string header = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/zip\r\n\r\n", "The_Payload", "Payload.Zip");
						byte[] headerBytes = Encoding.UTF8.GetBytes(header);
						requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
						requestStream.Write(headerBytes, 0, headerBytes.Length);
						FileStream fileStream = new FileStream(LogFileName, FileMode.Open, FileAccess.Read);
						for (bytesRead = fileStream.Read(buff, 0, buff.Length); bytesRead != 0; bytesRead = fileStream.Read(buff, 0, buff.Length))
						{
							requestStream.Write(buff, 0, bytesRead);
						}
						fileStream.Close();
					}
					requestStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
					requestStream.Close();
					StreamReader streamReader = new StreamReader(request.GetResponse().GetResponseStream());
					streamReader.ReadToEnd();
					success = true;
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					Module1.Log("DP_File_Put Fail:  " + ex.Message);
					success = false;
					ProjectData.ClearProjectError();
				}
			}
			return success;
		}

		/// <summary>
		/// Serializes the user records in UR to XML and posts them, together with the tenant,
		/// machine, user and a timestamp, as form fields to The_Url, authenticated by The_Cert.
		/// Returns true once a response is read and logs its text. There is no empty-URL check
		/// here; an empty The_Url makes WebRequest.Create throw, which is logged as a failure.
		/// </summary>
		public static bool DP_SystemAffinity(string The_Url, X509Certificate2 The_Cert, Module1.User_Rec_Type[] UR)
		{
			Module1.Log("Sending System Affinity data to " + The_Url);
			bool success = false;
			try
			{
				string SystemName = Environment.MachineName;
				string UserName = Environment.UserName;
				string DomainName = Module1.Get_ADDomainName();
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
				object Records = UR;
				// The local string is named XML, which hides the class name, so the class is
				// written here with its full SelraRex qualifier.
				string XML = SelraRex.XML.structToXML(ref Records);
				UTF8Encoding encoding = new UTF8Encoding();
				// UrlEncode is applied to the three names and to the XML; Tenant_ID and the
				// timestamp go into the body as they are.
				string postData = string.Format("Tenant_ID={0}&DomainName={1}&SystemName={2}&UserName={3}&Now={4}&XML={5}", new object[]
				{
					Module1.Tenant_ID,
					HttpUtility.UrlEncode(DomainName),
					HttpUtility.UrlEncode(SystemName),
					HttpUtility.UrlEncode(UserName),
					DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"),
					HttpUtility.UrlEncode(XML)
				});
				byte[] data = encoding.GetBytes(postData);
				var request = WebRequest.Create(The_Url) as HttpWebRequest;
				request.ClientCertificates.Add(The_Cert);
				request.Credentials = CredentialCache.DefaultCredentials;
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = data.Length;
				Stream stream = request.GetRequestStream();
				stream.Write(data, 0, data.Length);
				stream.Close();
				var response = request.GetResponse() as HttpWebResponse;
				Stream responseStream = response.GetResponseStream();
				StreamReader reader = new StreamReader(responseStream);
				string html = reader.ReadToEnd();
				success = true;
				Module1.Log("DP_SystemAffinity OK : " + html);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Module1.Log("DP_SystemAffinity Fail: " + ex.Message);
				success = false;
				ProjectData.ClearProjectError();
			}
			return success;
		}

		/// <summary>
		/// Returns the news text from LatestNewsUTC.aspx, null when DP_URL is empty, and the
		/// exception message on failure. A caller therefore receives a string both for a reply and
		/// for an error.
		/// </summary>
		public static string DP_LatestNewsUTC()
		{
			string latestNews = null;
			if (Operators.CompareString(DP_URL, "", false) != 0)
			{
				string PostUrl = DP_URL + "/LatestNewsUTC.aspx";
				string SystemName = Environment.MachineName;
				string UserName = Environment.UserName;
				string DomainName = Module1.Get_ADDomainName();
				try
				{
					UTF8Encoding encoding = new UTF8Encoding();
					string postData = string.Format("DomainName={0}&SystemName={1}&UserName={2}", HttpUtility.UrlEncode(DomainName), HttpUtility.UrlEncode(SystemName), HttpUtility.UrlEncode(UserName));
					byte[] data = encoding.GetBytes(postData);
					var request = WebRequest.Create(PostUrl) as HttpWebRequest;
					request.ClientCertificates.Add(Module1.The_Client_Certificate_DP);
					request.Credentials = CredentialCache.DefaultCredentials;
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = data.Length;
					Stream stream = request.GetRequestStream();
					stream.Write(data, 0, data.Length);
					stream.Close();
					var response = request.GetResponse() as HttpWebResponse;
					Stream responseStream = response.GetResponseStream();
					StreamReader reader = new StreamReader(responseStream);
					latestNews = reader.ReadToEnd();
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					latestNews = ex.Message;
					ProjectData.ClearProjectError();
				}
			}
			return latestNews;
		}

		/// <summary>
		/// Serializes the software array and the feature array separately and posts them as XML_SW
		/// and XML_Feature; success means a response body was read.
		/// </summary>
		public static bool SendSoftwareInventory(string The_Url, X509Certificate2 The_Cert, Module1.SW_Rec_Type[] SW, Module1.Feature_Rec_Type[] FE)
		{
			bool success = false;
			Module1.Log("Sending SW inventory data to " + The_Url);
			try
			{
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
				string SystemName = Environment.MachineName;
				string UserName = Environment.UserName;
				string DomainName = Module1.Get_ADDomainName();
				object Records = SW;
				string XML_SW = SelraRex.XML.structToXML(ref Records);
				// Records is reused for the second call; XML_SW already holds the first result.
				Records = FE;
				string XML_Feature = SelraRex.XML.structToXML(ref Records);
				Encoding encoding = Encoding.UTF8;
				string postData = string.Format("Tenant_ID={0}&DomainName={1}&SystemName={2}&UserName={3}&Now={4}&XML_SW={5}&XML_Feature={6}", new object[]
				{
					Module1.Tenant_ID,
					HttpUtility.UrlEncode(DomainName),
					HttpUtility.UrlEncode(SystemName),
					HttpUtility.UrlEncode(UserName),
					DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"),
					HttpUtility.UrlEncode(XML_SW),
					HttpUtility.UrlEncode(XML_Feature)
				});
				// GetBytes adds no byte-order mark, so the body starts directly with the form
				// text.
				byte[] data = encoding.GetBytes(postData);
				var request = WebRequest.Create(The_Url) as HttpWebRequest;
				// No Credentials are set in this method, so the client certificate is the only
				// credential attached.
				request.ClientCertificates.Add(The_Cert);
				request.Method = "POST";
				// The declared charset matches the UTF-8 encoding used for the body bytes.
				request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
				request.ContentLength = data.Length;
				Stream stream = request.GetRequestStream();
				stream.Write(data, 0, data.Length);
				stream.Close();
				var response = request.GetResponse() as HttpWebResponse;
				Stream responseStream = response.GetResponseStream();
				StreamReader reader = new StreamReader(responseStream);
				string html = reader.ReadToEnd();
				success = true;
				Module1.Log("DP_SW OK : " + html);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Module1.Log("DP_SW Fail: " + ex.Message);
				success = false;
				ProjectData.ClearProjectError();
			}
			return success;
		}

		/// <summary>
		/// Posts one System_Rec_Type record as XML_HW. It follows the same steps as the software
		/// call, but also sends the Windows credentials alongside the certificate.
		/// </summary>
		public static bool SendHardwareInventory(string The_Url, X509Certificate2 The_Cert, Module1.System_Rec_Type HW)
		{
			bool success = false;
			Module1.Log("Sending HW inventory data to " + The_Url);
			try
			{
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
				string SystemName = Environment.MachineName;
				string UserName = Environment.UserName;
				string DomainName = Module1.Get_ADDomainName();
				// The struct is boxed into Record because structToXML takes an object by
				// reference.
				object Record = HW;
				string XML = SelraRex.XML.structToXML(ref Record);
				UTF8Encoding encoding = new UTF8Encoding();
				string postData = string.Format("Tenant_ID={0}&DomainName={1}&SystemName={2}&UserName={3}&Now={4}&XML_HW={5}", new object[]
				{
					Module1.Tenant_ID,
					HttpUtility.UrlEncode(DomainName),
					HttpUtility.UrlEncode(SystemName),
					HttpUtility.UrlEncode(UserName),
					DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"),
					HttpUtility.UrlEncode(XML)
				});
				byte[] data = encoding.GetBytes(postData);
				var request = WebRequest.Create(The_Url) as HttpWebRequest;
				request.ClientCertificates.Add(The_Cert);
				request.Credentials = CredentialCache.DefaultCredentials;
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = data.Length;
				Stream stream = request.GetRequestStream();
				stream.Write(data, 0, data.Length);
				stream.Close();
				var response = request.GetResponse() as HttpWebResponse;
				Stream responseStream = response.GetResponseStream();
				StreamReader reader = new StreamReader(responseStream);
				string html = reader.ReadToEnd();
				success = true;
				Module1.Log("DP_HW OK : " + html);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Module1.Log("DP_HW Fail: " + ex.Message);
				success = false;
				ProjectData.ClearProjectError();
			}
			return success;
		}
	}
}
