using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The app is one process-wide whole (Application.Current, LicenciaActual): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CampusIXTEVEL.Tests
{
    /// <summary>
    /// The stand-in campus server, started for one test on a fresh copy of campus.json.
    /// </summary>
    public sealed class Servidor : IDisposable
    {
        private readonly Process _proceso;

        public Servidor()
        {
            var inicio = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "CampusApi.dll") + "\"");
            inicio.Environment["Logging__LogLevel__Default"] = "Warning";
            _proceso = Process.Start(inicio);
            for (var limite = DateTime.Now.AddSeconds(30); ; Thread.Sleep(100))
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 8080)) return;
                }
                catch (SocketException) when (DateTime.Now < limite) { }
            }
        }

        public void Dispose()
        {
            _proceso.Kill(true);
            _proceso.WaitForExit();
        }
    }

    public static class Telefono
    {
        /// <summary>
        /// Launches the app on the stand-in phone, types the commands and returns each screen and message.
        /// An Action among the commands runs when the phone reads that far.
        /// </summary>
        public static string Arrancar(params object[] comandos)
        {
            var salida = new StringWriter();
            System.Windows.Telefono.Arrancar(() => new App(), new Ordenes(comandos), salida);
            return salida.ToString();
        }

        private sealed class Ordenes : TextReader
        {
            private readonly Queue<object> _ordenes;

            public Ordenes(object[] ordenes) => _ordenes = new Queue<object>(ordenes);

            public override string ReadLine()
            {
                while (_ordenes.Count > 0 && _ordenes.Peek() is Action accion)
                {
                    _ordenes.Dequeue();
                    accion();
                }
                return _ordenes.Count > 0 ? (string)_ordenes.Dequeue() : null;
            }
        }

        public static string[] SesionDeAna = { "type txtUsuario ana", "type txtClave ana2026", "click btnEntrar" };

        public static string UltimaPantalla(string salida) => salida.Substring(salida.LastIndexOf("== "));

        public static string[] Pantallas(string salida) => Regex.Split(salida, "(?m)^(?=== )").Where(p => p != "").ToArray();

        /// <summary>
        /// The rows that a screen shows for a list.
        /// </summary>
        public static string[] Filas(string pantalla, string lista) => pantalla.Split('\n')
            .SkipWhile(l => !l.StartsWith(lista + ":")).Skip(1).TakeWhile(l => l.StartsWith("  [")).Select(l => l.Trim()).ToArray();
    }
}
