// Stand-in for the Windows Phone 8 runtime's System.Windows types (see README.md): the application, the
// elements that the app's XAML holds and the message box, with only the members that CampusIXTEVEL uses.
// Nothing is drawn: Telefono.cs shows each page as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator) => Xaml.Cargar(component, resourceLocator);

        internal bool Controlar(Exception excepcion)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = excepcion };
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class SilverlightHost { public Settings Settings { get; } = new Settings(); }
    /// <summary>
    /// EnableFrameRateCounter is only stored; on the phone, true draws the frame-rate counters over
    /// the app.
    /// </summary>
    public class Settings { public bool EnableFrameRateCounter { get; set; } }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, string.Empty, MessageBoxButton.OK);

        // Prints the text; with OKCancel the user's next line answers it.
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // The caption is dropped, while the phone's message box shows it as a title above the
            // text.
            Telefono.Salida.WriteLine("MessageBox: " + messageBoxText);
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            return Telefono.Entrada.ReadLine()?.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class DependencyObject { }

    public class UIElement : DependencyObject
    {
        public event EventHandler<Input.GestureEventArgs> Tap;
        internal void Tocar() => Tap?.Invoke(this, new Input.GestureEventArgs());
    }

    public class FrameworkElement : UIElement
    {
        private object _dataContext;
        internal FrameworkElement Padre;
        internal readonly List<FrameworkElement> Hijos = new List<FrameworkElement>();
        // The name scope of a page: its named elements in XAML order.
        internal readonly List<FrameworkElement> Nombrados = new List<FrameworkElement>();

        public string Name { get; set; }
        public object DataContext { get => _dataContext ?? Padre?.DataContext; set => _dataContext = value; }
        public event RoutedEventHandler Loaded;

        public object FindName(string name) => Nombrados.FirstOrDefault(e => e.Name == name);
        internal void Cargar() => Loaded?.Invoke(this, new RoutedEventArgs());
        // What the element shows on the screen, or null.
        internal virtual string Texto() => null;
    }

    public class DataTemplate
    {
        internal XElement Contenido;
        internal object Raiz;
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Media
{
    public abstract class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color Green => Color.FromArgb(255, 0, 128, 0);
        public static Color Red => Color.FromArgb(255, 255, 0, 0);
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement { }
    public class ContentControl : Control { public object Content { get; set; } }
    public class ScrollViewer : ContentControl { }
    public class UserControl : Control { }
    public class Panel : FrameworkElement { }
    public class Grid : Panel { }
    public class StackPanel : Panel { }
    public class Border : FrameworkElement { }
    public class Image : FrameworkElement { }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
        internal void Pulsar() => Click?.Invoke(this, new RoutedEventArgs());
        internal override string Texto() => Content as string;
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = string.Empty;
        internal override string Texto() => string.IsNullOrEmpty(Text) ? null : Text;
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = string.Empty;
        internal override string Texto() => Text;
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = string.Empty;
        internal override string Texto() => new string('*', Password.Length);
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ListBox : Control
    {
        private IEnumerable _itemsSource;
        private int _selectedIndex = -1;
        internal List<object> Elementos = new List<object>();
        // One row a item, built from ItemTemplate; null without a template.
        internal List<FrameworkElement> Filas = new List<FrameworkElement>();

        public DataTemplate ItemTemplate { get; set; }
        public event SelectionChangedEventHandler SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                SelectedIndex = -1;
                _itemsSource = value;
                Elementos = value?.Cast<object>().ToList() ?? new List<object>();
                Filas = Elementos.Select(e => ItemTemplate == null ? null : Xaml.Fila(ItemTemplate, e, this)).ToList();
            }
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value == _selectedIndex) return;
                var anterior = SelectedItem;
                _selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                    anterior == null ? new object[0] : new[] { anterior }, SelectedItem == null ? new object[0] : new[] { SelectedItem }));
            }
        }

        public object SelectedItem => _selectedIndex >= 0 && _selectedIndex < Elementos.Count ? Elementos[_selectedIndex] : null;

        internal override string Texto() => string.Concat(Elementos.Select((e, i) => Environment.NewLine + "  [" + i + "] " +
            (Filas[i] == null ? e?.ToString() : string.Join(" | ", Xaml.Textos(Filas[i])))));
    }
}

namespace WPControls
{
    public enum BrushType { Background, Foreground }

    public interface IDateToBrushConverter
    {
        Brush Convert(DateTime dateTime, bool isSelected, Brush defaultValue, BrushType brushType);
    }

    // The month of SelectedDate; each day's background comes from ColorConverter: the selected day shows
    // as [d], a day whose background differs from the default as *d.
    public class Calendar : Control
    {
        private static readonly Brush Fondo = new SolidColorBrush(new Color());
        public IDateToBrushConverter ColorConverter { get; set; }
        public DateTime SelectedDate { get; set; } = DateTime.Today;

        internal override string Texto()
        {
            var dias = Enumerable.Range(1, DateTime.DaysInMonth(SelectedDate.Year, SelectedDate.Month)).Select(d =>
            {
                var dia = new DateTime(SelectedDate.Year, SelectedDate.Month, d);
                bool seleccionado = dia == SelectedDate.Date;
                var fondo = ColorConverter?.Convert(dia, seleccionado, Fondo, BrushType.Background) ?? Fondo;
                return seleccionado ? "[" + d + "]" : fondo != Fondo ? "*" + d : null;
            });
            return SelectedDate.ToString("MMMM yyyy") + " " + string.Join(" ", dias.Where(d => d != null));
        }
    }
}
