/*
 * Wraps JSON calls to a remote HTTP API. Register and Sync both route through DoRequestAsync,
 * which serializes the payload and, when a key was given, appends the device id and an RSA
 * signature of that payload to the query string. It then POSTs, or GETs if there is no payload,
 * and deserializes the reply into a ConnectorResponse subtype stamped with the HTTP status.
 * Non-200 replies are returned rather than thrown, so callers call EnsureResponseSuccess
 * themselves. Transport or parse failures fire OnHttpApiException and are then rethrown.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Text;
using Newtonsoft.Json;
using System.Linq;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.OpenSsl;

namespace SwatMobile.Droid.Repos
{

    public class Connector
    {
        /// <summary>
        /// Base of every reply type; error and statusCode are filled from the body and then
        /// adjusted by DoRequestAsync.
        /// </summary>
        public class ConnectorResponse
        {
            public string error { get; set; }
            public int statusCode { get; set; }
            /// <summary>
            /// Any status other than exactly 200 throws, with code and text combined, e.g. "[500]
            /// Internal Server Error".
            /// </summary>
            public void EnsureResponseSuccess()
            {
                if (statusCode != 200)
                {
                    throw new Exception($"[{statusCode}] {error}");
                }
            }
        }
        
        /// <summary>
        /// Because it derives from ConnectorResponse, the serialized request body also carries
        /// error and statusCode fields.
        /// </summary>
        public class RegistrationRequest : ConnectorResponse
        {
            public string user { get; set; }
            public string password { get; set; }
            public string device_serial { get; set; }
        }
        
        public class RegistrationResponse : ConnectorResponse
        {
            public string key { get; set; }
            public string user_id { get; set; }
            public string user_fullname { get; set; }
            public string user_signature { get; set; }


        } 

        public class SyncRequest
        {
            public long? MinTimestamp { get; set; }
            public Inter[] Updated { get; set; }
            public string ProductsHash { get; set; }
        }
        
        public class SyncResponse : ConnectorResponse
        {
            public Inter[] Inters { get; set; }
            public CustomerAccount[] Accounts { get; set; }
            public CustomerContact[] Contacts { get; set; }
            public MaterielRef[] Products { get; set; }
            public string ProductsHash { get; set; }
        }
        
        private string _baseUri;
        /// <summary>
        /// PEM text parsed in SignDatas on every request; null means requests go out unsigned and
        /// without the device id.
        /// </summary>
        private string _key;

        /// <summary>
        /// Raised only for exceptions inside DoRequestAsync; the response argument is null when the
        /// failure came before any reply arrived.
        /// </summary>
        public event Action<Connector, Exception, HttpResponseMessage> OnHttpApiException;

        public Connector(string uri, string key = null)
        {
            _baseUri = uri;
            _key = key;
        }

        /// <summary>
        /// Shared request path; the `new()` constraint lets it build an empty reply when the body
        /// yields nothing.
        /// </summary>
        private async Task<T> DoRequestAsync<T>(string path, object datas) where T : ConnectorResponse, new()
        {
            using (var cl = new HttpClient())
            {
                cl.BaseAddress = new Uri(_baseUri);
                cl.DefaultRequestHeaders.Accept.Clear();
                cl.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Serialized even when datas is null, yielding "null", so a signed GET signs that
                // text.
                var code = Newtonsoft.Json.JsonConvert.SerializeObject(datas);
                if (_key != null)
                {
                    // Keeps the query valid, e.g. "entry.php?action=sync" becomes
                    // "entry.php?action=sync&id=…&s=…".
                    path += path.Contains("?") ? "&" : "?";
                    path += $"id={Helpers.GetDeviceId()}";
                    path += $"&s={SignDatas(code)}";

                }
                HttpResponseMessage resp = null;
                try
                {
                    // A non-null payload selects POST; null selects GET.
                    if (datas != null)
                    {
                        resp = await cl.PostAsync(path, new StringContent(code, Encoding.UTF8, "application/json"));
                    }
                    else
                    {
                        resp = await cl.GetAsync(path);
                    }
                    var rc = await resp.Content.ReadAsStringAsync();
                    var r = JsonConvert.DeserializeObject<T>(rc);
                    // An empty body deserializes to null, so a fresh T is made and the status can
                    // still be reported.
                    if (r == null)
                    {
                        r = new T();
                    }
                    // The real HTTP status always overrides any statusCode the body contained.
                    r.statusCode = (int)resp.StatusCode;
                    // Server-supplied error text wins; the reason phrase is only a fallback for
                    // non-200 replies.
                    if(r.error == null && r.statusCode != 200)
                    {
                        r.error = resp.ReasonPhrase;
                    }
                    return r;
                }
                catch (Exception ex)
                {
                    OnHttpApiException?.Invoke(this, ex, resp);
                    throw;
                }
            }
        }

        private async Task<T> DoRequestAsync<T>(string path) where T : ConnectorResponse, new()
        {
            return await DoRequestAsync<T>(path, null);
        }

        /// <summary>
        /// Parses _key as a PEM key, signs the UTF-8 bytes of the serialized payload with
        /// SHA1withRSA, and returns the signature via Bin2Hex.
        /// </summary>
        private string SignDatas(string datas)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] encodedBytes = encoding.GetBytes(datas);
            Byte[] keyBytes = encoding.GetBytes(_key);

            using (MemoryStream ms = new MemoryStream(keyBytes))
            using (StreamReader sr = new StreamReader(ms))
            {
                var pr = new PemReader(sr);
                var kp = (AsymmetricKeyParameter)pr.ReadObject();
                var s = SignerUtilities.GetSigner("SHA1withRSA");
                s.Init(true, kp);
                s.BlockUpdate(encodedBytes, 0, encodedBytes.Length);
                var b = s.GenerateSignature();
                return b.Bin2Hex();
            }
        }

        /// <summary>
        /// Always a POST, since a request object is passed.
        /// </summary>
        public async Task<RegistrationResponse> Register(RegistrationRequest r)
        {
            return await DoRequestAsync<RegistrationResponse>("entry.php?action=register", r);
        }

        public async Task<SyncResponse> Sync(SyncRequest r)
        {
            return await DoRequestAsync<SyncResponse>("entry.php?action=sync", r);
        }
    }
}
