/*
 * Shows one subject: when the page loads, it reads the idSubject query value and fetches that
 * classroom through Procedimientos.GetClassroom. The Classroom setter fills the labels and the
 * assignment list, then starts four separate async loads for boards, materials, people and
 * resources. Each load assigns its own property, and that property's setter binds the matching
 * ListBox. Choosing a material asks the user to confirm and then opens its url in the browser,
 * while choosing a board navigates to Board.xaml with the subject and board ids.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using CampusIXTEVEL.Clases;
using System.Net.Http;
using Newtonsoft.Json;
using RestSharp;
using CampusIXTEVEL.Recursos;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;

namespace CampusIXTEVEL
{
    public partial class Asignatura : PhoneApplicationPage
    {
        /// <summary>
        /// Raw idSubject text from the query string; it is passed to GetClassroom and reused when
        /// navigating to a board.
        /// </summary>
        private string _id;

        /// <summary>
        /// Backing fields; assign through the properties below, since their setters also rebind the
        /// lists.
        /// </summary>
        private Clases.Classroom _classroom;
        private Clases.Boards _boards;
        private Clases.Materials _materials;
        private Clases.ResourcesMapping _resources;
        private Clases.People _users;

        #region Propiedades
        //Lista de personas de la asignatura
        public ListBox LbPeople
        {
            get { return lbPeople; }
            set { lbPeople = value; }
        }
        //Lista de foros de la asignatura
        public Clases.Boards Boards
        {
            get { return _boards; }
            set
            {
                _boards = value;
                // The value must not be null here, because its list is read at once to set
                // ItemsSource.
                lbBoards.ItemsSource = _boards.boards;
            }
        }
        //Lista de materiales de la asignatura
        public Clases.Materials Materials
        {
            get { return _materials; }
            set
            {
                _materials = value;
                lbMaterials.ItemsSource = _materials.materials;
            }
        }
        //Lista de recursos de la asignatura
        public Clases.ResourcesMapping Resources
        {
            get { return _resources; }
            set
            {
                _resources = value;
                lbResources.ItemsSource = _resources.resources;
            }
        }
        //Lista de personas de la asignatura
        public Clases.People People
        {
            get { return _users; }
            set
            {
                _users = value;
                lbPeople.ItemsSource = _users.users;
            }
        }
        //Asignatura actual
        public Clases.Classroom Classroom
        {
            get { return _classroom; }
            set
            {
                _classroom = value;
                // A null classroom shows "Null" in both subject labels and leaves the code label
                // and every list as they were.
                if (value != null)
                {
                    lblSubject.Text = _classroom.shortTitle;
                    lblSubjectLong.Text = _classroom.title;
                    lblCode.Text = _classroom.code;

                    lbAssignaments.ItemsSource = _classroom.assignments;

                    //Carga los componentes
                    int idClassroom;
                    // The four loads start only when the id parses as an int, so "12" loads all
                    // four and "abc" loads none. They are not awaited, so they may finish in any
                    // order, and each one sets only its own property.
                    if (int.TryParse(_classroom.id, out idClassroom))
                    {
                        CargaBoards(idClassroom);
                        CargaMaterials(idClassroom);
                        CargaPeople(idClassroom);
                        CargaResources(idClassroom);
                    }
                }
                else
                {
                    lblSubject.Text = "Null";
                    lblSubjectLong.Text = "Null";
                }
            }
        }
        #endregion
        public Asignatura()
        {
            InitializeComponent();
            // Sets the localized titles first; the Classroom setter later overwrites lblSubject
            // with the short title.
            CargarInterfaz();
        }

        //Carga el lenguaje de la interfaz
        private void CargarInterfaz()
        {
            lblApp.Text = CampusIXTEVEL.Recursos.AppResources.ApplicationTitle;
            lblSubject.Text = CampusIXTEVEL.Recursos.AppResources.Subject;

            lblTitleSubject.Text = CampusIXTEVEL.Recursos.AppResources.Subject;
            lblTitleCode.Text = CampusIXTEVEL.Recursos.AppResources.Code;
            panitemAssignaments.Header = CampusIXTEVEL.Recursos.AppResources.Assignaments;
            panitemBoards.Header = CampusIXTEVEL.Recursos.AppResources.Boards;

        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Started without await by the Classroom setter; the list is bound only when the fetch
        /// completes.
        /// </summary>
        private async void CargaBoards(int idAsignatura)
        {

            Boards = await Clases.Procedimientos.GetBoards(idAsignatura);
        }

        private async void CargaPeople(int idAsignatura)
        {
            People = await Clases.Procedimientos.GetPeople(idAsignatura);
        }

        private async void CargaMaterials(int idAsignatura)
        {
            Materials = await Clases.Procedimientos.GetMaterials(idAsignatura);
        }

        private async void CargaResources(int idAsignatura)
        {

            Resources = await Clases.Procedimientos.GetResources(idAsignatura);
        }

        private async void CargaAsignatura()
        {
            Classroom = await Clases.Procedimientos.GetClassroom(_id);
        }

        /// <summary>
        /// Without an idSubject key nothing is fetched, and the page keeps the labels set by
        /// CargarInterfaz.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (NavigationContext.QueryString.ContainsKey("idSubject"))
            {
                _id = NavigationContext.QueryString["idSubject"];
                CargaAsignatura();
            }
        }

        private void lbAssignaments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void lbMaterials_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 below raises this handler again, and this early return
            // ends that second pass.
            if (lbMaterials.SelectedIndex < 0)
            {
                return;
            }
            else
            {
                // The user confirms before the link leaves the app; the selection is cleared
                // afterwards, so the same item can be chosen again.
                MessageBoxResult result =  MessageBox.Show(CampusIXTEVEL.Recursos.AppResources.DoYouWantOpen + " " + 
                    _materials.materials[lbMaterials.SelectedIndex].url + "?",string.Empty,MessageBoxButton.OKCancel);

                // On Cancel the selection is cleared so the same material can be chosen again.
                if (result.Equals(MessageBoxResult.Cancel))
                {
                    lbMaterials.SelectedIndex = -1;
                    return;
                }

                // WebBrowserTask hands the url to the phone's browser, outside the app.
                WebBrowserTask webBrowserTask = new WebBrowserTask();

                webBrowserTask.URL = _materials.materials[lbMaterials.SelectedIndex].url;
                webBrowserTask.Show();
                lbMaterials.SelectedIndex = -1;
            }

        }

        private void lbBoards_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbBoards.SelectedIndex < 0)
            {
                return;
            }
            else
            {
                // SelectedItem is the Board bound from Boards.boards; its id and the stored _id
                // form the query for Board.xaml, for example idSubject=12&idBoard=5.
                Clases.Board board = (Clases.Board)lbBoards.SelectedItem;
                NavigationService.Navigate(new Uri("/Board.xaml?idSubject=" + _id + "&idBoard=" + board.id, UriKind.Relative));
            }
        }

    }
}
