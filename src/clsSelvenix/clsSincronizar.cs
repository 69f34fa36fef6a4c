/*
 * Keeps local tables and the web service in step in both directions. SincronizarDatos walks a list
 * of table keys and builds a filter for each, either from the stored UltimaSincronizacion value or
 * from the newest timestamps already held locally. Every download ends in ActualizarTabla or
 * ActualizarTablaGeneral, which pass the table name and condition to a fresh SyncConfiguracion.
 * SubirDatos uploads in a fixed chain of Sync classes and stops at the first failing step.
 * SincronizarCobros and DescargarArticulos are narrower downloads. App.SessionCargandoDatos is the
 * shared status text: a download sets it and clears it once the work ends.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

using PelviVan.controllers;
using PelviVan.models;


namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Holds no fields. Each method creates its own clsAccesoDatos and Sync helpers, so calls share
    /// state only through the App session values.
    /// </summary>
    class clsSincronizar
    {
        /// <summary>
        /// Downloads every table key in tablas, or the default list when tablas is null, and
        /// reports failures through Error. Each key is matched by string in the loop. A key with no
        /// branch, such as a misspelled name, is skipped without any error.
        /// </summary>
        public void SincronizarDatos(out string Error, string[] tablas = null)
        {
            clsAccesoDatos AD = new clsAccesoDatos();
            Error = "";

            // The loop below clears this status after the first table. From then on it stays empty
            // for the rest of the run.
            App.SessionCargandoDatos = "Sincronizando - descarga de datos ";

            string FechaSync = AD.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato ='UltimaSincronizacion'");
            if (FechaSync == "") FechaSync = "1900-01-01 00:00"; //Si no existe algún valor se le asigna una fecha muy antigua
            // The value is parsed back with Convert.ToDateTime, which uses the current culture.
            // The format FechaFormateada produces must therefore be one that this culture can
            // read.
            FechaSync = AD.FechaFormateada(FechaSync);

            DateTime FechaAux = Convert.ToDateTime(FechaSync);
            // Moves the window two hours back. A stored time of 10:30 becomes 08:30 the same day,
            // and a stored 00:30 becomes 22:30 of the previous day.
            FechaAux = FechaAux.AddMinutes(-120);
            FechaSync = AD.FechaFormateada(FechaAux.ToString());

            string[] TablasSincronizar;
            if (tablas == null)
            {
                TablasSincronizar = new string[] {
                "Articulos",
                "ArticulosImpuestos",
                "Clientes",
                "ClientesDireccion",
                "Impuestos",
                "Moneda",
                "ConfiguracionesValidacion",
                "Rutas",
                "usuarios",
                "DocumentoVenta",
                "Configuraciones",
                "VentaCancelada",
                "CobroCancelado",
                "CobroNuevo",
                "clienteshuellas",
                "usuarioshuellas",
                "series",
                "promociones",
                "GastoCancelado",
                "GastoNuevo"
            };
            }
            else
            {
                TablasSincronizar = tablas;
            }

            // FechaSync is shared across iterations. Once a branch truncates it to midnight, every
            // later table uses the truncated value. In the default list Articulos runs first, so
            // all later tables filter from 00:00:00 of the shifted day.
            foreach (var Tabla in TablasSincronizar)
            {
                try
                {
                    if (Tabla == "Articulos")
                    {
                        string FechaCreacionMax = "1900-01-01 00:00:00";
                        string FechaModificacionMax = "1900-01-01 00:00:00";
                        string FechaModificacionExistenciasMax = "1900-01-01 00:00:00";
                        // Applies only while the local articulos table has no usable maxima. On an
                        // empty table, MAX returns DBNull and Convert.ToDateTime throws, so the
                        // catch keeps the 1900 dates and this filter. The first download then
                        // fetches only active rows. After that, inactive changes come through as
                        // well.
                        string strEstado = "Estado = 'Activo' AND ";

                        clsAccesoDatos AD2 = new clsAccesoDatos();
                        DataTable Dt = AD2.RegistroConsultado(out Error, $"SELECT MAX(FechaCreacion) Creacion, MAX(FechaModificacion) Modificacion, MAX(FechaModificacionExistencias) MExistencias FROM [Tabla]articulos");

                        // Any single conversion failure stops the rest of the block. For example,
                        // if Creacion and Modificacion parse but MExistencias is null, the
                        // active-only filter stays.
                        try
                        {
                            FechaCreacionMax = Convert.ToDateTime(Dt.Rows[0]["Creacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                            FechaModificacionMax = Convert.ToDateTime(Dt.Rows[0]["Modificacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                            FechaModificacionExistenciasMax = Convert.ToDateTime(Dt.Rows[0]["MExistencias"]).ToString("yyyy-MM-dd HH:mm:ss");
                            strEstado = "";
                        }
                        catch (Exception) { }

                        FechaSync = Convert.ToDateTime(FechaSync).ToString("yyyy-MM-dd 00:00:00");

                        // Uses the local maxima with strict greater-than, so rows already holding
                        // the newest stored timestamp are not fetched again. FechaSync plays no
                        // part in this condition.
                        ActualizarTabla(out Error, "Articulos", App.SessionCodigoEmpresa, $"{strEstado}(FechaModificacion >'{FechaModificacionMax}' OR FechaCreacion>'{FechaCreacionMax}') ORDER BY Estado DESC, FechaModificacion ASC ");
                        // ActualizarTabla reassigns Error on every call. The appended marker names
                        // the table after whatever message that call returned.
                        if (Error != "") Error += $"{Tabla}.err ";

                        // This second pass over Articulos sets ArtExis and filters only on
                        // FechaModificacionExistencias. It always keeps the active-only filter,
                        // even after the local table has rows.
                        ActualizarTabla(out Error, "Articulos", App.SessionCodigoEmpresa, $"Estado = 'Activo' AND (FechaModificacionExistencias >'{FechaModificacionExistenciasMax}') ORDER BY FechaModificacionExistencias ", "*", true, true);
                        if (Error != "") Error += $"Articulos.err ";

                        // The condition uses the articulos maxima, not maxima read from
                        // ArticulosImpuestos.
                        ActualizarTabla(out Error, "ArticulosImpuestos", App.SessionCodigoEmpresa, $"{strEstado} (FechaModificacion>'{FechaModificacionMax}' OR FechaCreacion>'{FechaCreacionMax}') ORDER BY FechaModificacion ");
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "ArticulosImpuestos")
                    {
                        FechaSync = Convert.ToDateTime(FechaSync).ToString("yyyy-MM-dd 00:00:00");
                    }
                    else if (Tabla == "clienteshuellas")
                    {
                        FechaSync = Convert.ToDateTime(FechaSync).ToString("yyyy-MM-dd 00:00:00");

                        // Passes no condition, so the rows fetched are decided entirely by
                        // SyncConfiguracion.SincronizarTablas.
                        ActualizarTabla(out Error, $"{Tabla}", App.SessionCodigoEmpresa);
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "usuarioshuellas")
                    {
                        FechaSync = Convert.ToDateTime(FechaSync).ToString("yyyy-MM-dd 00:00:00");

                        // Goes through the general variant, which takes no company code, like the
                        // usuarios branch.
                        ActualizarTablaGeneral(out Error, $"{Tabla}");
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "Clientes")
                    {
                        FechaSync = Convert.ToDateTime(FechaSync).ToString("yyyy-MM-dd 00:00:00");

                        // Matches a client if any of its creation, modification or
                        // credit-modification dates falls on or after the truncated sync date.
                        ActualizarTabla(out Error, $"{Tabla}", App.SessionCodigoEmpresa, $" WHERE FechaModificacion >= '{FechaSync}' OR FechaModificacionCredito >= '{FechaSync}' OR FechaCreacion>='{FechaSync}'");
                        if (Error != "") Error += $"{Tabla}.err ";

                    }
                    else if (Tabla == "ClientesDireccion")
                    {

                        FechaSync = Convert.ToDateTime(FechaSync).ToString("yyyy-MM-dd 00:00:00");

                        ActualizarTabla(out Error, $"{Tabla}", App.SessionCodigoEmpresa, $" WHERE FechaModificacion >='{FechaSync}'");
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "usuarios")
                    {
                        // Excludes rows marked Eliminado. The FechaSync used here is whatever
                        // value earlier branches left behind.
                        ActualizarTablaGeneral(out Error, $"{Tabla}", $" WHERE FechaModificacion >='{FechaSync}' AND Estado<>'Eliminado'");
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "Impuestos" || Tabla == "Moneda" || Tabla == "ConfiguracionesValidacion" || Tabla == "Rutas")
                    {
                        ActualizarTabla(out Error, $"{Tabla}", App.SessionCodigoEmpresa, $" WHERE FechaModificacion >='{FechaSync}'");
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "Configuraciones")
                    {
                        ActualizarTabla(out Error, $"{Tabla}", App.SessionCodigoEmpresa, $" WHERE FechaModificacion >='{FechaSync}' AND Estado<>'Eliminado'");
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "DocumentoVenta")
                    {
                        // Active sales are selected by modification date or by FechaAbono, so a
                        // sale that only received a payment is still fetched.
                        ActualizarTabla(out Error, $"{Tabla}", App.SessionCodigoEmpresa, $" WHERE (FechaModificacion >='{FechaSync}' OR FechaAbono >='{FechaSync}') AND Estado<>'Cancelado'");
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "VentaCancelada")
                    {
                        // The cancelled-sales pull reads the same DocumentoVenta table with the
                        // opposite Estado test. Like the other cancellation pulls, it passes
                        // Actualizar as false.
                        ActualizarTabla(out Error, "DocumentoVenta", App.SessionCodigoEmpresa, $" WHERE (FechaModificacion >='{FechaSync}' OR FechaAbono >='{FechaSync}') AND Estado='Cancelado'", "*", false, false);
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "CobroCancelado")
                    {
                        ActualizarTabla(out Error, "Cobros", App.SessionCodigoEmpresa, $" WHERE FechaModificacion >='{FechaSync}' AND Estado='Cancelado'", "*", false, false);
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "CobroNuevo")
                    {
                        // New Cobros are limited to the current App.SessionFolioCaja, so rows from
                        // other cajas are never fetched here.
                        ActualizarTabla(out Error, "Cobros", App.SessionCodigoEmpresa, $" WHERE FechaCreacion >='{FechaSync}' AND Estado<>'Cancelado' AND FolioCaja='{App.SessionFolioCaja}'");
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "series")
                    {
                        string FechaCreacionMax = "1900-01-01 00:00:00";
                        string FechaModificacionMax = "1900-01-01 00:00:00";

                        clsAccesoDatos AD2 = new clsAccesoDatos();
                        // The same maxima approach as Articulos, but with no active-only fallback.
                        // If the table is empty, both dates stay at their 1900 defaults.
                        DataTable Dt = AD2.RegistroConsultado(out Error, "SELECT MAX(FechaCreacion) Creacion, MAX(FechaModificacion) Modificacion FROM [Tabla]series");

                        try
                        {
                            FechaCreacionMax = Convert.ToDateTime(Dt.Rows[0]["Creacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                            FechaModificacionMax = Convert.ToDateTime(Dt.Rows[0]["Modificacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        catch (Exception) { }

                        // Uses greater-or-equal, so rows holding exactly the newest local
                        // timestamp are fetched again on each run. Rows whose CodigoArticulo
                        // starts with x, any character, then x are left out.
                        ActualizarTabla(out Error, "series", App.SessionCodigoEmpresa, $" (FechaModificacion >='{FechaModificacionMax}' OR FechaCreacion>='{FechaCreacionMax}') AND Estado='Activo' AND CodigoArticulo NOT LIKE 'x_x%' ");
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "promociones")
                    {
                        ActualizarTabla(out Error, "promociones", App.SessionCodigoEmpresa, $" (FechaModificacion >= '{FechaSync}' OR FechaCreacion >= '{FechaSync}') ");
                        if (Error != "") Error += $"{Tabla}.err ";

                        // Has no date filter, so the whole articulospromociones set matching the
                        // LIKE tests is requested on every sync. Within a LIKE pattern, the
                        // underscore matches any single character.
                        ActualizarTabla(out Error, "articulospromociones", App.SessionCodigoEmpresa, $" CodigoArticulo NOT LIKE 'x_x%' AND CodigoPromocion NOT LIKE 'x_x%'");
                        if (Error != "") Error += $"{Tabla}.err ";

                    }
                    else if (Tabla == "GastoCancelado")
                    {
                        // Only Pagos rows of type Gasto for the current caja are pulled, in two
                        // passes: cancelled rows here, new rows below.
                        ActualizarTabla(out Error, "Pagos", App.SessionCodigoEmpresa, $" WHERE FechaModificacion >='{FechaSync}' AND Estado='Cancelado' AND FolioCaja='{App.SessionFolioCaja}' AND TipoAbono='Gasto'", "*", false, false);
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                    else if (Tabla == "GastoNuevo")
                    {
                        ActualizarTabla(out Error, "Pagos", App.SessionCodigoEmpresa, $" WHERE FechaCreacion >='{FechaSync}' AND Estado<>'Cancelado' AND FolioCaja='{App.SessionFolioCaja}' AND TipoAbono='Gasto'");
                        if (Error != "") Error += $"{Tabla}.err ";
                    }
                }
                catch (Exception ex)
                {
                    // A failure is added to Error and the loop moves on to the next table, so one
                    // broken table does not stop the rest.
                    Error += $"{Tabla}.err " + ex.Message;
                    App.SessionCargandoDatos = "";
                }
                App.SessionCargandoDatos = "";
            }

            // The last-sync date is saved only when the final Error is empty and every table was
            // downloaded: a download of some tables leaves the others behind that date, and the
            // fingerprints changed here since that date are the ones the next upload sends. The
            // date saved is the server's current date, not the local clock, so the next window
            // matches server timestamps.
            if (Error == "" && tablas == null)
            {
                string Mensaje = "";
                string strFechaActual = "";

                try
                {
                    clsAccesoDatos AD2 = new clsAccesoDatos();
                    // Error is reassigned by this call, so after a successful loop the caller sees
                    // the web call's error text. The response is base64 text, and invalid input
                    // makes FromBase64String throw, which the catch absorbs without saving
                    // anything.
                    strFechaActual = AD2.wsDescargaXml(out Error, "FechaActual", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo);
                    byte[] XMLBuffer = Convert.FromBase64String(strFechaActual);
                    Encoding enc = Encoding.GetEncoding("utf-8");
                    Mensaje = enc.GetString(XMLBuffer);
                    // Any reply containing "Error:" is treated as a failure, and the previous
                    // UltimaSincronizacion stays in place.
                    if (!Mensaje.Contains("Error:"))
                        AD.GuardarenConfiguraciones("UltimaSincronizacion", Mensaje, "", "", "");
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Builds a new SyncConfiguracion(false) for every call and hands over all arguments
        /// unchanged. Condition, field list, update flag and ArtExis are interpreted entirely by
        /// SincronizarTablas.
        /// </summary>
        private void ActualizarTabla(out string Error, string Tabla, string CodigoEmpresa, string Condicion = "", string SeleccionCampos = "*", bool Actualizar = true, bool ArtExis = false)
        {
            Error = "";
            
            SyncConfiguracion syncConfiguracion = new SyncConfiguracion(false);
            syncConfiguracion.SincronizarTablas(out Error, Tabla, CodigoEmpresa, Condicion, SeleccionCampos, Actualizar, ArtExis);
        }
        /// <summary>
        /// Takes no company code and forwards to SincronizarTablasGeneral. It is used for usuarios
        /// and usuarioshuellas.
        /// </summary>
        private void ActualizarTablaGeneral(out string Error, string Tabla, string Condicion = "", string SeleccionCampos = "*", bool Actualizar = true)
        {
            Error = "";

            SyncConfiguracion syncConfiguracion = new SyncConfiguracion(false);
            syncConfiguracion.SincronizarTablasGeneral(out Error, Tabla, Condicion, SeleccionCampos, Actualizar);
        }
        /// <summary>
        /// Uploads in a fixed order: caja check, caja opening, paid sales, sales, entries, cobros,
        /// pagos, caja closing, closed cajas, then client and user fingerprints. The first failing
        /// step returns with a prefixed message, and nothing after it is sent.
        /// </summary>
        public void SubirDatos(out string Error, bool CajaCerrada)
        {
            clsAccesoDatos AD = new clsAccesoDatos();
            SyncVentas syncVentas = new SyncVentas();
            SyncEntradas syncEntradas = new SyncEntradas();
            SyncConfiguracion syncConfiguracion = new SyncConfiguracion(true);
            SyncConfiguracion syncConfiguracionDwn = new SyncConfiguracion(false);
            clsConfiguracion clsConfiguracion = new clsConfiguracion();
            SyncCobros SyncCobros = new SyncCobros();
            SyncAbrirCaja SyncAbrirCaja = new SyncAbrirCaja();
            SyncCerrarCaja SyncCerrarCaja = new SyncCerrarCaja();
            CobroModel CobroModel = new CobroModel();
            CorteCajaModel CorteCajaModel = new CorteCajaModel();

            DataTable Huellas = new DataTable();
            HuellasModelo HuellasModelo = new HuellasModelo();
            SyncHuellasClientes SyncHuellas = new SyncHuellasClientes();

            SyncHuellasUsuarios syncHuellasUsuarios = new SyncHuellasUsuarios();
            HuellasUsuariosModelo huellasUsuariosModelo = new HuellasUsuariosModelo();

            DataTable HuellasUsuarios = new DataTable();

            Error = "";

            string MensajeAbrirCaja = "";
            string MensajeCaja = "";
            string MensajeAbonadas = "";
            string MensajeVentas = "";
            string MensajeEntradas = "";
            string MensajeCajaCerrada = "";
            string MensajeCobros = "";
            string MensajePagos = "";

            // When RevisarCaja returns false, the local caja is closed through CorteCajaModel and
            // nothing is uploaded. The error text asks the user to open a new caja.
            bool Bandera = SyncAbrirCaja.RevisarCaja();

            if (!Bandera)
            {
                CorteCajaModel.CerrarCaja();
                Error = $"Esta caja se cerró en GARROBEX web, para poder sincronizar debe abrir una caja nueva.";
                App.SessionCargandoDatos = "";
                return;
            }

            MensajeAbrirCaja = SyncAbrirCaja.init();
            // Sync steps signal failure through their returned text. Any message containing
            // "Error" counts as failure, and an empty or other message counts as success.
            if (MensajeAbrirCaja.Contains("Error"))
            {
                Error = $"Subir Caja-{MensajeAbrirCaja}";
                return;
            }

            MensajeAbonadas = syncVentas.VentasAbonadas();
            if (MensajeAbonadas.Contains("Error"))
            {
                Error = $"Subir Abonadas-{MensajeAbonadas}";
                App.SessionCargandoDatos = "";
                return;
            }

            MensajeVentas = syncVentas.init();
            if (MensajeVentas.Contains("Error"))
            {
                Error = $"Subir Ventas-{MensajeVentas}";
                App.SessionCargandoDatos = "";
                return;
            }

            MensajeEntradas = syncEntradas.init();
            if (MensajeEntradas.Contains("Error"))
            {
                Error = $"Subir Entradas-{MensajeEntradas}";
                App.SessionCargandoDatos = "";
                return;
            }

            MensajeCobros = SyncCobros.init();
            if (MensajeCobros.Contains("Error"))
            {
                Error = $"Subir Cobros-{MensajeCobros}";
                App.SessionCargandoDatos = "";
                return;
            }

            MensajePagos = SyncCobros.SubirPagos();
            if (MensajePagos.Contains("Error"))
            {
                Error = $"Subir Pagos-{MensajePagos}";
                App.SessionCargandoDatos = "";
                return;
            }

            
            // The current caja's closing is sent only when the caller passes CajaCerrada.
            // CajasCerradas below runs on every call that reaches it.
            if (CajaCerrada)
            {
                MensajeCajaCerrada = SyncCerrarCaja.init();
                if (MensajeCajaCerrada.Contains("Error"))
                {
                    Error = $"Subir CerrarCaja-{MensajeCajaCerrada}";
                    App.SessionCargandoDatos = "";
                    return;
                }
            }

            MensajeCajaCerrada = SyncCerrarCaja.CajasCerradas();
            if (MensajeCajaCerrada.Contains("Error"))
            {
                Error = $"Subir CajaCerrada-{MensajeCajaCerrada}";
                App.SessionCargandoDatos = "";
                return;
            }

            Huellas = HuellasModelo.ObtenerHuellas();
            string MensajeHuellas = SyncHuellas.SubirHuellas(Huellas);
            // Fingerprint uploads use a different rule: any non-empty returned string is a
            // failure.
            if (MensajeHuellas != "")
            {
                Error = $"Subir Huellas-{MensajeHuellas}";
                App.SessionCargandoDatos = "";
                return;
            }

            HuellasUsuarios = huellasUsuariosModelo.ObtenerHuellas();
            string MensajeHuellasUsuarios = syncHuellasUsuarios.SubirHuellas(HuellasUsuarios);
            if (MensajeHuellasUsuarios != "")
            {
                // Unlike the other steps, this message is passed on without a step prefix.
                Error = MensajeHuellasUsuarios;
                App.SessionCargandoDatos = "";
                return;
            }

            App.SessionCargandoDatos = "";
        }

        /// <summary>
        /// Downloads the current caja's Cobros in two passes and has no date filter. Cancelled rows
        /// come first with Actualizar false, then the rest with Actualizar true. Error stays local,
        /// so the caller gets no result.
        /// </summary>
        public void SincronizarCobros()
        {
            clsAccesoDatos AD = new clsAccesoDatos();
            string Error = "";
            App.SessionCargandoDatos = "Sincronizando - descarga de datos ";
            try
            {
                // The second call reassigns Error, so only the last call's message remains in the
                // local variable.
                ActualizarTabla(out Error, "Cobros", App.SessionCodigoEmpresa, $" WHERE FolioCaja ='{App.SessionFolioCaja}' AND Estado='Cancelado'", "*", false, false);
                ActualizarTabla(out Error, "Cobros", App.SessionCodigoEmpresa, $" WHERE Estado<>'Cancelado' AND FolioCaja='{App.SessionFolioCaja}'", "*", true, false);

            }
            catch (Exception ex)
            {
                Error = ex.Message;
                App.SessionCargandoDatos = "";
            }
            App.SessionCargandoDatos = "";
        }
        /// <summary>
        /// Runs as async void. The local maxima are read on the calling thread before the await,
        /// and the ActualizarTabla calls run on a thread-pool thread. The status text is cleared
        /// only after that work completes.
        /// </summary>
        public async void DescargarArticulos(string modo="")
        {
            clsAccesoDatos Acceso = new clsAccesoDatos();
            string Error = "";
            App.SessionCargandoDatos = "Sincronizando - descarga de datos ";

            string Creacion = "1900-01-01 00:00:00";
            string Modificacion = "1900-01-01 00:00:00";
            string MExistencias = "1900-01-01 00:00:00";
            string FiltroEstado = "Estado = 'Activo' AND ";

            clsAccesoDatos AD = new clsAccesoDatos();
            DataTable Tabla = AD.RegistroConsultado(out Error, $"SELECT MAX(FechaCreacion) Creacion, MAX(FechaModificacion) Modificacion, MAX(FechaModificacionExistencias) MExistencias FROM [Tabla]articulos");

            try
            {
                Creacion = Convert.ToDateTime(Tabla.Rows[0]["Creacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                Modificacion = Convert.ToDateTime(Tabla.Rows[0]["Modificacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                MExistencias = Convert.ToDateTime(Tabla.Rows[0]["MExistencias"]).ToString("yyyy-MM-dd HH:mm:ss");
                FiltroEstado = "";
            }
            catch (Exception) { }

            await Task.Run(() =>
            {
                // The "tab" mode refreshes only existence data. Any other value, including the
                // empty default, also refreshes articles, their impuestos and series.
                if (modo== "tab")
                {
                    ActualizarTabla(out Error, "Articulos", App.SessionCodigoEmpresa, $"{FiltroEstado}(FechaModificacionExistencias >'{MExistencias}') ORDER BY FechaModificacionExistencias ", "*", true, true);
                    if (Error != "") Error += $"Articulos.err ";
                }
                else
                {
                    ActualizarTabla(out Error, "Articulos", App.SessionCodigoEmpresa, $"{FiltroEstado}(FechaModificacionExistencias >'{Modificacion}') ORDER BY FechaModificacionExistencias ", "*", true, true);
                    if (Error != "") Error += $"Articulos.err ";

                    ActualizarTabla(out Error, "Articulos", App.SessionCodigoEmpresa, $" Estado = 'Activo' AND (FechaModificacion >'{Modificacion}' OR FechaCreacion>'{Creacion}') ORDER BY Estado DESC, FechaModificacion ASC ");
                    if (Error != "") Error += $"Articulos.err ";

                    // The condition starts with an alias and a join, so the text is appended after
                    // the table name, not used as a plain WHERE clause. It keeps impuestos whose
                    // article's existence timestamp is newer than the local maximum.
                    ActualizarTabla(out Error, "ArticulosImpuestos",App.SessionCodigoEmpresa, $" i INNER JOIN [Tabla]articulos a  ON i.CodigoArticulo = a.Codigo WHERE i.CodigoArticulo NOT LIKE 'x_x%' AND FechaModificacionExistencias>'{MExistencias}'");
                    if (Error != "") Error += $"ArticulosImpuestos.err ";

                    // Reuses the Tabla variable for the series maxima. The article dates are
                    // replaced below.
                    Tabla = AD.RegistroConsultado(out Error, "SELECT MAX(FechaCreacion) Creacion, MAX(FechaModificacion) Modificacion FROM [Tabla]series");
                    try
                    {
                        // The dates are reset before conversion, so an empty series table leaves
                        // the 1900 defaults in place and not the article values read earlier.
                        Creacion = "1900-01-01 00:00:00";
                        Modificacion = "1900-01-01 00:00:00";
                        Creacion = Convert.ToDateTime(Tabla.Rows[0]["Creacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        Modificacion = Convert.ToDateTime(Tabla.Rows[0]["Modificacion"]).ToString("yyyy-MM-dd HH:mm:ss");
                        FiltroEstado = "";
                    }
                    catch (Exception) { }
                    // Unlike the series branch in SincronizarDatos, this filter has no Estado or
                    // x_x exclusion, and it orders by Estado.
                    ActualizarTabla(out Error, "series", App.SessionCodigoEmpresa, $" FechaModificacion >='{Modificacion}' OR FechaCreacion>='{Creacion}' ORDER BY Estado DESC, FechaModificacion ASC ");
                    if (Error != "") Error += $"Series.err ";
                }
            });
            App.SessionCargandoDatos = "";
        }
    }
}
