/*
 * Each job is driven through the whole app with the Telefono helper: the test types text commands,
 * and the phone prints every screen and MessageBox into one string that the asserts search. Where
 * a job needs data, a Servidor is started for it, and disposing the Servidor stops that server
 * process. Screens are picked by counting back from the last one with ^n indexes, because each
 * command adds one screen. IsolatedStorage and the current culture outlive a test, so the culture
 * test resets both in its finally block.
 */
using System;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static CampusIXTEVEL.Tests.Telefono;

namespace CampusIXTEVEL.Tests
{
    /// <summary>
    /// Each job through the app on the stand-in phone, as a user types it, against the stand-in server.
    /// </summary>
    public class PaginasTests
    {
        /// <summary>
        /// Puts the three SesionDeAna commands first, so the given commands start on the main page
        /// after ana has logged in with the right password.
        /// </summary>
        private static object[] Comandos(params object[] comandos) => SesionDeAna.Concat(comandos).ToArray();

        [Fact]
        public void ElInicioDeSesionCargaLasAsignaturasYLosEventos()
        {
            using (new Servidor())
            {
                // Logs in with a wrong password. The app shows the error and stays on the main
                // page with an empty subject list, and the calendar line ends at the chosen day "
                // [10]" with no days marked.
                var fallido = Arrancar("type txtUsuario ana", "type txtClave mal", "click btnEntrar", "select calEventos 2027-01-10");
                Assert.Contains("MessageBox: Wrong user or password", fallido);
                Assert.Empty(Filas(UltimaPantalla(fallido), "lbAsignaturas"));
                Assert.EndsWith(" [10]", UltimaPantalla(fallido).Split('\n').Single(l => l.StartsWith("calEventos:")));

                // After a good login, the subjects fill the list and the January 2027 days with
                // events (12, 15 and 26) are marked with * after the chosen day.
                var pantalla = UltimaPantalla(Arrancar(Comandos("select calEventos 2027-01-10")));
                Assert.Equal(new[] { "[0] Expresión escrita (IN6010_60616)", "[1] Programación orientada a objetos (IN2020_10)" }, Filas(pantalla, "lbAsignaturas"));
                Assert.Contains(" [10] *12 *15 *26\n", pantalla);
            }
        }

        [Fact]
        public void LaAsignaturaMuestraSusDatosYListas()
        {
            using (new Servidor())
            {
                // Selecting row 0 opens the subject page, with the subject's server id (4213) in
                // the query string.
                var pantalla = UltimaPantalla(Arrancar(Comandos("select lbAsignaturas 0")));
                Assert.StartsWith("== /Asignatura.xaml?idSubject=4213", pantalla);
                Assert.Contains("lblSubject: Expresión escrita\n", pantalla);
                Assert.Contains("lblSubjectLong: Expresión escrita (IN6010_60616)\n", pantalla);
                Assert.Contains("lblCode: IN6010_60616\n", pantalla);
                Assert.Equal(new[] { "[0] PEC 1: Resumen", "[1] PEC 2: Ensayo", "[2] Práctica final" }, Filas(pantalla, "lbAssignaments"));
                Assert.Equal(2, Filas(pantalla, "lbBoards").Length);
                Assert.Equal(3, Filas(pantalla, "lbPeople").Length);
                Assert.Equal(2, Filas(pantalla, "lbMaterials").Length);
                Assert.Equal(2, Filas(pantalla, "lbResources").Length);
            }
        }

        [Fact]
        public void ElMaterialSeAbreSoloSiSeAcepta()
        {
            using (new Servidor())
            {
                // The first material is refused with "cancel", so no browser opens for it. The
                // second is accepted with "ok" and opens.
                var salida = Arrancar(Comandos("select lbAsignaturas 0", "select lbMaterials 0", "cancel", "select lbMaterials 1", "ok"));
                Assert.Contains("MessageBox: Do you want to open http://materiales.campus.example/in6010/guia-de-estilo.pdf?", salida);
                Assert.DoesNotContain("WebBrowserTask: http://materiales.campus.example/in6010/guia-de-estilo.pdf", salida);
                Assert.Contains("WebBrowserTask: http://materiales.campus.example/in6010/diccionario", salida);
            }
        }

        [Fact]
        public void ElTablonPaginaDeDiezEnDiezYAbreUnMensaje()
        {
            using (new Servidor())
            {
                // The board holds 12 messages, ten to a page: the first page shows 2/1 with 10
                // rows, and Next shows 2/2 with the remaining 2. A second Next leaves the screen
                // unchanged, and Back gives the first page again. The last tap opens row 1 of the
                // first page, which is message id 2.
                var pantallas = Pantallas(Arrancar(Comandos("select lbAsignaturas 0", "select lbBoards 0", "tap btnNext", "tap btnNext", "tap btnBack", "tap lbMensajes 1")));
                Assert.Contains("tbPaginacion: 2/1\n", pantallas[^5]);
                Assert.Equal(10, Filas(pantallas[^5], "lbMensajes").Length);
                Assert.Contains("tbPaginacion: 2/2\n", pantallas[^4]);
                Assert.Equal(new[] { "[0] Foro de presentación | jordi@campus.edu | 2026-11-15T10:10:00.000Z", "[1] Recordatorio: práctica final | marta@campus.edu | 2026-11-22T10:11:00.000Z" },
                    Filas(pantallas[^4], "lbMensajes"));
                Assert.Equal(pantallas[^4], pantallas[^3]);
                Assert.Equal(pantallas[^5], pantallas[^2]);
                Assert.StartsWith("== /Message.xaml?idMessage=2&tipoMensaje=Board&idSubject=4213&idBoard=6263", pantallas[^1]);
                Assert.Contains("txtSubject: Calendario de actividades\n", pantallas[^1]);
                Assert.Contains("txtFrom: jordi@campus.edu\n", pantallas[^1]);
            }

            // Not in a using block, so the Action in the commands can stop the server partway
            // through. The subject page loads first, then the board request fails, and the app
            // reports it in a MessageBox and keeps running.
            var servidor = new Servidor();
            var caido = Arrancar(Comandos("select lbAsignaturas 0", (Action)servidor.Dispose, "select lbBoards 0", "tap btnNext"));
            Assert.Contains("MessageBox: Error loading inbox: ", caido);
            Assert.DoesNotContain("Unhandled exception", caido);
        }

        [Fact]
        public void LaBandejaPaginaYAbreUnMensaje()
        {
            // Runs with no server listening and without a login. Opening the inbox and paging must
            // not crash, and "back" returns to MainPage.
            var sinServidor = Arrancar("click btnBandeja", "tap btnNext", "back");
            Assert.DoesNotContain("Unhandled exception", sinServidor);
            Assert.StartsWith("== /MainPage.xaml", UltimaPantalla(sinServidor));

            using (new Servidor())
            {
                // Ana's inbox holds 13 messages, shown as 10 on page 1 and 3 on page 2, and a
                // third Next leaves page 2 unchanged. Inbox rows show only subject and sender,
                // while board rows also carry the date. Row 0 of page 2 is message id 1003.
                var pantallas = Pantallas(Arrancar(Comandos("click btnBandeja", "tap btnNext", "tap btnNext", "tap lbMensajes 0")));
                Assert.Contains("tbPaginacion: 2/1\n", pantallas[^4]);
                Assert.Equal("[0] Apuntes compartidos | marta@campus.edu", Filas(pantallas[^4], "lbMensajes")[0]);
                Assert.Equal(10, Filas(pantallas[^4], "lbMensajes").Length);
                Assert.Contains("tbPaginacion: 2/2\n", pantallas[^3]);
                Assert.Equal(3, Filas(pantallas[^3], "lbMensajes").Length);
                Assert.Equal(pantallas[^3], pantallas[^2]);
                Assert.StartsWith("== /Message.xaml?idMessage=1003", pantallas[^1]);
                Assert.Contains("txtSubject: Acceso a la biblioteca\n", pantallas[^1]);
                Assert.Contains("txtTo: ana@campus.edu\n", pantallas[^1]);
            }
        }

        [Fact]
        public void RedactarCompruebaElMensajeYLoEnvia()
        {
            using (new Servidor())
            {
                // The first send fails on the address and the second fails on the empty subject
                // and body. The third send succeeds. Changing only the address and sending again
                // succeeds too, because the subject and body stay filled, so "Message sent"
                // appears twice.
                var salida = Arrancar(Comandos("click btnRedactar", "type txtTo jordi@campus", "click btnEnviar",
                    "type txtTo jordi@campus.edu", "click btnEnviar", "type txtSubject Grupo", "type txtContent El jueves a las seis", "click btnEnviar",
                    "type txtTo tutor@m.campus.info", "click btnEnviar"));
                Assert.Contains("MessageBox: Invalid email address (jordi@campus)", salida);
                Assert.Contains("MessageBox: The subject and the body are empty", salida);
                Assert.Equal(2, Regex.Matches(salida, "MessageBox: Message sent\n").Count);
                // The last "Message sent" box comes directly before the final screen.
                Assert.EndsWith("MessageBox: Message sent\n" + UltimaPantalla(salida), salida);

                // A fresh login as jordi on the same server finds ana's message from this test as
                // the first inbox row.
                var bandeja = UltimaPantalla(Arrancar("type txtUsuario jordi", "type txtClave jordi2026", "click btnEntrar", "click btnBandeja"));
                Assert.Equal("[0] Grupo | ana@campus.edu", Filas(bandeja, "lbMensajes")[0]);
            }
        }

        [Fact]
        public void ElIdiomaDelPrimerArranqueSeGuardaYSeRecupera()
        {
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            // The calendar opens on the current month, so the expected month name is built from
            // the first day of today's month.
            var mes = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            try
            {
                store.DeleteFile("CULTURA");
                CultureInfo.CurrentCulture = new CultureInfo("es-419");
                Assert.Contains("calEventos: " + mes.ToString("MMMM yyyy", new CultureInfo("es-419")), Arrancar());
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                // The culture changes to en-US, yet the month is still shown in Spanish and the UI
                // culture is es-419. So the culture saved in CULTURA on the first launch is what
                // the second launch uses.
                Assert.Contains("calEventos: " + mes.ToString("MMMM yyyy", new CultureInfo("es-419")), Arrancar());
                Assert.Equal("es-419", CultureInfo.CurrentUICulture.Name);
            }
            finally
            {
                // Removes the saved culture and resets both cultures, so later tests start as on a
                // first launch.
                store.DeleteFile("CULTURA");
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            }
        }

        [Fact]
        public void AtrasDesdeElInicioCierraLaAplicacion()
        {
            // "back" on the start page ends the app, so the "screen" command adds nothing and only
            // the opening screen is printed.
            var salida = Arrancar("back", "screen");
            Assert.Single(Pantallas(salida));
        }
    }
}
