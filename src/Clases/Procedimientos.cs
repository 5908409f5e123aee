/*
 * Wraps the campus web API's REST calls and stores the app's language choice. Most Get methods
 * pass an endpoint path and parameters to ConstruyePeticion, which adds the access token from
 * LicenciaActual.Licencia and the client credentials. The request then goes to ExecuteAsync, which
 * sends it on a new client and turns RestSharp's callback into a task holding the deserialized
 * JSON. Post sends raw JSON through HttpClient instead. The culture methods keep a culture name in
 * isolated storage, and CargarIdioma applies it to the current thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RestSharp;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Threading;
using System.IO.IsolatedStorage;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Phone.Controls;

namespace CampusIXTEVEL.Clases
{
    /// <summary>
    /// Holds no state of its own. The only shared state it reads is LicenciaActual.Licencia, so
    /// that object must be set before any request is built, including the token request in
    /// GetLicencia.
    /// </summary>
    public static class Procedimientos
    {
        /// <summary>
        /// Reports only the body text, so an empty body and a failed call both reach the callback
        /// as String.Empty.
        /// </summary>
        public static void LlamadaAsincronica(RestClient cliente, RestRequest peticio, Action<String> callback)
        {
            cliente.ExecuteAsync(peticio, response =>
            {
                // Completed means a response arrived, whatever its HTTP status code. Timeouts and
                // transport errors take the else branch.
                if (response.ResponseStatus == ResponseStatus.Completed)
                {
                    callback(response.Content);
                }
                else
                {
                    callback(String.Empty);
                }
            });
        }

        /// <summary>
        /// Here RestSharp deserializes the body into T, and the task completes when its callback
        /// runs.
        /// </summary>
        public static Task<T> ExecuteTaskAsync<T>(this RestClient @this, RestRequest request)
            where T : new()
        {
            if (@this == null) throw new NullReferenceException();

            var tcs = new TaskCompletionSource<T>();

            @this.ExecuteAsync<T>(request, response =>
            {
                // Only a transport or deserialization exception faults the task. Otherwise the
                // task gets response.Data.
                if (response.ErrorException != null)
                    tcs.TrySetException(response.ErrorException);
                else
                    tcs.TrySetResult(response.Data);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Shared by GetContentAsync and GetResponseAsync. It completes the task with the
        /// selector's projection of a completed response and faults it otherwise.
        /// </summary>
        private static Task<T> SelectAsync<T>(this RestClient client, IRestRequest request, Func<IRestResponse, T> selector)
        {
            var tcs = new TaskCompletionSource<T>();
            client.ExecuteAsync(request, r =>
            {
                if (r.ResponseStatus == ResponseStatus.Completed)
                    tcs.TrySetResult(selector(r));
                else
                    tcs.TrySetException(r.ErrorException);
            });

            return tcs.Task;
        }

        public static Task<string> GetContentAsync(this RestClient client, IRestRequest request)
        {
            return SelectAsync(client, request, r => r.Content);
        }

        public static Task<IRestResponse> GetResponseAsync(this RestClient client, IRestRequest request)
        {
            return SelectAsync(client, request, r => r);
        }

        /// <summary>
        /// Shared path for every Get method and for SendMessage. Each call builds a fresh client,
        /// so requests share no client state.
        /// </summary>
        public static async Task<T> ExecuteAsync<T>(RestRequest request)
        {
            var cliente = ConstruyeCliente();
            // Requests built with timeOut 0 keep a request timeout of 0, so the client falls back
            // to 5000 ms. A request built with 12000 uses 12000 ms.
            cliente.Timeout = (request.Timeout > 0) ? request.Timeout : 5000;

            var tcs = new TaskCompletionSource<T>();
            // The callback settles the TaskCompletionSource exactly once, and each branch returns
            // after setting a result or an exception.
            cliente.ExecuteAsync(request, (resp) =>
            {
                if (resp.ResponseStatus != ResponseStatus.Completed)
                {
                    // Network failures surface as an exception that carries RestSharp's error
                    // message.
                    tcs.TrySetException(new Exception(resp.ErrorMessage));
                    return;
                }

                //DIRTY: comprobació si el servidor retorna el body pero no es correcte
                if (resp.Content.StartsWith("<html><head><title>JBossWeb/2.0.1.GA - Error report</title><style>"))
                {
                    // The server can answer with an HTML error page instead of JSON. That body
                    // would fail to parse, so it is raised whole as the exception message.
                    tcs.TrySetException(new Exception(resp.Content));
                    return;
                }

                // A JSON body that does not match T makes DeserializeObject throw inside the
                // callback. Fields missing from the body are left at their defaults.
                tcs.TrySetResult(JsonConvert.DeserializeObject<T>(resp.Content));
            });

            return await tcs.Task;
        }

        public static RestClient ConstruyeCliente()
        {
            return new RestClient("http://campus-api.example:8080/webapps/campusapi");
        }

        /// <summary>
        /// Round-trips text through two encodings: it encodes with the source, converts the bytes,
        /// then decodes with the destination. Characters the destination cannot represent follow
        /// that encoding's fallback.
        /// </summary>
        public static string StringEncodingConvert(string strText, string strSrcEncoding, string strDestEncoding)
        {
            var srcEncoding = System.Text.Encoding.GetEncoding(strSrcEncoding);
            var destEncoding = System.Text.Encoding.GetEncoding(strDestEncoding);

            var srcBytes = srcEncoding.GetBytes(strText);

            var destBytes = System.Text.Encoding.Convert(srcEncoding, destEncoding, srcBytes);

            return destEncoding.GetString(destBytes, 0, destBytes.Length);
        }

        /// <summary>
        /// Convenience overload that builds a GET request with no body.
        /// </summary>
        public static RestRequest ConstruyePeticion(string uriFuncion, Dictionary<string, string> parametros, int timeOut)
        {
            return ConstruyePeticion(uriFuncion, parametros, timeOut, Method.GET, null);
        }

        /// <summary>
        /// Builds the request only; ExecuteAsync sends it.
        /// </summary>
        public static RestRequest ConstruyePeticion(string uriFuncion, Dictionary<string, string> parametros, int timeOut, Method metodo, MessageMapping msg)
        {
            var peticion = new RestRequest(uriFuncion);
            // The request timeout is set only when timeOut is positive, which leaves 0 so that
            // ExecuteAsync applies its 5000 ms default.
            if (timeOut>0)
            {
                peticion.Timeout = timeOut;
            }
           
            // The token always goes in the query string, whatever the HTTP method.
            peticion.AddQueryParameter("access_token", LicenciaActual.Licencia.access_token);
            peticion.AddParameter("client_id", "YOUR_CLIENT_ID");
            peticion.AddParameter("client_secret", "YOUR_CLIENT_SECRET");
            peticion.RequestFormat = DataFormat.Json;
            peticion.Method = metodo;

            // Each entry becomes a GetOrPost parameter. On GET requests RestSharp sends these in
            // the query string. Duplicate keys in the dictionary are not possible.
            foreach (KeyValuePair<string, string> entry in parametros)
            {
                peticion.AddParameter(entry.Key, entry.Value);
            }

            // Only SendMessage passes a message, which RestSharp serializes as the JSON body.
            if (msg != null)
            {
                peticion.AddBody(msg);
            }

            return peticion;
        }

        /// <summary>
        /// Bypasses RestSharp and takes the token as an argument rather than from LicenciaActual.
        /// It reports only whether the status code was 2xx, for example true for 201 and false for
        /// 400.
        /// </summary>
        public async static Task<bool> Post(string URI, string token, string JSONObject)
        {
            var handler = new HttpClientHandler();
            using var httpClient = new HttpClient(handler);

            // URI is appended to the base path as given, so it must start with a slash, for
            // example "/api/v1/x".
            using var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, "http://campus-api.example:8080/webapps/campusapi" + URI + "?access_token=" + token);
            StringContent stringContent = new StringContent(JSONObject);
            // StringContent adds a text/plain Content-Type by default. That header is removed so
            // the body is labelled application/json.
            stringContent.Headers.Remove("Content-Type");
            stringContent.Headers.Add("Content-Type", "application/json");

            request.Content = stringContent;

            // Chunked transfer is requested only when the handler reports that it supports it.
            if (handler.SupportsTransferEncodingChunked())
            {
                request.Headers.TransferEncodingChunked = true;
            }

            using var response = await httpClient.SendAsync(request);

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Same as the timeout overload with timeOut 0, so the 5000 ms default applies.
        /// </summary>
        public static RestRequest ConstruyePeticion(string uriFuncion, Dictionary<string, string> parametros)
        {
            return ConstruyePeticion(uriFuncion, parametros, 0);
        }

        /// <summary>
        /// Uses the password grant: the user name and password go as parameters of a POST to the
        /// token endpoint, and the JSON reply is read as a Licencia.
        /// </summary>
        public async static Task<Licencia> GetLicencia(string usuario, string clave)
        {
            var data = new Dictionary<string, string>();
            data.Add("grant_type", "password");
            data.Add("username", usuario);
            data.Add("password", clave);
            return await Procedimientos.ExecuteAsync<Licencia>(Procedimientos.ConstruyePeticion("/oauth/token", data, 0, Method.POST, null));
        }

        public static async Task<InboxMapping> GetInbox()
        {
            return await Procedimientos.ExecuteAsync<InboxMapping>(Procedimientos.ConstruyePeticion("/api/v1/mail/folders/inbox", new Dictionary<string, string>()));
        }

        public static async Task<Eventos> GetEventos()
        {
            return await Procedimientos.ExecuteAsync<Eventos>(Procedimientos.ConstruyePeticion("/api/v1/calendar/events", new Dictionary<string, string>()));
        }

        public async static Task<Classrooms> GetClasses()
        {
            return await Procedimientos.ExecuteAsync<Classrooms>(Procedimientos.ConstruyePeticion("/api/v1/classrooms", new Dictionary<string, string>()));
        }

        public async static Task<Boards> GetBoards(int id)
        {
            // The path is built by concatenation, for example id 42 gives
            // "/api/v1/classrooms/42/boards". The same pattern is used for people, resources and
            // materials.
            return await Procedimientos.ExecuteAsync<Boards>(Procedimientos.ConstruyePeticion("/api/v1/classrooms" + '/' + id + "/boards", new Dictionary<string, string>()));
        }

        public async static Task<People> GetPeople(int id)
        {
            return await Procedimientos.ExecuteAsync<People>(Procedimientos.ConstruyePeticion("/api/v1/classrooms" + '/' + id + "/people", new Dictionary<string, string>()));
        }

        public async static Task<ResourcesMapping> GetResources(int id)
        {
            return await Procedimientos.ExecuteAsync<ResourcesMapping>(Procedimientos.ConstruyePeticion("/api/v1/classrooms" + '/' + id + "/resources", new Dictionary<string, string>()));
        }

        public async static Task<Materials> GetMaterials(int id)
        {
            return await Procedimientos.ExecuteAsync<Materials>(Procedimientos.ConstruyePeticion("/api/v1/classrooms" + '/' + id + "/materials", new Dictionary<string, string>()));
        }

        public async static Task<User> GetUser()
        {
            return await Procedimientos.ExecuteAsync<User>(Procedimientos.ConstruyePeticion("/api/v1/user", new Dictionary<string, string>()));
        }

        /// <summary>
        /// Fetches the board's messages in the range 0 to 10000 in one request and scans them for a
        /// matching id. The first match is returned, or null if none matches.
        /// </summary>
        public async static Task<MessageMapping> GetBoardMessage(string idSubject, string idBoard, string idMessage)
        {
            Messages messages = await GetBoardMessages(idSubject, idBoard, 0, 10000);

            foreach (MessageMapping data in messages.messages)
            {
                if (data.id == idMessage)
                {
                    return data;
                }
            }

            return null;
        }

        /// <summary>
        /// PUT to the messages endpoint with the message as the JSON body. The dictionary stays
        /// empty, so only the token and client credentials are added as parameters.
        /// </summary>
        public async static Task<MessageMapping> SendMessage(string to, string subject, string body)
        {
            var data = new Dictionary<string, string>();
            MessageMapping m = new MessageMapping();
            m.body = body;
            m.subject = subject;
            m.to = to;
            m.cc = string.Empty;
            m.id = string.Empty;
            // The snippet is at most the first 100 characters: a 250-character body gives 100 and
            // a 40-character body gives all 40.
            m.snippet = body.Substring(0, Math.Min(body.Length, 100));
            return await Procedimientos.ExecuteAsync<MessageMapping>(Procedimientos.ConstruyePeticion("/api/v1/mail/messages", data, 0, Method.PUT, m));
        }

        public async static Task<MessageMapping> GetMessage(string idMessage)
        {
            var data = new Dictionary<string, string>();
            data.Add("id", idMessage);
            // The id is sent both in the path and as a parameter.
            return await Procedimientos.ExecuteAsync<MessageMapping>(Procedimientos.ConstruyePeticion("/api/v1/mail/messages" + '/' + idMessage, data));
        }

        public async static Task<Classroom> GetClassroom(string idSubject)
        {
            var data = new Dictionary<string, string>();
            data.Add("id", idSubject);
            return await Procedimientos.ExecuteAsync<Classroom>(Procedimientos.ConstruyePeticion("/api/v1/classrooms" + '/' + idSubject, data));
        }

        /// <summary>
        /// The classroom id goes into the path as the domain. It is also sent as domain_id, along
        /// with the board id and the start and end indexes.
        /// </summary>
        public async static Task<Messages> GetBoardMessages(string domainId, string id, int start, int end)
        {
            var data = new Dictionary<string, string>();
            data.Add("id", id);
            data.Add("domain_id", domainId);
            data.Add("start", start.ToString());
            data.Add("end", end.ToString());
            return await Procedimientos.ExecuteAsync<Messages>(Procedimientos.ConstruyePeticion("/api/v1/classrooms" + '/' + domainId + "/boards" + '/' + id + "/messages", data));
        }

        /// <summary>
        /// Overload of GetInbox that pages through the mail messages endpoint by index instead of
        /// reading the inbox folder.
        /// </summary>
        public async static Task<Messages> GetInbox(int start, int end)
        {
            var data = new Dictionary<string, string>();
            data.Add("start", start.ToString());
            data.Add("end", end.ToString());
            return await Procedimientos.ExecuteAsync<Messages>(Procedimientos.ConstruyePeticion("/api/v1/mail/messages", data));
        }

        /// <summary>
        /// Emmmagatzema la cultura  l'idioma de l'aplicació a l'isolatedstorage
        /// </summary>
        /// <param name="cultura"></param>
        public static void GuardarCultura(CultureInfo cultura)
        {
            // ObtenerCultura reads this same file name, and the two must stay equal.
            var fileName = "CULTURA";
            // CreateFile replaces any existing file, so only the latest culture name is kept, for
            // example "ca-ES".
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var sw = store.CreateFile(fileName))
            {
                if (sw != null)
                {
                    var data = Encoding.UTF8.GetBytes(cultura.Name);
                    sw.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Obté l'idioma de l'aplicació , si no existeix cre l'arxiu isoltatedstorage guardant l'idioma del dispositiu
        /// </summary>
        /// <returns></returns>
        public static CultureInfo ObtenerCultura()
        {
            var fileName = "CULTURA";
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // A missing file is the first-run case.
                var existe = store.FileExists(fileName);
                if (existe)
                {
                    using (var sw = store.OpenFile(fileName, System.IO.FileMode.Open))
                    {
                        if (sw != null)
                        {
                            var data = new byte[sw.Length];
                            var numBytes = sw.Read(data, 0, data.Length);
                            // An empty file yields null rather than a culture.
                            if (numBytes > 0)
                            {
                                var name = Encoding.UTF8.GetString(data, 0, numBytes);
                                // The stored text must be a culture name that CultureInfo accepts.
                                return new CultureInfo(name);
                            }
                        }

                        return null;
                    }
                }
                else
                {
                    //si el archivo no existe grabar la cultura del dispositivo
                    GuardarCultura(System.Threading.Thread.CurrentThread.CurrentCulture);
                    // On first run the thread's current culture is saved and returned, so later
                    // runs read the same value back.
                    return System.Threading.Thread.CurrentThread.CurrentCulture;
                }
            }
        }

        /// <summary>
        /// Cargar la configuración de idioma de la aplicación
        /// </summary>
        public static void CargarIdioma()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = Procedimientos.ObtenerCultura();
            // The UI culture is copied from the culture just set, so resources and formatting both
            // use the stored language.
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        }
    }
}
