/*
 * Lets the user choose the company to work with after login, or chooses it without asking.
 * barAvance_Loaded drives the flow. It loads the companies on a worker thread, then auto-selects
 * the configured default company or the only available row, and otherwise shows the list.
 * SeleccionarEmpresa sends the chosen Codigo, Sucursal and NombreComercial to the model off the UI
 * thread. It closes the dialog through btnCancelar's command, and the result travels in
 * App.SessionBotonDialogo ("Aceptar" on success, "Cancelar" on failure to load). The shared Error
 * field is written through out parameters by both background and UI-thread calls.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucSeleccionaEmpresa.xaml
    /// </summary>
    public partial class ucSeleccionaEmpresa : UserControl
    {
        NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Codigo, Sucursal and NombreComercial hold the current choice and are read by
        /// SeleccionarEmpresa; they come from columns 0, 1 and 2 of the companies table or from the
        /// default-company configuration.
        /// </summary>
        private String Codigo = "";
        private String Sucursal = "";
        private String NombreComercial = "";
        private DataTable Tabla;
        private String Error;
        private clsSelvenix.clsWpfModelo WM;
        private clsSelvenix.clsAccesoDatosGeneral ADG;


        public ucSeleccionaEmpresa()
        {
            InitializeComponent();
        }


        #region Funciones

        /// <summary>
        /// The 1500 ms sleep blocks the calling thread; it is reached from barAvance_Loaded on the
        /// UI thread. Error holds the result of the last DatoConfiguracion call, and a non-empty
        /// value ends the application.
        /// </summary>
        private void LlenarListado()
        {
            Thread.Sleep(1500);
            if (Error != "")
            {
                logger.Error(Error, "Error Obteniendo las empresas.");                
                Application.Current.Shutdown();
            }
            else 
            {
                try
                {
                    lstListaEmpresas.ItemsSource = Tabla.DefaultView;
                    // Selecting index 0 raises SelectionChanged, so the first row's values are
                    // loaded into the selection fields before any user action.
                    lstListaEmpresas.SelectedIndex = 0;
                    // Until a company is accepted, closing the dialog reads as "Cancelar".
                    App.SessionBotonDialogo = "Cancelar";
                    // Como el código tarda en ejecutarse el evento load del textbox es necesario usar un dispatcher.
                    // De ésta manera le da el tiempo suficiente para el evento load del textbox.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => lstListaEmpresas.Focus()));
                }
                catch(Exception e)
                {
                    logger.Error(e, "Error listando las empresas");
                    Application.Current.Shutdown();
                }
            }
        }

        private async Task SeleccionarEmpresa()
        {
            try
            {
                // The list and Aceptar are disabled so that a double click or second press cannot
                // start a second selection while the model call is running.
                barAvance.Visibility = Visibility.Visible;
                lstListaEmpresas.IsEnabled = false;
                btnAceptar.IsEnabled = false;
                App.SessionNombreDialogo = "ElegirEmpresa";
                App.SessionBotonDialogo = "Aceptar";
                App.SessionValor01Dialogo = "";

                await Task.Run(() =>
                {
                    WM.ValoresSesionEmpresa(Codigo, Sucursal, NombreComercial);
                    // Error is written here on the worker thread and checked right after the
                    // await, back on the UI thread.
                    WM.EmpresaSeleccionada(out Error, Codigo, App.SessionCurrentUser, App.SessionContrasenaUsuario);
                });
                if (Error != "") throw new InvalidOperationException(Error);

                btnCancelar.Visibility = Visibility.Visible;
                // The dialog is closed through the cancel button's command, but
                // SessionBotonDialogo is already "Aceptar", so callers see a successful choice.
                btnCancelar.Command.Execute(null);
            }
            catch (Exception ex)
            {
                // The company was not selected: the list is offered again.
                logger.Error(ex, "Error seleccionando la empresa.");
                // Clearing SessionBotonDialogo and re-enabling the controls lets the user pick
                // again after a failed selection.
                App.SessionBotonDialogo = "";
                barAvance.Visibility = Visibility.Hidden;
                lstListaEmpresas.IsEnabled = true;
                btnAceptar.IsEnabled = true;
                MessageBox.Show(ex.Message);
            }
        }

        #endregion Funciones

        #region Eventos

        #region Controles
        private async void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            await SeleccionarEmpresa();
        }

        private async void lstListaEmpresas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await SeleccionarEmpresa();
        }

        /// <summary>
        /// Any exception here, including the one ObtenerEmpresas throws when no companies are
        /// found, closes the dialog with "Cancelar".
        /// </summary>
        private async void barAvance_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ADG = new clsSelvenix.clsAccesoDatosGeneral();
                ADG.Aplicacion = "WPF";
                ADG.DireccionBD = @"C:\Selvenix\PelviVan";

                WM = new clsSelvenix.clsWpfModelo();

                await ObtenerEmpresas();

                // Si tiene la configuracion de Empresa Default y tiene o no la Caja
                App.SessionCodigo = ADG.DatoConfiguracion(out Error, "CodigoEmpresaDefault", "Null");
                if (!WM.tienePermiso("Caja", "", "Supervisado") && App.SessionCodigo != "Null")
                {
                    Codigo = ADG.DatoConfiguracion(out Error, "CodigoEmpresaDefault", "");
                    Sucursal = ADG.DatoConfiguracion(out Error, "SucursalEmpresaDefault", "");
                    NombreComercial = ADG.DatoConfiguracion(out Error, "NombreComercialEmpresaDefault", "");
                    await SeleccionarEmpresa();
                }
                else if (Tabla.Rows.Count == 1)
                {
                    Codigo = Tabla.Rows[0][0].ToString();
                    Sucursal = Tabla.Rows[0][1].ToString();
                    NombreComercial = Tabla.Rows[0][2].ToString();

                    await SeleccionarEmpresa();
                }
                else
                {
                    barAvance.Visibility = Visibility.Hidden;
                    btnAceptar.IsEnabled = true;
                    LlenarListado();
                }
            }
            catch
            {
                App.SessionBotonDialogo = "Cancelar";
                btnCancelar.Visibility = Visibility.Visible;
                btnCancelar.Command.Execute(null);
            }
        }

        /// <summary>
        /// Runs on a worker thread. A non-empty Error, a null table or zero rows all raise an
        /// exception that surfaces at the await in barAvance_Loaded.
        /// </summary>
        private async Task ObtenerEmpresas()
        {
            await Task.Run(() =>
            {
                Tabla = WM.EmpresasDisponibles(out Error, App.SessionUsuario, "");

                if (Error != "" || Tabla == null || Tabla.Rows.Count == 0)
                    throw new Exception("Error: Usuario o contraseña incorrectos " + Error);
            });
        }

        private void lstListaEmpresas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Data.DataRowView filaSeleccionada = lstListaEmpresas.SelectedItem as System.Data.DataRowView;

            Codigo = filaSeleccionada.Row.ItemArray[0].ToString();
            Sucursal = filaSeleccionada.Row.ItemArray[1].ToString();
            NombreComercial = filaSeleccionada.Row.ItemArray[2].ToString();
        }
        #endregion Controles
        #endregion Eventos

    }

}
