/*
 * Holds proxy server, port and credentials, with the username and password stored only in
 * encrypted form; the encrypted fields are the ones XML serialization keeps. GetWebProxy builds a
 * WebProxy once and caches it. Every setter clears the cache, so the next call rebuilds the proxy
 * from the new values. GetIEProxySettings creates settings from the system default proxy, carrying
 * over the credentials from any current settings.
 */
using System.Net;
using System.Xml.Serialization;

using SharpReader.Util;

namespace SharpReader.IO {
	public class ProxySettingsWrapper {
		private string _server;
		private int _port;
		private string _encryptedUserName;
		private string _encryptedPassword;
		private IWebProxy _proxy;

		public string Server {
			get { return _server; }
			set { _server = value; _proxy = null; }
		}

		public int Port {
			get { return _port; }
			set { _port = value; _proxy = null; }
		}

		public string EncryptedUserName {
			get { return _encryptedUserName; }
			set { _encryptedUserName = value; _proxy = null; }
		}

		public string EncryptedPassword {
			get { return _encryptedPassword; }
			set { _encryptedPassword = value; _proxy = null; }
		}

		/// <summary>
		/// UserName and Password decrypt on each read and write through the encrypted setters,
		/// which also clear the cached proxy.
		/// </summary>
		[XmlIgnore]
		public string UserName {
			get { return Encryption.Decrypt(EncryptedUserName); }
			set { EncryptedUserName = Encryption.Encrypt(value); }
		}

		[XmlIgnore]
		public string Password {
			get { return Encryption.Decrypt(EncryptedPassword); }
			set { EncryptedPassword = Encryption.Encrypt(value); }
		}

		public IWebProxy GetWebProxy() {
			if (_proxy == null) {

				// A port of 0 or less builds the proxy from the server string alone, so any port
				// written in that string is used.
				WebProxy proxy = (Port <= 0) ?
					new WebProxy(Server) :
					new WebProxy(Server, Port);
				// Without a username, the proxy uses the process's default credentials. Otherwise
				// the same credential is registered for both Basic and Digest on the proxy
				// address.
				if (UserName == null || UserName.Length == 0) {
					proxy.Credentials = CredentialCache.DefaultCredentials;
				} else {
					NetworkCredential networkCredential =
						new NetworkCredential(UserName,	Password);
					
					CredentialCache credentialCache = new CredentialCache();
					credentialCache.Add(proxy.Address, "Basic", networkCredential);
					credentialCache.Add(proxy.Address, "Digest", networkCredential);
					proxy.Credentials = credentialCache;
				}
				proxy.BypassProxyOnLocal = true;
			
			
				_proxy = proxy;
			}
	
			return _proxy;
		}


		public static ProxySettingsWrapper GetIEProxySettings(ProxySettingsWrapper currentProxySettings) {
			WebProxy proxy = WebProxy.GetDefaultProxy();
			// Returns null when no system proxy is set, which CreateWebRequest treats as a direct
			// connection.
			if (proxy == null || proxy.Address == null)
				return null;

			ProxySettingsWrapper wrapper = new ProxySettingsWrapper();
			wrapper.Server = proxy.Address.Host;
			wrapper.Port = proxy.Address.Port;
			if (currentProxySettings != null) {
				wrapper.UserName = currentProxySettings.UserName;
				wrapper.Password = currentProxySettings.Password;
			}
			return wrapper;
		}
	}
}
