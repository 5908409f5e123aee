// Stand-in for the campus REST API and its sign-in (see README.md). It serves under /webapps/campusapi every
// call of src/Clases/Procedimientos.cs from campus.json, read at start and held in memory: mail sent to it is
// kept until it stops. Every /api/v1 call needs an access_token that /oauth/token issued, which tells whose
// user, classrooms, events and mail it answers with.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("http://127.0.0.1:8080");
var app = builder.Build();

var datos = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "campus.json")));
var usuarios = datos["users"].AsArray();
var aulas = datos["classrooms"].AsArray();
var correo = datos["mail"].AsArray();
var sesiones = new ConcurrentDictionary<string, JsonNode>();
var unaALaVez = new SemaphoreSlim(1);

// One request at a time: the data is one shared tree.
app.Use(async (contexto, siguiente) =>
{
    await unaALaVez.WaitAsync();
    try { await siguiente(contexto); } finally { unaALaVez.Release(); }
});

var campus = app.MapGroup("/webapps/campusapi");

campus.MapPost("/oauth/token", async (HttpRequest peticion) =>
{
    var formulario = await peticion.ReadFormAsync();
    var usuario = usuarios.FirstOrDefault(u => (string)u["username"] == formulario["username"] && (string)u["password"] == formulario["password"]);
    if (formulario["grant_type"] != "password" || usuario == null)
        return Results.Json(new JsonObject { ["error"] = "invalid_grant" }, statusCode: 401);
    var token = Guid.NewGuid().ToString("N");
    sesiones[token] = usuario;
    return Results.Json(new JsonObject { ["access_token"] = token });
});

var api = campus.MapGroup("/api/v1").AddEndpointFilter(async (contexto, siguiente) =>
    sesiones.ContainsKey(contexto.HttpContext.Request.Query["access_token"].ToString())
        ? await siguiente(contexto) : Results.Json(new JsonObject { ["error"] = "invalid_token" }, statusCode: 401));

JsonNode Usuario(HttpRequest peticion) => sesiones[peticion.Query["access_token"].ToString()];
string Correo(HttpRequest peticion) => (string)Usuario(peticion)["email"];
IEnumerable<JsonNode> AulasDe(HttpRequest peticion) =>
    aulas.Where(a => a["people"].AsArray().Any(p => (string)p == (string)Usuario(peticion)["username"]));
JsonNode Aula(HttpRequest peticion, string id) => AulasDe(peticion).FirstOrDefault(a => (string)a["id"] == id);
JsonObject Sin(JsonNode nodo, params string[] campos)
{
    var copia = nodo.DeepClone().AsObject();
    foreach (var campo in campos) copia.Remove(campo);
    return copia;
}
JsonArray Lista(IEnumerable<JsonNode> nodos) => new JsonArray(nodos.Select(n => n.DeepClone()).ToArray());
// The part of a list from start up to end, where the query gives them.
IEnumerable<JsonNode> Tramo(IEnumerable<JsonNode> nodos, HttpRequest peticion)
{
    var lista = nodos.ToList();
    int inicio = int.TryParse(peticion.Query["start"], out var s) ? Math.Clamp(s, 0, lista.Count) : 0;
    int fin = int.TryParse(peticion.Query["end"], out var f) ? Math.Clamp(f, inicio, lista.Count) : lista.Count;
    return lista.GetRange(inicio, fin - inicio);
}
IResult Objeto(string nombre, IEnumerable<JsonNode> nodos) => Results.Json(new JsonObject { [nombre] = Lista(nodos) });
IResult DelAula(HttpRequest peticion, string id, Func<JsonNode, IResult> respuesta) =>
    Aula(peticion, id) is JsonNode aula ? respuesta(aula) : Results.NotFound();
string[] SinDetalle = { "people", "materials", "resources", "events", "boards" };
IEnumerable<JsonNode> Bandeja(HttpRequest peticion) => correo
    .Where(m => string.Equals(((string)m["to"])?.Trim(), Correo(peticion), StringComparison.OrdinalIgnoreCase))
    .OrderByDescending(m => DateTimeOffset.Parse((string)m["date"]));

api.MapGet("/user", (HttpRequest p) => Results.Json(Sin(Usuario(p), "password")));
api.MapGet("/classrooms", (HttpRequest p) => Objeto("classrooms", AulasDe(p).Select(a => Sin(a, SinDetalle))));
api.MapGet("/classrooms/{id}", (string id, HttpRequest p) => DelAula(p, id, a => Results.Json(Sin(a, SinDetalle))));
api.MapGet("/classrooms/{id}/boards", (string id, HttpRequest p) => DelAula(p, id, a => Objeto("boards", a["boards"].AsArray().Select(b =>
{
    var tablon = Sin(b, "messages");
    tablon["totalMessages"] = b["messages"].AsArray().Count;
    tablon["unreadMessages"] = b["messages"].AsArray().Count(m => (int)m["status"] == 0);
    return tablon;
}))));
api.MapGet("/classrooms/{id}/people", (string id, HttpRequest p) => DelAula(p, id, a => Objeto("users",
    a["people"].AsArray().Select(n => usuarios.First(u => (string)u["username"] == (string)n)).Select(u => Sin(u, "password")))));
api.MapGet("/classrooms/{id}/materials", (string id, HttpRequest p) => DelAula(p, id, a => Objeto("materials", a["materials"].AsArray())));
api.MapGet("/classrooms/{id}/resources", (string id, HttpRequest p) => DelAula(p, id, a => Objeto("resources", a["resources"].AsArray())));
api.MapGet("/classrooms/{domainId}/boards/{id}/messages", (string domainId, string id, HttpRequest p) => DelAula(p, domainId, a =>
    a["boards"].AsArray().FirstOrDefault(b => (string)b["id"] == id) is JsonNode tablon
        ? Objeto("messages", Tramo(tablon["messages"].AsArray(), p)) : Results.NotFound()));
api.MapGet("/calendar/events", (HttpRequest p) => Objeto("events", AulasDe(p).SelectMany(a => a["events"].AsArray())));
api.MapGet("/mail/folders/inbox", (HttpRequest p) => Results.Json(new JsonObject
{
    ["id"] = "inbox",
    ["name"] = "Inbox",
    ["unreadMessages"] = Bandeja(p).Count(m => (int)m["status"] == 0),
    ["totalMessages"] = Bandeja(p).Count()
}));
api.MapGet("/mail/messages", (HttpRequest p) => Objeto("messages", Tramo(Bandeja(p), p)));
api.MapGet("/mail/messages/{id}", (string id, HttpRequest p) => correo.FirstOrDefault(m => (string)m["id"] == id
    && (Bandeja(p).Contains(m) || (string)m["from"] == Correo(p))) is JsonNode mensaje ? Results.Json(mensaje) : Results.NotFound());
api.MapMethods("/mail/messages", new[] { "POST", "PUT" }, async (HttpRequest p) =>
{
    var mensaje = (await JsonNode.ParseAsync(p.Body)).AsObject();
    mensaje["id"] = (correo.Max(m => int.Parse((string)m["id"])) + 1).ToString();
    mensaje["date"] = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
    mensaje["from"] = Correo(p);
    mensaje["status"] = 0;
    correo.Add(mensaje);
    return Results.Json(mensaje.DeepClone());
});

app.Run();
