// Stand-in for the phone itself (see README.md): launches the app as the phone does, runs its one UI thread,
// and shows the page on the screen as text after each command that the user types.
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    public static class Telefono
    {
        internal static TextReader Entrada = Console.In;
        internal static TextWriter Salida = Console.Out;
        internal static PhoneApplicationFrame Marco;
        private static HiloUI _hilo;
        private static bool _terminado;

        public static void Arrancar(Func<Application> crearApp) => Arrancar(crearApp, Console.In, Console.Out);

        public static void Arrancar(Func<Application> crearApp, TextReader entrada, TextWriter salida)
        {
            Entrada = entrada;
            Salida = salida;
            Marco = null;
            _terminado = false;
            _hilo = new HiloUI();
            var anterior = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_hilo);
            // A phone always has a culture.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture.Name == "" ? new CultureInfo("en-US") : CultureInfo.CurrentCulture;
            try
            {
                Ejecutar(() =>
                {
                    var app = crearApp();
                    foreach (var servicio in app.ApplicationLifetimeObjects.OfType<PhoneApplicationService>()) servicio.Lanzar();
                    var manifiesto = Xaml.Leer(app.GetType().Assembly, "WMAppManifest.xml");
                    Marco.Navigate(new Uri("/" + manifiesto.Descendants("DefaultTask").First().Attribute("NavigationPage").Value, UriKind.Relative));
                });
                string linea;
                while (!_terminado && (linea = Entrada.ReadLine()) != null)
                    Ejecutar(() => Comando(linea.Trim()));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(anterior);
            }
        }

        internal static void Cerrar()
        {
            foreach (var servicio in Application.Current.ApplicationLifetimeObjects.OfType<PhoneApplicationService>()) servicio.Cerrar();
            _terminado = true;
        }

        // Runs the action on the UI thread until the app is idle, then shows the screen.
        private static void Ejecutar(Action accion)
        {
            _hilo.Post(_ => accion(), null);
            while (!_terminado && _hilo.Siguiente(out var tarea))
            {
                try
                {
                    tarea();
                }
                catch (Exception ex)
                {
                    if (Application.Current == null || !Application.Current.Controlar(ex))
                    {
                        Salida.WriteLine("Unhandled exception: " + ex);
                        Environment.ExitCode = 1;
                        _terminado = true;
                    }
                }
            }
            if (!_terminado) Pantalla();
        }

        private static void Pantalla()
        {
            Salida.WriteLine("== " + Marco.Pila.Peek().Key);
            foreach (var elemento in Marco.Pila.Peek().Value.Nombrados)
            {
                var texto = elemento.Texto();
                if (texto != null) Salida.WriteLine(elemento.Name + ": " + texto);
            }
        }

        private static void Comando(string linea)
        {
            var partes = linea.Split(new[] { ' ' }, 3);
            Action accion;
            try
            {
                var elemento = partes.Length > 1 ? (FrameworkElement)Marco.Pila.Peek().Value.FindName(partes[1]) : null;
                if (partes.Length > 1 && elemento == null) throw new ArgumentException("no element " + partes[1]);
                switch (partes[0])
                {
                    case "type":
                        var texto = partes.Length > 2 ? partes[2] : "";
                        if (elemento is PasswordBox clave) accion = () => clave.Password = texto;
                        else
                        {
                            var caja = (TextBox)elemento;
                            accion = () => caja.Text = texto;
                        }
                        break;
                    case "click":
                        accion = ((Button)elemento).Pulsar;
                        break;
                    case "tap":
                        if (partes.Length > 2) elemento = ((ListBox)elemento).Filas[int.Parse(partes[2])];
                        while (elemento.Hijos.Count > 0) elemento = elemento.Hijos[0];
                        // Each ancestor's Tap is raised in turn and nothing can stop it, since
                        // GestureEventArgs here has no Handled; on the phone, a handler that sets
                        // Handled ends the bubbling.
                        accion = () => { for (var e = elemento; e != null; e = e.Padre) e.Tocar(); };
                        break;
                    case "select":
                        if (elemento is WPControls.Calendar calendario)
                        {
                            var fecha = DateTime.ParseExact(partes[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                            accion = () => calendario.SelectedDate = fecha;
                        }
                        else
                        {
                            var lista = (ListBox)elemento;
                            var indice = int.Parse(partes[2]);
                            accion = () => lista.SelectedIndex = indice;
                        }
                        break;
                    case "back":
                        accion = Marco.Volver;
                        break;
                    case "screen":
                        accion = () => { };
                        break;
                    default:
                        throw new ArgumentException("commands: type NAME TEXT, click NAME, tap NAME [ROW], select NAME INDEX|yyyy-MM-dd, back, screen");
                }
            }
            catch (Exception ex)
            {
                Salida.WriteLine("? " + ex.Message);
                return;
            }
            accion();
        }

        // The phone's one UI thread: what is posted runs in order; the app is idle when nothing is queued
        // and no async void method of its own is still running.
        private sealed class HiloUI : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _cola = new BlockingCollection<Action>();
            private int _pendientes;

            public override void Post(SendOrPostCallback d, object state) => _cola.Add(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref _pendientes);
            public override void OperationCompleted() => Interlocked.Decrement(ref _pendientes);
            public override SynchronizationContext CreateCopy() => this;

            internal bool Siguiente(out Action tarea)
            {
                while (!_cola.TryTake(out tarea, 20))
                    if (Volatile.Read(ref _pendientes) == 0 && _cola.Count == 0) return false;
                return true;
            }
        }
    }
}
