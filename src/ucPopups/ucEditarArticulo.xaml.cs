/*
 * Edits one sale line. The constructor loads the row's description, quantity, price, discount and
 * code, reads the current user's lower and upper price-limit columns, and fills the price combo
 * with the article's prices that fall inside those limits. Aceptar checks the typed price against
 * the same limits and stores the four texts in a static list that obtenerArticulo returns, while
 * button_close empties that list. Price and discount start read-only without permission, and
 * double-clicking either one requests authorization in a nested dialog on the
 * "EditarArticuloDialog" host. The scale button fills the quantity from the scale and falls back
 * to a calculator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using System.Windows.Media.Effects;
using MaterialDesignThemes.Wpf;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucEditarArticulo.xaml
    /// </summary>
    public partial class ucEditarArticulo : UserControl
    {
        /// <summary>
        /// This is static, so the caller can read the result after the dialog closes. The
        /// constructor resets it, and it stays empty unless Aceptar succeeds.
        /// </summary>
        private static List<string> _data;
        private PelviVan.clsSelvenix.clsAccesoDatos ad;
        private DataTable Articulos;
        private DataTable Limites;
        private string codigo = "";

        /// <summary>
        /// These hold column names of the Articulos table, not amounts, because they index
        /// Articulos.Rows[0]. An empty value means the user has no limit on that side.
        /// </summary>
        private string LimiteInferior = "";
        private string LimiteSuperior = "";

        /// <summary>
        /// FillComboBox sets these when the matching limit is empty, and Aceptar then skips that
        /// bound.
        /// </summary>
        private bool flagInferior = false;
        private bool flagSuperior = false;

        clsSelvenix.clsWpfModelo WM = new clsSelvenix.clsWpfModelo();

        public ucEditarArticulo(DataRowView row)
        {
            // Price parsing and formatting on this thread follow the es-MX culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX");
            InitializeComponent();
            txtDescripcionAvanzada.Text = row["Extra"].ToString();
            txtCantidad.Text = row["Cantidad"].ToString();
            txtPrecio.Text = row["Precio"].ToString();
            txtDescuento.Text = row["Descto"].ToString();
            codigo = row["Codigo"].ToString();
            _data = new List<string>();

            //Obtiene los precios que tiene el articulo
            try
            {
                string ErrMsg = "";
                this.ad = new clsSelvenix.clsAccesoDatos();
                //Obtiene los limites.
                this.Limites = ad.RegistroConsultado(out ErrMsg, "SELECT LimiteInferiorPrecio, LimiteSuperiorPrecio FROM usuarios WHERE usuario = '" + App.SessionCurrentUser.ToString().Replace("'", "''") + "' AND CodigoEmpresa = '[Tabla]';");
                LimiteSuperior = Limites.Rows[0]["LimiteSuperiorPrecio"].ToString();
                LimiteInferior = Limites.Rows[0]["LimiteInferiorPrecio"].ToString();
                // This must run after the limits are read, because FillComboBox compares each
                // price against those limit columns.
                this.FillComboBox();
            }
            catch (Exception ex)
            {
                // Without the user's limits no price list is offered, and Aceptar refuses the line.
                MessageBox.Show("No se pudieron obtener los limites de precio del usuario: " + ex.Message);
            }
            //Termina la obtencion
            txtCantidad.Focus();
            // Selecting all the text means the first keystroke replaces the quantity instead of
            // appending to it.
            txtCantidad.SelectAll();
            //Si no tiene permiso solo es lectura.
            txtPrecio.IsReadOnly = !WM.tienePermiso("PrecioVentasModificar", "1");
            txtDescuento.IsReadOnly = !WM.tienePermiso("DescuentoVentasModificar", "1");
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            try {
                // Text such as "12.50(Precio1)" is cut back to "12.50". If there is no '(' the
                // Substring throws, the error is ignored, and the parse below rejects the text.
                if (txtPrecio.Text.Contains("Precio"))
                    txtPrecio.Text = txtPrecio.Text.Substring(0, txtPrecio.Text.IndexOf('('));
            } catch { }
            decimal precio;
            if (!Decimal.TryParse(txtPrecio.Text.Trim(), out precio)) {
                MessageBox.Show("El precio no es válido");
                return;
            }
            try {
                // A limit column that holds 0 disables that bound. For example, if the lower
                // column holds 80, a price of 75 is refused, but if that column holds 0 the price
                // is allowed.
                if (!flagInferior && precio < Convert.ToDecimal(Articulos.Rows[0][LimiteInferior].ToString()) && Convert.ToDecimal(Articulos.Rows[0][LimiteInferior].ToString()) != 0) {
                    MessageBox.Show("El precio es menor al limite permitido por el usuario");
                    return;
                }
                if (!flagSuperior && precio > Convert.ToDecimal(Articulos.Rows[0][LimiteSuperior].ToString()) && Convert.ToDecimal(Articulos.Rows[0][LimiteSuperior].ToString()) != 0) {
                    MessageBox.Show("El precio es mayor al limite permitido por el usuario");
                    return;
                }
            } catch {
                // A price whose limits can't be checked is not accepted.
                MessageBox.Show("No se pudieron revisar los limites de precio del articulo");
                return;
            }
                // Callers read the list by position: description, quantity, price, discount, all
                // stored as raw text.
                _data.Add(txtDescripcionAvanzada.Text);
                _data.Add(txtCantidad.Text);
                _data.Add(txtPrecio.Text);
                _data.Add(txtDescuento.Text);
                // Executing the command with a null parameter closes the DialogHost that contains
                // this popup.
                DialogHost.CloseDialogCommand.Execute(null, null);
        }

        private async void btnBascula_Click(object sender, RoutedEventArgs e)
        {
            // The scale can only be read once a scale port has been chosen for the session.
            if (App.SessionBasculaPort == null)
            {
                MessageBox.Show("Seleccione la bascula a utlizar.");
                return;
            }
            PelviVan.controllers.clsBascula bascula = new controllers.clsBascula();
            string peso = bascula.obtenerPeso();
            try
            {
                txtCantidad.Text = peso;
            }
            catch { }
            // If the scale returns no text, a calculator opens on this popup's host. A result that
            // isn't numeric leaves the quantity empty.
            if (txtCantidad.Text == "")
            {
                ucCalculadora popupCalculadora = new ucCalculadora("");
                var result = await DialogHost.Show(popupCalculadora, "EditarArticuloDialog");
                try
                {
                    decimal CantidadFinal = Convert.ToDecimal(popupCalculadora.txtResultado.Text);
                    txtCantidad.Text = CantidadFinal.ToString();
                }
                catch { }
            }
        }

        public List<string> obtenerArticulo()
        {
            return _data;
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as ComboBox;
        }

        private void txt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var element = e.OriginalSource as UIElement;
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void button_close(object sender, RoutedEventArgs e)
        {
            // Cancelling leaves an empty list, which obtenerArticulo returns to the caller.
            _data = new List<string>();
        }

        /// <summary>
        /// When a limit is empty, it is set to the current column j itself for that pass, so that
        /// bound compares the price with itself and always passes; the flags then clear it again.
        /// For example, with lower limit "Precio3"=80, no upper limit and Precio1=100, the check is
        /// 100&gt;=80 and 100&lt;=100, so 100 is added. Any value that can't be converted ends the
        /// loop silently.
        /// </summary>
        private void FillComboBox()
        {
            try
            {
                string ErrMsg = "";
                string query = "SELECT Precio1, Precio2, Precio3, Precio4, Precio5, PrecioVentaPieza  FROM [Tabla]articulos WHERE codigo = '" + codigo.Replace("'", "''") + "';";
                this.Articulos = ad.RegistroConsultado(out ErrMsg, query);
                for (int j = 0; j < Articulos.Columns.Count; j++)
                {
                    //Obtenemos los limites superior e inferior de precios de ganacias
                    if (LimiteInferior == "") {
                        LimiteInferior = Articulos.Columns[j].ColumnName.ToString();
                        flagInferior = true;
                    }
                    if (LimiteSuperior == "") {
                        LimiteSuperior = Articulos.Columns[j].ColumnName.ToString();
                        flagSuperior = true;
                    }

                    // A price is listed only if it lies within both limit column values and its
                    // text is not "0".
                    if ((Convert.ToDecimal(Articulos.Rows[0][j].ToString()) >= Convert.ToDecimal(Articulos.Rows[0][LimiteInferior].ToString()) &&
                         Convert.ToDecimal(Articulos.Rows[0][j].ToString()) <= Convert.ToDecimal(Articulos.Rows[0][LimiteSuperior].ToString())) &&
                         (Articulos.Rows[0][j].ToString() != "0")) {
                        txtPrecio.Items.Add(Articulos.Rows[0][j].ToString().Trim());
                    }
                    if (flagInferior)
                        LimiteInferior = "";
                    if (flagSuperior)
                        LimiteSuperior = "";
                }
            }
            catch { }

        }

        //Abrir popup con la autorizacion de usuarios.
        private async void txtPrecio_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A prompt appears only while the field is locked, and the field is unlocked only if
            // the shared dialog result is "Aceptar".
            if (txtPrecio.IsReadOnly)
            {
                await tienePermiso("Modificar precio de este articulo.", "PrecioVentasModificar");
                if (App.SessionBotonDialogo == "Aceptar")
                {
                    txtPrecio.IsReadOnly = false;
                }
            }
        }

        private async void txtDescuento_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (txtDescuento.IsReadOnly)
            {
                await tienePermiso("Modificar precio de este articulo.", "DescuentoVentasModificar");
                if (App.SessionBotonDialogo == "Aceptar")
                {
                    txtDescuento.IsReadOnly = false;
                }
            }
        }

        /// <summary>
        /// If the user already has the permission, the result is set to "Aceptar" directly.
        /// Otherwise the authorization popup is awaited, and callers read App.SessionBotonDialogo
        /// once it closes.
        /// </summary>
        private async Task tienePermiso(string Mensaje, string NombrePermiso, Boolean AutenticacionObligatoria = false, string ValorPermitido = "1", string ValorNoPermitido = "")
        {
            if (!WM.tienePermiso(NombrePermiso, ValorPermitido, ValorNoPermitido))
            {
                ucUsuarioAutorizacion Popup = new ucUsuarioAutorizacion(Mensaje, NombrePermiso, AutenticacionObligatoria, ValorPermitido, ValorNoPermitido);
                await DialogHost.Show(Popup, "EditarArticuloDialog");
            }
            else
            {
                App.SessionBotonDialogo = "Aceptar";
            }
        }

        private void DialogHost_DialogClosing(object sender, DialogClosingEventArgs eventArgs)
        {
        }
    }
}
