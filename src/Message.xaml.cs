/*
 * Shows one message read-only, chosen by the idMessage query string parameter. On load the page
 * reads idMessage and, when tipoMensaje is present, idBoard and idSubject too. CargaMensaje then
 * fetches a board message when tipoMensaje is Board and a mail message otherwise. Assigning
 * CurrentMessage copies the body, sender, subject and recipient into the text boxes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using CampusIXTEVEL.Clases;
using CampusIXTEVEL.Recursos;

namespace CampusIXTEVEL
{
    public partial class Message : PhoneApplicationPage
    {
        private string _id;
        private MessageMapping _message;
        private string _tipoMensaje;
        private string _idBoard;
        private string _idSubject;


        public MessageMapping CurrentMessage
        {
            get { return _message; }
            // The setter is the only place the text boxes are filled from a message, so assigning
            // _message directly would leave the display empty.
            set
            {
                _message = value;
                txtContent.Text = _message.body;
                txtFrom.Text = _message.from;
                txtSubject.Text = _message.subject;
                txtTo.Text = _message.to;
            }
        }
        public Message()
        {
            InitializeComponent();
            InicializarIdioma();
            
        }


        private void InicializarIdioma()
        {
            lblFrom.Text = AppResources.From;
            lblMyApp.Text = AppResources.ApplicationTitle;
            lblTitle.Text = AppResources.Message;
            lblSubject.Text = AppResources.Subject;
            lblTo.Text = AppResources.To;
            txtContent.Text = String.Empty;
            txtFrom.Text = String.Empty;
            txtSubject.Text = String.Empty;
            txtTo.Text = String.Empty;
            txtContent.Text = String.Empty;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Without idMessage nothing is loaded and the fields stay as empty as
            // InicializarIdioma left them.
            if(NavigationContext.QueryString.ContainsKey("idMessage"))
            {
                _id=NavigationContext.QueryString["idMessage"];
                if (NavigationContext.QueryString.ContainsKey("tipoMensaje"))
                {
                    _tipoMensaje = NavigationContext.QueryString["tipoMensaje"];
                    // idBoard and idSubject are read without a key check, so both must be present
                    // whenever tipoMensaje is given.
                    _idBoard=NavigationContext.QueryString["idBoard"];
                    _idSubject=NavigationContext.QueryString["idSubject"];
                }
                CargaMensaje();
            }
        }
        private async void CargaMensaje()
        {
            // Any other tipoMensaje value, or none at all, loads the message by its id alone.
            if (_tipoMensaje == "Board")
            {
                CurrentMessage = await Procedimientos.GetBoardMessage(_idSubject,_idBoard,_id);
            }
            else
            {
                CurrentMessage = await Procedimientos.GetMessage(_id);
            }
        }
    }

}
