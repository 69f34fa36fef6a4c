/*
 * A calculator popup for WPF. Clicks on the digit grid build a number in txtResultado, and each
 * operator click stores the shown value and its operator in the Operando and Operador arrays. "="
 * folds them left to right, publishes the total in App.SessionTotalOperacion, sets the dialog
 * result to "Aceptar" and runs btnCerrar's command. Typed characters and the Delete key become
 * clicks on the same buttons. Digit presses under 30 ms apart set seUsoLector, which makes the
 * next operator clear the display instead of acting. A weight can be loaded through clsBascula or
 * through the control's own serial port, whose reply arrives asynchronously.
 */
using PelviVan.controllers;
using System;
using System.IO.Ports;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucCalculadora.xaml
    /// </summary>
    public partial class ucCalculadora : UserControl
    {
        /// <summary>
        /// Serial connection opened by obtenerPeso and later read and closed by
        /// bascula_DataReceived.
        /// </summary>
        SerialPort bascula = new SerialPort();
        /// <summary>
        /// Last weight reading, written by both weight paths before it is copied into the display;
        /// the serial handler writes it off the UI thread.
        /// </summary>
        string peso;
        /// <summary>
        /// When true, the next digit or point replaces the display instead of appending; set after
        /// each stored operator and after every "=" attempt.
        /// </summary>
        private bool limpiarPantalla = false;
        /// <summary>
        /// Parallel arrays indexed from 1, with slot 0 unused; Operador[i] combines the running
        /// total with Operando[i + 1].
        /// </summary>
        private double[] Operando = new double[10];
        private string[] Operador = new string[10];
        /// <summary>
        /// Count of stored operands, incremented before each store, so the first operand lands at
        /// index 1 and at most nine fit in the ten-slot arrays.
        /// </summary>
        private int NoOperacion = 0;
        /// <summary>
        /// Time of the previous digit-grid press; holds the default DateTime until the first press.
        /// </summary>
        private DateTime TiempoUltimoPresionado;
        /// <summary>
        /// True when the latest digit-grid press came less than 30 ms after the one before;
        /// gridOperadores_Click treats that as scanner input.
        /// </summary>
        private bool seUsoLector = false;



        public ucCalculadora(string CodigoArticulo)
        {
            InitializeComponent();
            
            // The dialog result stays "Cancelar" unless "=" completes and switches it to
            // "Aceptar".
            App.SessionBotonDialogo = "Cancelar";

        }

        private void gridDigitos_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                this.seUsoLector = false;
                // Skips the timing check on the first press, while the field still holds the
                // default DateTime.
                if (TiempoUltimoPresionado > new System.DateTime())
                {
                    // Example: presses at 10.000 s and 10.020 s are 20 ms apart, so the flag is
                    // set; a gap of 30 ms or more leaves it false.
                    if (DateTime.Now.Subtract(TiempoUltimoPresionado).TotalMilliseconds < 30)
                        this.seUsoLector = true;                                           
                }

                // traer la informacion del boton que se usó
                Button btn = (Button)e.OriginalSource;

                // determinar si es digito o punto
                int digito = 0;
                bool esDigito = false;

                // Tag must be non-null; a Tag that parses as an integer is a digit, and anything
                // else is compared with ".".
                esDigito = int.TryParse(btn.Tag.ToString(), out digito);

                if (esDigito)
                {
                    // si es un digito concatenar al display
                    
                    if (limpiarPantalla == true)
                    {
                        txtResultado.Text = "";
                        limpiarPantalla = false;
                    }

                    txtResultado.Text += btn.Tag.ToString();
                }

                else if (btn.Tag.ToString() == ".")
                {
                    // si es el punto, validar que no haya otro y concatenarlo; after an operator or
                    // = it starts the new operand, like a digit.
                    if (limpiarPantalla == true)
                    {
                        txtResultado.Text = "";
                        limpiarPantalla = false;
                    }
                    // A second point is dropped, and returning here also leaves
                    // TiempoUltimoPresionado unchanged.
                    if (txtResultado.Text.IndexOf(".") >= 0 )
                        return;

                    txtResultado.Text += ".";
                }

                // Reached for digits, for the first point and for tags that are neither.
                this.TiempoUltimoPresionado = DateTime.Now;               
            }
        }

        private void gridOperadores_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                Button btn = (Button)e.OriginalSource;

                // While seUsoLector is set, every operator, "=" included, only clears the display;
                // the flag is recomputed on the next digit press.
                if (btn.Tag.ToString() == "C" || this.seUsoLector)
                {
                    txtResultado.Text = "";
                    // reproducir el sonido de exclamacion
                    // por que no se limpió correctamente con algunos lectores de codigo de barras, al escanear un código, toma como ultimo caracter el boton "C", que se mapea con la tecla suprimir
                    SystemSounds.Exclamation.Play();
                    return;
                }

                // determinar el operador que se uso y validar "="
                if (btn.Tag.ToString() != "=")
                {
                    // An operator with no operand on the display is ignored.
                    if (txtResultado.Text == "") return;
                    // guardar el operador en array y no operador
                    NoOperacion++;
                    // Stores the displayed value with the operator that follows it; the operator
                    // is only applied when "=" folds the arrays.
                    Operando[NoOperacion] = Convert.ToDouble(txtResultado.Text);
                    Operador[NoOperacion] = btn.Tag.ToString();
                    limpiarPantalla = true;
                }
                
                else
                {
                    // operar los elementos de los array segun el # de operación
                    try
                    {
                        // An empty or unparsable display throws here, before NoOperacion changes,
                        // so the catch leaves everything except limpiarPantalla as it was.
                        Double Resultado = Convert.ToDouble(txtResultado.Text);
                        NoOperacion++;
                        Operando[NoOperacion] = Convert.ToDouble(txtResultado.Text);

                        // The fold runs strictly left to right with no precedence: 5 + 3 * 2 =
                        // stores operands 5, 3, 2 with operators +, *, giving (5 + 3) * 2 = 16.
                        Double TotalOpereacion = Operando[1];

                        for (int i=1; i <= NoOperacion; i++)
                        {
                            // The last operand never gets an operator stored at its index, so that
                            // slot is null and matches no case, and Operando[i + 1] is not read
                            // past it.
                            switch ( Operador[i] )
                            {
                                case "+":
                                    TotalOpereacion += Operando[i + 1];
                                    break;

                                case "-":
                                    TotalOpereacion -= Operando[i + 1];
                                    break;

                                case "*":
                                    TotalOpereacion *= Operando[i + 1];
                                    break;

                                case "/":
                                    // A zero divisor skips the step, so 8 / 0 = leaves the total
                                    // at 8.
                                    if (Operando[i+1] != 0)
                                    {
                                        TotalOpereacion /= Operando[i + 1];
                                    }
                                    break;
                            }
                        }

                        txtResultado.Text = TotalOpereacion.ToString();
                        
                        // The result and the dialog result are both set before the close button's
                        // command runs.
                        App.SessionTotalOperacion = TotalOpereacion.ToString();
                        App.SessionBotonDialogo = "Aceptar";
                        btnCerrar.Command.Execute(null);



                    }
                    catch // cualquier error no hacer nada
                    {

                    }
                    finally // siempre limpiar el display para una nueva captura
                    {
                        limpiarPantalla = true;
                    }

                    
                }          
                
            }
        }

        /// <summary>
        /// Maps typed characters to clicks on the matching buttons; the raised Click bubbles to the
        /// grid handlers with that button as OriginalSource, so keyboard and mouse share one path.
        /// Other characters are ignored.
        /// </summary>
        private void Calculadora_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            switch (e.Text)
            {
                case "1":
                    this.btn1.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "2":
                    this.btn2.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "3":
                    this.btn3.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "4":
                    this.btn4.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "5":
                    this.btn5.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "6":
                    this.btn6.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "7":
                    this.btn7.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "8":
                    this.btn8.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "9":
                    this.btn9.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "0":
                    this.btn0.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case ".":
                    this.btnPunto.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "C":
                case "c":
                    this.btnC.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "+":
                    this.btnSumar.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "-":
                    this.btnRestar.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "*":
                    this.btnMultiplicar.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "/":
                    this.btnDividir.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case "=":
                    this.btnIgual.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
            }
        }

        private void Calculadora_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // a veces no detecta la "c" como text input y se puso esta opción extra
                this.btnC.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnBascula_Click(object sender, RoutedEventArgs e)
        {
            // No weight is read until a scale port has been chosen for the session.
            if(App.SessionBasculaPort == null)
            {
                MessageBox.Show("Seleccione la bascula a utlizar.");
            }
            else
            {
                clsBascula obtenerPeso = new clsBascula();
                // The weight is read through clsBascula, not through this control's own bascula
                // port.
                peso = obtenerPeso.obtenerPeso();
                try
                {
                    txtResultado.Text = peso;
                }
                catch
                {
                    txtResultado.Text = "0";
                }
            }
        }

        /// <summary>
        /// Opens the port and sends the request; the reply arrives later through
        /// bascula_DataReceived, which fills the display, so nothing is returned here.
        /// </summary>
        public void obtenerPeso()
        {
            bascula.DataReceived += new SerialDataReceivedEventHandler(bascula_DataReceived);
            try
            {
                bascula.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al abrir la bascula." + ex.Message);
            }
            if (bascula.IsOpen)
            {
                // WriteLine appends the port's NewLine after the text given.
                bascula.WriteLine("P\r\n");
            }
            else
            {
                MessageBox.Show("Revice que la bascula este bien conectada y encendida.");
            }
        }

        /// <summary>
        /// SerialPort raises this event on a worker thread, so the display is updated through the
        /// dispatcher rather than directly.
        /// </summary>
        private void bascula_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (bascula.IsOpen)
            {
                peso = bascula.ReadExisting();
                // An empty read shows "0" and keeps the port open; a non-empty one strips "kg\r"
                // and closes the port, so later events see it closed and are ignored.
                if (peso == "")
                    peso = "0";
                else
                {
                    peso = peso.Replace("kg\r", "");
                    bascula.Close();
                }

                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() => txtResultado.Text = peso));
            }
        }
    }
}
