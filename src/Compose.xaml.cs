/*
 * Lets the user write a message and post it to the mail messages endpoint. The constructor fills
 * the labels from AppResources and starts loading the current user without awaiting it. The send
 * button checks the trimmed recipient and requires a subject or a body. EnviarMensaje then builds
 * a MessageMapping, serializes it to JSON and posts it with the current licence's access token.
 * The sender comes from the loaded user, which is fetched again if the first load has not
 * finished.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using CampusIXTEVEL.Clases;
using System.Text.RegularExpressions;
using CampusIXTEVEL.Recursos;

namespace CampusIXTEVEL
{
    public partial class Compose : PhoneApplicationPage
    {
        /// <summary>
        /// Set by CargarUsuario and null until that load finishes, which EnviarMensaje checks
        /// before reading email.
        /// </summary>
        User _actualUser;

        public Compose()
        {
            InitializeComponent();
            InicializarIdioma();
            CargarUsuario();
        }
        private void InicializarIdioma()
        {
            lblApplication.Text = AppResources.ApplicationTitle;
            lblTitle.Text = AppResources.Message;
            lblSubject.Text = AppResources.Subject;
            lblTo.Text = AppResources.To;
            lblContent.Text = AppResources.Body;
            txtContent.Text = String.Empty;
            txtSubject.Text = String.Empty;
            txtTo.Text = String.Empty;
            txtContent.Text = String.Empty;
            btnEnviar.Content = AppResources.Send;
        }
        private async void CargarUsuario()
        {
            // The constructor does not await this call, so a send can start before the user is
            // set.
            _actualUser = await Procedimientos.GetUser();
        }


        private void btnEnviar_Click(object sender, RoutedEventArgs e)
        {
            // The address is trimmed for validation and for sending.
            if (!this.IsValidEmail(txtTo.Text.Trim()))
            {
                MessageBox.Show(AppResources.InvalidEmail + " (" + txtTo.Text + ")");
            }
            else if (txtSubject.Text.Trim().Length == 0 && txtContent.Text.Trim().Length == 0)
            {
                // Reached only with a valid address; the send is refused only when both subject
                // and body are blank after trimming, so either one alone is enough.
                MessageBox.Show(AppResources.BodySubjectEmpty);
            }
            else
            {
                EnviarMensaje();
            }
        }
        /// <summary>
        /// Sends from _actualUser.email, loading the user first if it has not loaded yet.
        /// </summary>
        private async void EnviarMensaje()
        {
            MessageMapping message = new MessageMapping();
            message.body = txtContent.Text;
            message.subject = txtSubject.Text;
            message.to = txtTo.Text.Trim();
            if (_actualUser == null)
            {
                _actualUser = await Procedimientos.GetUser();
            }
            message.from = _actualUser.email;
            string jsonMessage = Newtonsoft.Json.JsonConvert.SerializeObject(message);
            // The outcome is only shown in a message box, and the fields keep their text whether
            // the post succeeds or fails.
            bool result = await Procedimientos.Post("/api/v1/mail/messages", LicenciaActual.Licencia.access_token, jsonMessage);
            if (result)
            {
                MessageBox.Show(AppResources.MessageSent);
            }
            else
            {
                MessageBox.Show(AppResources.ErrorSendingMessage);
            }

        }
        /// <summary>
        /// Accepts a quoted or dotted local part, then a bracketed IPv4 literal or a domain ending
        /// in a label of 2 or more letters.
        /// </summary>
        private bool IsValidEmail(string strIn)
        {
            return Regex.IsMatch(strIn, @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z]([-\w]*[0-9a-zA-Z])?\.)+[a-zA-Z]{2,}))$" );
        }

    }
}
