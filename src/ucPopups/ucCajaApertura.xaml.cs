/*
 * Popup that opens a cash register session. On construction it looks for an open register in this
 * company and in every other active company. If neither exists it asks for an opening balance;
 * otherwise it shows which register is open and offers only the existing-register button. The
 * balance can be typed in or counted by denomination in a tabulator panel. Accepting creates the
 * register record, stores its folio in App.SessionFolioCaja and attaches pending temporary
 * payments to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucCajaApertura.xaml
    /// </summary>
    public partial class ucCajaApertura : System.Windows.Controls.UserControl
    {
        ModeloOpravy.clsOpravy.clsCorteCaja CorteCaja;
        clsSelvenix.clsAccesoDatos ad;

        public ucCajaApertura()
        {
            InitializeComponent();
            CorteCaja = new ModeloOpravy.clsOpravy.clsCorteCaja();
            ad = new clsSelvenix.clsAccesoDatos();
            // This must run before the branch below, because it sets App.SessionFolioCaja from the
            // database.
            validarCaja();
            string CajaEnOtraEmpresa = ValidarCajasEmpresas();

            if (App.SessionFolioCaja == "" && CajaEnOtraEmpresa == "")
            {
                txtMensaje.Text = "Indica el saldo inicial para la caja:";
                txtSaldoInicial.Visibility = Visibility.Visible;
                cajaActualLabel.Visibility = Visibility.Hidden;
                btnAceptar.Visibility = Visibility.Visible;
                CloseCaja.Visibility = Visibility.Visible;
                btnAceptarCajaExistente.Visibility = Visibility.Hidden;
                btnTabulador.Visibility = Visibility.Visible;
            }
            else
            {
                txtSaldoInicial.Visibility = Visibility.Hidden;
                cajaActualLabel.Visibility = Visibility.Visible;
                txtMensaje.Text = "Caja actual";
                // The label joins the local folio and the other company's text, and either of them
                // may be empty.
                cajaActualLabel.Content = "Caja abierta " + App.SessionFolioCaja + CajaEnOtraEmpresa;
                btnAceptar.Visibility = Visibility.Hidden;
                CloseCaja.Visibility = Visibility.Hidden;
                btnAceptarCajaExistente.Visibility = Visibility.Visible;
            }

        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double SaldoInicial = txtSaldoInicial.Text != "" ? Convert.ToDouble(txtSaldoInicial.Text) : 0;
                if (SaldoInicial < 0) { MessageBox.Show("El valor debe ser mayor o igual a cero."); return; }
                // A register is created only when none is open, so pressing accept while a folio
                // is already set does nothing.
                if (App.SessionFolioCaja == "")
                {
                    App.SessionFolioCaja = CorteCaja.Agregar(SaldoInicial, 0, App.SessionCurrentUser);
                    // Every payment whose folio and register folio both contain TMP, and whose
                    // register folio matches no row in cortecaja, is moved to the new folio.
                    // Quotes in the folio are doubled so the SQL literal stays intact.
                    ad.RegistroModificado("UPDATE cob SET FolioCaja = '" + (App.SessionFolioCaja ?? "").Replace("'", "''") + "' FROM [Tabla]cobros cob LEFT JOIN [Tabla]cortecaja caj ON cob.FolioCaja=caj.Folio WHERE caj.Folio IS NULL AND cob.FolioCaja LIKE '%TMP%' AND cob.Folio LIKE '%TMP%'", "", "");
                }
            }
            catch { MessageBox.Show("El valor debe ser mayor o igual a cero."); }
        }

        private void contarEfectivo(object sender, RoutedEventArgs e)
        {
            try
            {
                double t1000 = txt1000.Text != "" ? Convert.ToDouble(txt1000.Text) * 1000 : 0;
                double t500 = txt500.Text != "" ? Convert.ToDouble(txt500.Text) * 500 : 0;
                double t200 = txt200.Text != "" ? Convert.ToDouble(txt200.Text) * 200 : 0;
                double t100 = txt100.Text != "" ? Convert.ToDouble(txt100.Text) * 100 : 0;
                double t50 = txt50.Text != "" ? Convert.ToDouble(txt50.Text) * 50 : 0;
                double t20 = txt20.Text != "" ? Convert.ToDouble(txt20.Text) * 20 : 0;
                double t10 = txt10.Text != "" ? Convert.ToDouble(txt10.Text) * 10 : 0;
                double t5 = txt5.Text != "" ? Convert.ToDouble(txt5.Text) * 5 : 0;
                double t2 = txt2.Text != "" ? Convert.ToDouble(txt2.Text) * 2 : 0;
                double t1 = txt1.Text != "" ? Convert.ToDouble(txt1.Text) * 1 : 0;
                double tcen50 = txtcen50.Text != "" ? Convert.ToDouble(txtcen50.Text) * 0.50 : 0;
                // Example: 2 in the 500 box, 3 in the 20 box and 1 in the 50-cent box give 1000 +
                // 60 + 0.5 = 1060.5.
                double total = t1000 + t500 + t200 + t100 + t50 + t20 + t10 + t5 + t2 + t1 + tcen50;
                txtSaldoInicial.Text = total.ToString();
                btnAceptar.Visibility = Visibility.Visible;
                // Switches from the counting panel back to the balance panel so the total can be
                // confirmed with btnAceptar.
                PnlTabulador.Visibility = Visibility.Collapsed;
                PnlCorte.Visibility = Visibility.Visible;
            }
            catch { MessageBox.Show("Cada cantidad debe ser un número."); }
        }

        /// <summary>
        /// Opens the denomination counter and hides accept until a count has been taken.
        /// </summary>
        private void hide_btns(object sender, RoutedEventArgs e)
        {
            btnAceptar.Visibility = Visibility.Hidden;
            PnlCorte.Visibility = Visibility.Collapsed;
            PnlTabulador.Visibility = Visibility.Visible;
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tb.SelectAll();
        }

        /// <summary>
        /// Enter is marked handled and turned into a move to the next focusable element, like Tab.
        /// </summary>
        private void txt_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            UIElement element = e.OriginalSource as UIElement;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                element.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
        }

        private void validarCaja()
        {
            string Error = "";
            // Any register whose state is not Cerrada counts as open.
            string Orden = String.Format("SELECT FOLIO FROM [Tabla]{0} WHERE Estado != '{1}'", "CorteCaja", "Cerrada");
            System.Data.DataTable cajaAbierta = new System.Data.DataTable();
            cajaAbierta = ad.RegistroConsultado(out Error, Orden);
            // Only the first open row is used. If the query reports an error but rows still come
            // back, the session folio stays unchanged.
            if (Error == "" && cajaAbierta.Rows.Count > 0)
            {
                App.SessionFolioCaja = cajaAbierta.Rows[0]["Folio"].ToString();
            }
            else if (cajaAbierta.Rows.Count == 0)
                App.SessionFolioCaja = "";
        }

        private string ValidarCajasEmpresas()
        {
            string Error = "";
            string CodCaja = "";
            string CodigoEmpresa = "";
            System.Data.DataTable empresasDB = new System.Data.DataTable();
            // Lists the active companies other than the current one, with quotes in the current
            // code doubled.
            empresasDB = ad.RegistroConsultado(out Error, "SELECT Codigo FROM empresas WHERE Estado='Activo' AND Codigo<>'" + (App.SessionCodigo ?? "").Replace("'", "''") + "'");
            try
            {
                for (int i = 0; i < empresasDB.Rows.Count; i++)
                {
                    try
                    {
                        // Each company code is used as a table prefix, so each company has its own
                        // cortecaja table. If the query fails for one company, it is skipped and
                        // the others are still checked.
                        CodCaja = ad.DatoTablas("SELECT Folio FROM " + empresasDB.Rows[i]["Codigo"].ToString() + "cortecaja WHERE Estado <> 'Cerrada'", "");
                        if (CodCaja != "")
                        {
                            // The first company found with an open register is used, and this text
                            // is appended to the label in the constructor.
                            CodigoEmpresa = " en otra empresa (" + empresasDB.Rows[i]["Codigo"].ToString() + ")";
                            break;
                        }
                        else
                            continue;
                    }
                    catch { continue; }
                }
            }
            catch { }
            return CodigoEmpresa;
        }

        private void txtSaldoInicial_GotFocus(object sender, RoutedEventArgs e)
        {
            txtSaldoInicial.SelectAll();
        }

    }
}
