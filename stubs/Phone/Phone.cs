// Stand-in for the Windows Phone 8 runtime's Microsoft.Phone types, its navigation (System.Windows.Navigation)
// and the phone-only HttpClient extension (see README.md), with only the members that CampusIXTEVEL uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
    }

    public class Panorama : Control { }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
        internal override string Texto() => Header as string;
    }

    // The frame keeps the pages it has shown; the top one is on the screen.
    public class PhoneApplicationFrame : ContentControl
    {
        internal readonly Stack<KeyValuePair<Uri, PhoneApplicationPage>> Pila = new Stack<KeyValuePair<Uri, PhoneApplicationPage>>();
        private readonly NavigationService _servicio;

        public PhoneApplicationFrame()
        {
            _servicio = new NavigationService { Marco = this };
            Telefono.Marco = this;
        }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool Navigate(Uri source) => _servicio.Navigate(source);

        internal void Ir(Uri uri)
        {
            var partes = uri.OriginalString.Split(new[] { '?' }, 2);
            var tipo = Xaml.Clase(Application.Current.GetType().Assembly, partes[0].TrimStart('/'));
            if (tipo == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs { Uri = uri, Exception = new InvalidOperationException("No XAML was found at " + partes[0]) });
                return;
            }
            var pagina = (PhoneApplicationPage)Activator.CreateInstance(tipo);
            pagina.NavigationService = _servicio;
            pagina.NavigationContext = new NavigationContext
            {
                QueryString = (partes.Length > 1 ? partes[1] : "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "")
            };
            Pila.Push(new KeyValuePair<Uri, PhoneApplicationPage>(uri, pagina));
            Content = pagina;
            Navigated?.Invoke(this, new NavigationEventArgs { Uri = uri, Content = pagina });
            pagina.Cargar();
        }

        internal void Volver()
        {
            if (Pila.Count < 2)
            {
                Telefono.Cerrar();
                return;
            }
            // Going back raises no Navigated here, unlike the phone's frame, which raises it for a
            // back navigation as well; only the page's Loaded runs again.
            Pila.Pop();
            Content = Pila.Peek().Value;
            Pila.Peek().Value.Cargar();
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationService
    {
        internal Microsoft.Phone.Controls.PhoneApplicationFrame Marco;

        // As on the phone, the navigation happens after the caller returns.
        public bool Navigate(Uri source)
        {
            SynchronizationContext.Current.Post(_ => Marco.Ir(source), null);
            return true;
        }
    }

    public class NavigationContext { public IDictionary<string, string> QueryString { get; internal set; } }

    public class NavigationEventArgs : EventArgs
    {
        public Uri Uri { get; internal set; }
        public object Content { get; internal set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Uri Uri { get; internal set; }
        public Exception Exception { get; internal set; }
        public bool Handled { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        /// <summary>
        /// Only stored here; on the phone, setting Disabled keeps the screen from locking while the
        /// user is idle.
        /// </summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        /// <summary>
        /// Activated and Deactivated are never raised here, while the phone raises them when the
        /// app goes to the background and comes back; only Launching and Closing are raised,
        /// through Lanzar and Cerrar.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void Lanzar() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void Cerrar() => Closing?.Invoke(this, new ClosingEventArgs());
    }
}

namespace Microsoft.Phone.Tasks
{
    // Prints the address that the phone's browser would open.
    public class WebBrowserTask
    {
        public string URL { get; set; }
        public void Show() => Telefono.Salida.WriteLine("WebBrowserTask: " + URL);
    }
}

namespace System.Net.Http
{
    public static class HttpClientHandlerExtensions
    {
        // .NET's HttpClientHandler sends chunked requests.
        public static bool SupportsTransferEncodingChunked(this HttpClientHandler handler) => true;
    }
}
