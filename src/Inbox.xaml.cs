using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using CampusIXTEVEL.Clases;
using CampusIXTEVEL.Recursos;

namespace CampusIXTEVEL
{
    public partial class Inbox : PhoneApplicationPage
    {
        /// <summary>
        /// Page size; both the request range and the page display use it.
        /// </summary>
        private static int _NumMensajes = 10;
        private Messages _mensajes;
        private int _indice;
        private InboxMapping _bandejaDeEntrada;

        public Inbox()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Neither load is awaited, so the page count may be computed before the total arrives;
        /// the total's load then draws it again.
        /// </summary>
        private void Inicializar()
        {

            InicializarIdioma();
            CargarBandejaDeEntrada();
            CargarMensajes();
            lblInbox.Text = AppResources.Inbox;
        }
        public void InicializarIdioma()
        {
            lblApplication.Text = AppResources.ApplicationTitle;
            lblInbox.Text = AppResources.Loading + " " + AppResources.Inbox;
        }

        /// <summary>
        /// Fetches the inbox totals used for paging; on failure _bandejaDeEntrada stays null.
        /// </summary>
        private async void CargarBandejaDeEntrada()
        {
            try
            {
                _bandejaDeEntrada = await Procedimientos.GetInbox();
                ActualizaPaginacion();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading inbox: " + ex);
            }
        }
        /// <summary>
        /// Requests messages from _indice to _indice + page size, e.g. index 20 gives 20..30.
        /// </summary>
        private async void CargarMensajes()
        {
            try
            {
                lbMensajes.ItemsSource = (await Procedimientos.GetInbox(_indice, _indice + _NumMensajes)).messages;
                this.ActualizaPaginacion();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading inbox messages: " + ex);
            }
        }

        /// <summary>
        /// Does nothing while the inbox totals have not loaded, because _bandejaDeEntrada is still null.
        /// </summary>
        private void btnNext_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (_bandejaDeEntrada == null)
            {
                return;
            }
            _indice = _indice + _NumMensajes;
            // Past the last message the last page stays; e.g. total 25 at index 20 stays 20.
            if(_indice>=_bandejaDeEntrada.totalMessages)
            {
                _indice = _indice-_NumMensajes;
            }
            CargarMensajes();

        }

        /// <summary>
        /// Clamps at zero, so Back on the first page reloads the same page.
        /// </summary>
        private void btnBack_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            _indice = _indice - _NumMensajes;
            if (_indice < 0)
            {
                _indice = 0;
            }
            CargarMensajes();
        }

        /// <summary>
        /// Pages are (total-1)/size + 1, e.g. 25 messages give 3, 20 give 2 and none 1; an index of 20
        /// gives page 3; the text is written as total/current.
        /// </summary>
        private void ActualizaPaginacion()
        {
            if (_bandejaDeEntrada != null)
            {
                long totalPagina = ((_bandejaDeEntrada.totalMessages-1) / _NumMensajes)+1;
                long paginaActual = (_indice / _NumMensajes)+1;
                tbPaginacion.Text = totalPagina + "/" + paginaActual;
            }
            else
            {
                tbPaginacion.Text = String.Empty;
            }
        }

        private void StackPanel_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            
        }

        /// <summary>
        /// The tapped button's DataContext is the bound message, whose id goes into the query
        /// string.
        /// </summary>
        private void Button_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {

            var btn = (Button)sender;
            var item = (MessageMapping)btn.DataContext;
            NavigationService.Navigate(new Uri("/Message.xaml?idMessage=" + item.id, UriKind.Relative));
        }

        /// <summary>
        /// Loading happens on every Loaded event, so returning to the page refetches from the
        /// current index.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            Inicializar();
        }
    }
}
