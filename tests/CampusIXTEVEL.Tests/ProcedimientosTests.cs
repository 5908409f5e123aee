/*
 * Calls Procedimientos directly, without the phone. Each test signs in by storing the licence from
 * GetLicencia in LicenciaActual.Licencia, and the calls that follow read their token from there.
 * The tests cover a message round trip between two users, the three ways of making an asynchronous
 * call, a wrong password and a server that is down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CampusIXTEVEL.Clases;
using RestSharp;
using Xunit;

namespace CampusIXTEVEL.Tests
{
    /// <summary>
    /// The public calls of Procedimientos that no page makes, and the error paths that every job rests on.
    /// </summary>
    public class ProcedimientosTests
    {
        /// <summary>
        /// A wrong password still stores a licence, but its access_token is null.
        /// </summary>
        private static async Task Entrar(string usuario, string clave) =>
            LicenciaActual.Licencia = await Procedimientos.GetLicencia(usuario, clave);

        private static RestRequest Asignaturas() => Procedimientos.ConstruyePeticion("/api/v1/classrooms", new Dictionary<string, string>());

        [Fact]
        public async Task SendMessageLlegaALaBandejaDelDestinatario()
        {
            using (new Servidor())
            {
                await Entrar("ana", "ana2026");
                // The server fills in the sender from the signed-in user and gives the message a
                // new id.
                var enviado = await Procedimientos.SendMessage("jordi@campus.edu", "Apuntes", "Te paso los apuntes del tema 3.");
                Assert.Equal("ana@campus.edu", enviado.from);
                Assert.False(string.IsNullOrEmpty(enviado.id));

                await Entrar("jordi", "jordi2026");
                var bandeja = await Procedimientos.GetInbox(0, 10);
                Assert.Equal(enviado.id, bandeja.messages[0].id);
                Assert.Equal("Apuntes", bandeja.messages[0].subject);
                // Called with no arguments, GetInbox still reports the total. This is 3 because
                // the new message joins the two that jordi's inbox holds on a fresh server.
                Assert.Equal(3, (await Procedimientos.GetInbox()).totalMessages);
            }
        }

        [Fact]
        public async Task LasLlamadasAsincronicasDevuelvenLaRespuesta()
        {
            using (new Servidor())
            {
                await Entrar("jordi", "jordi2026");
                var cliente = Procedimientos.ConstruyeCliente();

                var contenido = new TaskCompletionSource<string>();
                // LlamadaAsincronica hands the body to a callback, and the TaskCompletionSource
                // turns that callback into a Task the test can await.
                Procedimientos.LlamadaAsincronica(cliente, Asignaturas(), contenido.SetResult);
                Assert.Contains("\"IN6010_60616\"", await contenido.Task);

                var asignaturas = await Procedimientos.ExecuteTaskAsync<Classrooms>(cliente, Asignaturas());
                Assert.Equal("4213", asignaturas.classrooms.Single().id);

                Assert.Contains("\"classrooms\"", await cliente.GetContentAsync(Asignaturas()));
                Assert.Equal(HttpStatusCode.OK, (await cliente.GetResponseAsync(Asignaturas())).StatusCode);
            }
        }

        [Fact]
        public async Task SinTokenValidoNoHayDatos()
        {
            using (new Servidor())
            {
                await Entrar("ana", "mal");
                Assert.Null(LicenciaActual.Licencia.access_token);
                // Without a token, GetClasses gives an empty result (a null list) instead of
                // throwing, while the raw request gets 401.
                Assert.Null((await Procedimientos.GetClasses()).classrooms);
                Assert.Equal(HttpStatusCode.Unauthorized, (await Procedimientos.ConstruyeCliente().GetResponseAsync(Asignaturas())).StatusCode);
            }
        }

        [Fact]
        public async Task UnServidorQueNoRespondeHaceFallarLasLlamadas()
        {
            LicenciaActual.Licencia = new Licencia();
            await Assert.ThrowsAnyAsync<Exception>(() => Procedimientos.GetClasses());
            await Assert.ThrowsAnyAsync<Exception>(() => Procedimientos.ConstruyeCliente().GetContentAsync(Asignaturas()));
            var contenido = new TaskCompletionSource<string>();
            Procedimientos.LlamadaAsincronica(Procedimientos.ConstruyeCliente(), Asignaturas(), contenido.SetResult);
            // When the server is down, GetClasses and GetContentAsync throw, but the callback form
            // reports an empty string.
            Assert.Equal(string.Empty, await contenido.Task);
        }
    }
}
