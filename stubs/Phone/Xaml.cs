// Stand-in for the Windows Phone runtime's XAML loading (see README.md): creates the elements of an embedded
// XAML file, sets their plain text attributes and {Binding name} from the DataContext, and joins their events
// to the page's or app's methods. Styles, StaticResource, attached properties and row and column
// definitions are left out.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static XElement Leer(Assembly ensamblado, string nombre)
        {
            using (var flujo = ensamblado.GetManifestResourceStream(nombre))
                return flujo == null ? null : XElement.Load(flujo);
        }

        internal static void Cargar(object componente, Uri uri)
        {
            var texto = uri.OriginalString;
            var raiz = Leer(componente.GetType().Assembly, texto.Substring(texto.IndexOf(";component/") + 11));
            Rellenar(componente, raiz, componente, componente as FrameworkElement);
        }

        // The page class that the XAML file's x:Class names, or null where there is no such file.
        internal static Type Clase(Assembly ensamblado, string nombre)
        {
            var raiz = Leer(ensamblado, nombre);
            return raiz == null ? null : ensamblado.GetType((string)raiz.Attribute(X + "Class"));
        }

        internal static FrameworkElement Fila(DataTemplate plantilla, object elemento, ListBox lista) =>
            Crear(plantilla.Contenido, lista, plantilla.Raiz, null, elemento);

        // The texts of a row's text blocks, in order.
        internal static IEnumerable<string> Textos(FrameworkElement elemento) =>
            (elemento is TextBlock bloque && bloque.Text != "" ? new[] { bloque.Text } : new string[0]).Concat(elemento.Hijos.SelectMany(Textos));

        private static FrameworkElement Crear(XElement x, FrameworkElement padre, object raiz, FrameworkElement ambito, object contexto = null)
        {
            var elemento = (FrameworkElement)Activator.CreateInstance(Tipo(x.Name, raiz));
            elemento.Padre = padre;
            if (contexto != null) elemento.DataContext = contexto;
            else padre.Hijos.Add(elemento);
            if (padre is ContentControl contenedor && contexto == null) contenedor.Content = elemento;
            Rellenar(elemento, x, raiz, ambito);
            return elemento;
        }

        private static Type Tipo(XName nombre, object raiz)
        {
            var espacios = nombre.NamespaceName.StartsWith("clr-namespace:")
                ? new[] { nombre.NamespaceName.Substring(14).Split(';')[0] } : new[] { "System.Windows.Controls", "System.Windows" };
            foreach (var espacio in espacios)
                foreach (var ensamblado in new[] { typeof(Xaml).Assembly, raiz.GetType().Assembly })
                    if (ensamblado.GetType(espacio + "." + nombre.LocalName) is Type tipo) return tipo;
            // The Windows Phone XAML parser throws XamlParseException for an unknown element; this
            // stub throws InvalidOperationException.
            throw new InvalidOperationException("Unknown XAML element " + nombre);
        }

        private static void Rellenar(object objeto, XElement x, object raiz, FrameworkElement ambito)
        {
            var tipo = objeto.GetType();
            foreach (var atributo in x.Attributes())
            {
                var nombre = atributo.Name.LocalName;
                var valor = atributo.Value;
                if (atributo.Name == X + "Name")
                {
                    ((FrameworkElement)objeto).Name = valor;
                    ambito?.Nombrados.Add((FrameworkElement)objeto);
                }
                if (atributo.IsNamespaceDeclaration || atributo.Name.Namespace != XNamespace.None || nombre.Contains('.')) continue;
                if (tipo.GetEvent(nombre) is EventInfo evento)
                {
                    var metodo = raiz.GetType().GetMethod(valor, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    evento.AddEventHandler(objeto, Delegate.CreateDelegate(evento.EventHandlerType, raiz, metodo));
                    continue;
                }
                var propiedad = tipo.GetProperty(nombre);
                // Only string and object properties are set here, whereas the Windows Phone parser
                // also converts attribute text to numbers, enums and brushes.
                if (propiedad == null || !propiedad.CanWrite || (propiedad.PropertyType != typeof(string) && propiedad.PropertyType != typeof(object))) continue;
                if (valor.StartsWith("{Binding "))
                {
                    var dato = ((FrameworkElement)objeto).DataContext;
                    // The binding is read once at load, unlike Silverlight's, which follows later
                    // DataContext changes.
                    propiedad.SetValue(objeto, dato?.GetType().GetProperty(valor.Substring(9).TrimEnd('}').Trim())?.GetValue(dato)?.ToString());
                }
                else if (!valor.StartsWith("{")) propiedad.SetValue(objeto, valor);
            }
            foreach (var hijo in x.Elements())
            {
                var nombre = hijo.Name.LocalName;
                if (nombre.EndsWith(".ItemTemplate"))
                    ((ListBox)objeto).ItemTemplate = new DataTemplate { Contenido = hijo.Elements().First().Elements().First(), Raiz = raiz };
                else if (nombre.EndsWith(".ApplicationLifetimeObjects"))
                    foreach (var servicio in hijo.Elements())
                    {
                        var objetoServicio = Activator.CreateInstance(Tipo(servicio.Name, raiz));
                        Rellenar(objetoServicio, servicio, raiz, null);
                        ((Application)objeto).ApplicationLifetimeObjects.Add(objetoServicio);
                    }
                else if (!nombre.Contains('.')) Crear(hijo, (FrameworkElement)objeto, raiz, ambito);
            }
        }
    }
}
