using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using CampusIXTEVEL.Clases;
using CampusIXTEVEL.Recursos;

namespace CampusIXTEVEL
{
    /// <summary>
    /// Página de inicio: inicio de sesión, lista de asignaturas, calendario de eventos y acceso al correo.
    /// </summary>
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();
            InicializarIdioma();
        }

        private void InicializarIdioma()
        {
            lblApp.Text = AppResources.ApplicationTitle;
            lblUsuario.Text = AppResources.User;
            lblClave.Text = AppResources.Password;
            btnEntrar.Content = AppResources.SignIn;
            panitemAsignaturas.Header = AppResources.Subjects;
            panitemEventos.Header = AppResources.Events;
            panitemCorreo.Header = AppResources.Mail;
            btnBandeja.Content = AppResources.Inbox;
            btnRedactar.Content = AppResources.Compose;
        }

        /// <summary>
        /// Sin token no se carga nada; con token la concesión pasa a ser la actual.
        /// </summary>
        private async void btnEntrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Licencia licencia = await Procedimientos.GetLicencia(txtUsuario.Text.Trim(), txtClave.Password);
                if (String.IsNullOrEmpty(licencia.access_token))
                {
                    MessageBox.Show(AppResources.LoginError);
                    return;
                }
                LicenciaActual.Licencia = licencia;
                CargarAsignaturas();
                CargarEventos();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error signing in: " + ex.Message);
            }
        }

        private async void CargarAsignaturas()
        {
            lbAsignaturas.ItemsSource = (await Procedimientos.GetClasses()).classrooms;
        }

        /// <summary>
        /// Marca el día de inicio de cada evento tal como está escrito, sin pasarlo a la zona horaria local.
        /// </summary>
        private async void CargarEventos()
        {
            Eventos eventos = await Procedimientos.GetEventos();
            calEventos.ColorConverter = new Clases.ColorConverter
            {
                Dates = eventos.events.Select(ev => DateTimeOffset.Parse(ev.start, CultureInfo.InvariantCulture).Date).ToList()
            };
        }

        private void lbAsignaturas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbAsignaturas.SelectedIndex < 0)
            {
                return;
            }
            Classroom asignatura = (Classroom)lbAsignaturas.SelectedItem;
            NavigationService.Navigate(new Uri("/Asignatura.xaml?idSubject=" + asignatura.id, UriKind.Relative));
            // Al volver, la misma asignatura se puede elegir de nuevo.
            lbAsignaturas.SelectedIndex = -1;
        }

        private void btnBandeja_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Inbox.xaml", UriKind.Relative));
        }

        private void btnRedactar_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Compose.xaml", UriKind.Relative));
        }
    }
}
