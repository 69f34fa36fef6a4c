// Stand-in for the MaterialDesign in XAML toolkit (MaterialDesignThemes.Wpf), which no registry
// here serves: a small working replacement of the controls, the markup extension and the two
// styles that PelviVan's XAML and code use. Written from PelviVan's callers only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    /// <summary>
    /// Carries no Session, unlike the toolkit's arguments, so closing handlers can only read
    /// Parameter and cancel.
    /// </summary>
    public class DialogClosingEventArgs : EventArgs
    {
        public DialogClosingEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
        public bool IsCancelled { get; private set; }
        public void Cancel() { IsCancelled = true; }
    }

    /// <summary>
    /// Shows a dialog over its content. Show(content, identifier) completes with the parameter
    /// given to CloseDialogCommand.
    /// </summary>
    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand("CloseDialog", typeof(DialogHost));
        static readonly List<DialogHost> Cargados = new List<DialogHost>();

        public static readonly DependencyProperty IdentifierProperty =
            DependencyProperty.Register(nameof(Identifier), typeof(object), typeof(DialogHost));
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost));
        public static readonly DependencyProperty DialogContentProperty =
            DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost));

        TaskCompletionSource<object> resultado;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
            // A close with no target in a dialog (focus outside it) closes the newest open dialog.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(CloseDialogCommand,
                (s, e) => Cargados.LastOrDefault(h => h.IsOpen)?.Cerrar(e.Parameter),
                (s, e) => e.CanExecute = Cargados.Any(h => h.IsOpen)));
        }

        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (s, e) => Cerrar(e.Parameter), (s, e) => e.CanExecute = IsOpen));
            Loaded += (s, e) => { if (!Cargados.Contains(this)) Cargados.Add(this); };
            Unloaded += (s, e) => Cargados.Remove(this);
        }

        public object Identifier { get => GetValue(IdentifierProperty); set => SetValue(IdentifierProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public object DialogContent { get => GetValue(DialogContentProperty); set => SetValue(DialogContentProperty, value); }

        public event DialogClosingEventHandler DialogClosing;

        public static Task<object> Show(object content, object dialogIdentifier)
        {
            DialogHost host = Cargados.LastOrDefault(h => Equals(h.Identifier, dialogIdentifier));
            if (host == null)
                throw new InvalidOperationException("No hay un DialogHost cargado con el identificador " + dialogIdentifier);
            return host.Mostrar(content);
        }

        internal Task<object> Mostrar(object content)
        {
            if (IsOpen)
                throw new InvalidOperationException("El DialogHost ya está abierto.");
            resultado = new TaskCompletionSource<object>();
            DialogContent = content;
            IsOpen = true;
            return resultado.Task;
        }

        void Cerrar(object parametro)
        {
            DialogClosingEventArgs args = new DialogClosingEventArgs(parametro);
            DialogClosing?.Invoke(this, args);
            if (args.IsCancelled) return;
            IsOpen = false;
            DialogContent = null;
            resultado.TrySetResult(parametro);
        }
    }

    public static class DialogHostEx
    {
        /// <summary>
        /// Shows the content in the nearest DialogHost above the element; called with a window,
        /// in the first DialogHost inside it.
        /// </summary>
        public static Task<object> ShowDialog(this DependencyObject childDependencyObject, object content)
        {
            DependencyObject actual = childDependencyObject is Window ventana ? Dentro(ventana) : childDependencyObject;
            while (actual != null && !(actual is DialogHost))
                actual = (actual is Visual ? VisualTreeHelper.GetParent(actual) : null) ?? LogicalTreeHelper.GetParent(actual);
            if (actual == null)
                throw new InvalidOperationException("El elemento no está dentro de un DialogHost.");
            return ((DialogHost)actual).Mostrar(content);
        }

        /// <summary>The first DialogHost in the element's visual tree, searched breadth first.</summary>
        static DialogHost Dentro(DependencyObject elemento)
        {
            Queue<DependencyObject> pendientes = new Queue<DependencyObject>(new[] { elemento });
            while (pendientes.Count > 0)
            {
                DependencyObject actual = pendientes.Dequeue();
                if (actual is DialogHost host) return host;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(actual); i++)
                    pendientes.Enqueue(VisualTreeHelper.GetChild(actual, i));
            }
            return null;
        }
    }

    public interface ISnackbarMessageQueue
    {
        void Enqueue(object content);
    }

    /// <summary>Messages shown one after another, each for Duracion.</summary>
    public class SnackbarMessageQueue : ISnackbarMessageQueue
    {
        readonly Queue<object> pendientes = new Queue<object>();
        readonly DispatcherTimer reloj;

        public SnackbarMessageQueue() : this(TimeSpan.FromSeconds(3)) { }

        public SnackbarMessageQueue(TimeSpan Duracion)
        {
            reloj = new DispatcherTimer { Interval = Duracion };
            reloj.Tick += (s, e) => Siguiente();
        }

        public object Actual { get; private set; }
        public event EventHandler ActualCambiado;

        public void Enqueue(object content)
        {
            pendientes.Enqueue(content);
            if (!reloj.IsEnabled) Siguiente();
        }

        void Siguiente()
        {
            reloj.Stop();
            Actual = pendientes.Count > 0 ? pendientes.Dequeue() : null;
            if (Actual != null) reloj.Start();
            ActualCambiado?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => new SnackbarMessageQueue();
    }

    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty MessageQueueProperty =
            DependencyProperty.Register(nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
                new PropertyMetadata(null, (d, e) => ((Snackbar)d).CambiarCola((SnackbarMessageQueue)e.OldValue, (SnackbarMessageQueue)e.NewValue)));

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public Snackbar() { Visibility = Visibility.Collapsed; }

        public SnackbarMessageQueue MessageQueue { get => (SnackbarMessageQueue)GetValue(MessageQueueProperty); set => SetValue(MessageQueueProperty, value); }

        void CambiarCola(SnackbarMessageQueue anterior, SnackbarMessageQueue nueva)
        {
            if (anterior != null) anterior.ActualCambiado -= Mostrar;
            if (nueva != null) nueva.ActualCambiado += Mostrar;
        }

        void Mostrar(object sender, EventArgs e)
        {
            // The queued object becomes Content as it is, and the control collapses when no
            // message is current; the toolkit's Snackbar instead wraps content in a
            // SnackbarMessage and shows it through IsActive.
            Content = MessageQueue?.Actual;
            Visibility = Content == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    /// <summary>
    /// Only the icons named here; the toolkit's enum holds far more kinds, so any other name fails
    /// to parse in XAML.
    /// </summary>
    public enum PackIconKind
    {
        AccessDeniedVariant, AccountMultiple, Alert, CancelCircleOutline, Cart, CashMultiple, CheckboxMarkedCircle,
        CheckCircle, ChevronLeft, ChevronRight, Close, CloseCircle, Delete, FileDocument, Fingerprint, FingerprintOff,
        FingerprintScan, Lock, LockOpen, Magnify, PackageVariant, PageFirst, PageLast, Pencil, Settings, Sync,
        TruckDelivery, Usb, UserCheck
    }

    /// <summary>Shows the icon's name: the toolkit's icon drawings are not available here.</summary>
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon));

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIconKind Kind { get => (PackIconKind)GetValue(KindProperty); set => SetValue(KindProperty, value); }
    }

    public enum ColorZoneMode { Standard, PrimaryLight, PrimaryMid, PrimaryDark, Accent, Light, Dark }

    public class ColorZone : ContentControl
    {
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(nameof(Mode), typeof(ColorZoneMode), typeof(ColorZone));

        static ColorZone()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorZone), new FrameworkPropertyMetadata(typeof(ColorZone)));
        }

        public ColorZoneMode Mode { get => (ColorZoneMode)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }
    }

    /// <summary>
    /// Only the left drawer exists here; the toolkit's DrawerHost also has right, top and bottom
    /// drawers.
    /// </summary>
    public class DrawerHost : ContentControl
    {
        public static readonly DependencyProperty IsLeftDrawerOpenProperty =
            DependencyProperty.Register(nameof(IsLeftDrawerOpen), typeof(bool), typeof(DrawerHost));
        public static readonly DependencyProperty LeftDrawerContentProperty =
            DependencyProperty.Register(nameof(LeftDrawerContent), typeof(object), typeof(DrawerHost));

        static DrawerHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(typeof(DrawerHost)));
        }

        public bool IsLeftDrawerOpen { get => (bool)GetValue(IsLeftDrawerOpenProperty); set => SetValue(IsLeftDrawerOpenProperty, value); }
        public object LeftDrawerContent { get => GetValue(LeftDrawerContentProperty); set => SetValue(LeftDrawerContentProperty, value); }
    }

    /// <summary>
    /// Two of the toolkit's placements; its enum also has centred, top, left and right ones.
    /// </summary>
    public enum PopupBoxPlacementMode { BottomAndAlignLeftEdges, BottomAndAlignRightEdges }

    /// <summary>A toggle that opens its content in a popup.</summary>
    public class PopupBox : ContentControl
    {
        public static readonly DependencyProperty ToggleContentProperty =
            DependencyProperty.Register(nameof(ToggleContent), typeof(object), typeof(PopupBox), new PropertyMetadata("⋮"));
        public static readonly DependencyProperty StaysOpenProperty =
            DependencyProperty.Register(nameof(StaysOpen), typeof(bool), typeof(PopupBox));
        public static readonly DependencyProperty PlacementModeProperty =
            DependencyProperty.Register(nameof(PlacementMode), typeof(PopupBoxPlacementMode), typeof(PopupBox));
        public static readonly DependencyProperty IsPopupOpenProperty =
            DependencyProperty.Register(nameof(IsPopupOpen), typeof(bool), typeof(PopupBox),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static PopupBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupBox), new FrameworkPropertyMetadata(typeof(PopupBox)));
        }

        public object ToggleContent { get => GetValue(ToggleContentProperty); set => SetValue(ToggleContentProperty, value); }
        public bool StaysOpen { get => (bool)GetValue(StaysOpenProperty); set => SetValue(StaysOpenProperty, value); }
        public PopupBoxPlacementMode PlacementMode { get => (PopupBoxPlacementMode)GetValue(PlacementModeProperty); set => SetValue(PlacementModeProperty, value); }
        public bool IsPopupOpen { get => (bool)GetValue(IsPopupOpenProperty); set => SetValue(IsPopupOpenProperty, value); }
    }

    /// <summary>A text box for a time of day; SelectedTime follows the text.</summary>
    public class TimePicker : TextBox
    {
        /// <summary>
        /// The toolkit's TimePicker is a Control with a clock popup. Here it is a plain TextBox:
        /// the text is typed and parsed with DateTime.TryParse on each change, and text that does
        /// not parse clears SelectedTime.
        /// </summary>
        public static readonly DependencyProperty SelectedTimeProperty =
            DependencyProperty.Register(nameof(SelectedTime), typeof(DateTime?), typeof(TimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((TimePicker)d).EscribirHora()));
        public static readonly DependencyProperty Is24HoursProperty =
            DependencyProperty.Register(nameof(Is24Hours), typeof(bool), typeof(TimePicker));

        public DateTime? SelectedTime { get => (DateTime?)GetValue(SelectedTimeProperty); set => SetValue(SelectedTimeProperty, value); }
        public bool Is24Hours { get => (bool)GetValue(Is24HoursProperty); set => SetValue(Is24HoursProperty, value); }

        bool escribiendo;

        void EscribirHora()
        {
            if (escribiendo) return;
            escribiendo = true;
            Text = SelectedTime?.ToString(Is24Hours ? "HH:mm" : "h:mm tt") ?? "";
            escribiendo = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (escribiendo) return;
            escribiendo = true;
            SelectedTime = DateTime.TryParse(Text, out DateTime hora) ? hora : (DateTime?)null;
            escribiendo = false;
        }
    }

    /// <summary>The hint is shown as the element's tooltip.</summary>
    public static class HintAssist
    {
        /// <summary>
        /// An element that already has a tooltip shows no hint, and a hint changed after the
        /// tooltip was set is ignored; the toolkit draws the hint inside the control's template
        /// instead.
        /// </summary>
        public static readonly DependencyProperty HintProperty =
            DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist),
                new PropertyMetadata(null, (d, e) => { if (d is FrameworkElement f && f.ToolTip == null) f.ToolTip = e.NewValue; }));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);
    }
}
