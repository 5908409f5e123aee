/*
 * Shows one page of a board's messages, with next/back paging and a page counter. On Loaded it
 * reads the board and subject ids from the query string, then starts two unawaited loads: one
 * finds the board entry for its message total, the other fetches the current slice of messages.
 * Each load ends by redrawing the counter, so the last one to finish sets it. Tapping a message
 * opens the Message page with its ids.
 */
using CampusIXTEVEL.Clases;
using CampusIXTEVEL.Recursos;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CampusIXTEVEL
{
    public partial class Board : PhoneApplicationPage
    {
        static private int _NumMensajes = 10;

        private Messages _mensajes;
        /// <summary>
        /// Zero-based index of the first message shown; the paging handlers move it in steps of ten
        /// and keep it at 0 or above.
        /// </summary>
        int _indice;
        /// <summary>
        /// Set by CargarBoard to the entry whose id equals _idBoard; null until then or when
        /// nothing matches, and with duplicate ids the last one wins.
        /// </summary>
        CampusIXTEVEL.Clases.Board _board;
        string _idBoard;
        string _idSubject;

        public Board()
        {
            InitializeComponent();
        }

        void Inicializar()
        {
            InicializarIdioma();

            CargarBoard();
            CargarMensajes();
            // Runs while both loads are still pending, since each async void call returns at its
            // first await.
            lblBoard.Text = AppResources.Board;
        }

        public void InicializarIdioma()
        {
            lblApplication.Text = AppResources.ApplicationTitle;
            lblBoard.Text = AppResources.Loading + " " + AppResources.Inbox;
        }

        /// <summary>
        /// Runs as async void and is not awaited, so the message page can load before _board is set;
        /// the paging is drawn again once it is.
        /// </summary>
        private async void CargarBoard()
        {
            try
            {
                Boards boards = await Procedimientos.GetBoards(Convert.ToInt32(_idSubject));
                foreach (CampusIXTEVEL.Clases.Board board in boards.boards)
                {
                    if (board.id == _idBoard)
                    {
                        _board = board;
                    }
                }
                ActualizaPaginacion();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading inbox: " + ex);
            }

        }
        private async void CargarMensajes()
        {
            try
            {
                // Requests _indice to _indice plus ten, so 10 and 20 for the second page; the
                // result replaces the list's items.
                lbMensajes.ItemsSource = (await Procedimientos.GetBoardMessages(_idSubject, _idBoard, _indice, _indice + _NumMensajes)).messages;
                ActualizaPaginacion();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading inbox messages: " + ex);
            }
        }

        /// <summary>
        /// Does nothing while _board is null, as there is no total to page against.
        /// </summary>
        private void btnNext_Tap(object sender, GestureEventArgs e)
        {
            if (_board == null)
            {
                return;
            }
            _indice = _indice + _NumMensajes;
            // Past the last message the last page stays: with totalMessages 25, from 20 it stays 20.
            if (_indice >= _board.totalMessages)
            {
                _indice = _indice - _NumMensajes;
            }
            CargarMensajes();
        }

        private void btnBack_Tap(object sender, GestureEventArgs e)
        {
            // From the first page this gives -10, which is set back to 0, so the same page
            // reloads.
            _indice = _indice - _NumMensajes;
            if (_indice < 0)
            {
                _indice = 0;
            }
            CargarMensajes();
        }

        private void ActualizaPaginacion()
        {
            if (this._board != null)
            {
                // Integer division rounding up. 25 messages give 3 pages, an exact 20 gives 2, none gives 1.
                long numPags = (_board.totalMessages - 1) / _NumMensajes + 1;
                long pagActual = _indice / _NumMensajes + 1;
                // Total pages comes first: _indice 10 with 25 messages shows 3/2.
                tbPaginacion.Text = numPags + "/" + pagActual;
            }
            else
            {
                tbPaginacion.Text = string.Empty;
            }
        }

        private void StackPanel_Tap(object sender, GestureEventArgs e)
        {
        }

        private void Button_Tap(object sender, GestureEventArgs e)
        {
            // Each row's button carries that row's MessageMapping as its DataContext, which
            // supplies the message id.
            MessageMapping message = (MessageMapping)((Button)sender).DataContext;
            NavigationService.Navigate(new Uri("/Message.xaml?idMessage=" + message.id + "&tipoMensaje=Board" + "&idSubject=" + _idSubject + "&idBoard=" + _idBoard, UriKind.Relative));
        }

        private void PhoneApplicationPage_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Only idBoard is checked; idSubject is read along with it, and without idBoard both
            // stay null.
            if (NavigationContext.QueryString.ContainsKey("idBoard"))
            {
                _idBoard = NavigationContext.QueryString["idBoard"];
                _idSubject = NavigationContext.QueryString["idSubject"];
            }
            Inicializar();
        }
    }
}
