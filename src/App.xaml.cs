/*
 * Holds process-wide state as static members of the WPF application class: version labels with a
 * cumulative change log, and session values that windows read and write directly instead of
 * passing them as arguments. There is no logic beyond field initializers. These run once, in
 * textual order, when the type is first used, so a value built from other fields captures only
 * their initial values. The login window shows VersionActual and VersionMejoras, compares update
 * messages against VersionSiguiente, and writes SessionCurrentUser after a successful sign-in. No
 * member is synchronized, and the login window writes to one from a worker thread.
 */
using Microsoft.Win32;
using NLog;
using PelviVan.clsSelvenix;
using PelviVan.winDialogos;
using System;
using System.Windows;
using Modelo_Selvenix;

namespace PelviVan
{
    /// <summary>
    /// Lógica de interacción para App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Mensajes de version
        /// <summary>
        /// Shown after a leading " - " in the login window's version label once the update check
        /// finishes, so it is display text only and is never parsed.
        /// </summary>
        public static string VersionFecha = "09-Abr-2021";
        public static string VersionAnterior = "2.4.2";
        /// <summary>
        /// Used inside VersionMejoras as the heading of the previous beta's change list, so
        /// changing it also changes that heading.
        /// </summary>
        public static string VersionAnteriorBeta = "2.4.2_9";
        /// <summary>
        /// Shown as the login window's version label and used as the first heading of
        /// VersionMejoras.
        /// </summary>
        public static string VersionActual = "2.4.3";
        public static string VersionSiguienteBeta = "2.4.3_1";
        /// <summary>
        /// The login window shows its install button only when the update download's message
        /// contains this text as a substring. With "2.4.4", any message mentioning 2.4.4 makes the
        /// button visible, and the button's tooltip becomes VersionMejoras followed by this value.
        /// </summary>
        public static string VersionSiguiente = "2.4.4";
        /// <summary>
        /// Built once, at class initialization, by joining each version heading and its notes with
        /// CRLF breaks, newest first. It reads VersionActual and VersionAnteriorBeta, so those
        /// fields must stay declared above it; otherwise they would still be null and print as
        /// empty text. The trailing CRLF lets a caller append another line, as the login window
        /// does with VersionSiguiente, giving "...\r\n2.4.4".
        /// </summary>
        public static string VersionMejoras = $"{VersionActual} - " +
                                             $"\r\nCorrecciones en la sincronizacion del nuevo servidor. " +
                                             $"\r\nCorrecciones en la actualizacion de existencias al crear pedidos. " +

                                             $"\r\n{VersionAnteriorBeta} - " +
                                             $"\r\nSincroniza con el nuevo servidor (nuevoservidor.example). " +
                                             $"\r\nSe pueden capturar documentos de diferentes status (Pedidos). " +
                                             $"\r\nSe eliminan articulos en la tabla desgloseventa que causan totales incorrectos en la venta. " +
                                             $"\r\nSe utiliza nueva instruccion SQL probar si carga mas rapido la paginación de articulos. " +

                                             $"\r\n2.4.2_8 - " +
                                             $"\r\nSe puede imprimir cualquier dato del documento en las etiquetas de series. " +
                                             $"\r\nSe valida que no se agreguen productos suspendidos. " +
                                             $"\r\nSe agrego configuracion para aumento de tiempo de espera para la impresión PDF. " +
                                             $"\r\nSe agregaron nuevas codificaciones de impresión de código de barras. " +
                                             $"\r\nSe corrige la descarga de promociones eliminadas en web. " +
                                             $"\r\nSe corrige el modo de descuento de las promociones. " +
                                             $"\r\n2.4.2_7 - " +
                                             $"\r\nCorrecciones en la impresión de salidas. " +
                                             $"\r\n2.4.2_6 - " +
                                             $"\r\nCorrecciones en el formulario DocSalidas. " +
                                             $"\r\n2.4.2_5 - " +
                                             $"\r\nCorrecciones en el formulario DocSalidas. " +
                                             $"\r\n2.4.2_4 - " +
                                             $"\r\nSe agrego formulario DocSalidas para capturar salidas a multiples sucursales. " +
                                             $"\r\nOptimización del flujo venta captura manual e impresión de etiqueta en la venta. " +
                                             $"\r\nCorrecciones de error al imprimir codigos de barra por falta de columna 'Precio'. " +
                                             $"\r\nMuestra limites de dinero en caja, aun cuando haya varias cajas sin sincronizar. " +

                                             $"\r\n2.4.2_3 - " +
                                             $"\r\nVerifica campos ambiguos en la busqueda de articulos. " +

                                             $"\r\n2.4.2_2 - " +
                                             $"\r\nSincronización histórica de series. " +

                                             $"\r\n2.4.2_1 - " +
                                             $"\r\nAjustes en los campos de impresion corte caja. " +

                                             $"\r\n2.4.2 - " +
                                             $"\r\nVersión con cambios aprobados. " +

                                             $"\r\n2.4.1_9 - " +
                                             $"\r\nNo permite capturar codigo de barras en formulario calculadora. " +
                                             $"\r\nSe optimizó la velocidad de impresion. " +
                                             $"\r\nSe optimizó descarga promociones. " +

                                             $"\r\n2.4.1_8 - " +
                                             $"\r\nCorrecciones a modulo de promociones por articulo. " +
                                             $"\r\nCorrecciones a sincronizacion de gastos. " +
                                             $"\r\nCorreción de error al reimprimir cobros. " +
                                             $"\r\nCorreccion para que no duplique la cantidad al agregar un articulo que requiere pesada. " +

                                             $"\r\n2.4.1_7 - " +
                                             $"\r\nSe agrego modulo de promociones por articulo. " +
                                             $"\r\nSe agrego sincronizacion de promociones por articulo. " +
                                             $"\r\nSe agrego sincronizacion de gastos. " +

                                             $"\r\n2.4.1_6 - " +
                                             $"\r\nSe agrego tabulador de efectivo en apertura de caja. " +
                                             $"\r\nSe agrego teclado en pantalla para la sección de cobros. " +
                                             $"\r\nSe aumento el tamaño del boton eliminar articulo de venta. " +
                                             $"\r\nSe corrige descarga de imagenes. " +

                                             $"\r\n2.4.1_5 - " +
                                             $"\r\nCorreccion de errores al guardar gasto. " +

                                             $"\r\n2.4.1_4 - " +
                                             $"\r\nCorreccion de errores al guardar gasto. " +
                                             $"\r\nTamaño de boton eliminar con area mayor de accion. " +

                                             $"\r\n2.4.1_3 - " +
                                             $"\r\nPermite impresion de gastos. " +
                                             $"\r\nAjustes al formato de impresion de corte de caja. " +

                                             $"\r\n2.4.1_2 - " +
                                             $"\r\nPermite descargas de imagenes png. " +
                                             $"\r\nPermite activar edicion de precio y descuento a un articulo en la venta con doble clic. " +

                                             $"\r\n2.4.1_1 - " +
                                             $"\r\nBotones de articulos mas grandes y fichas de articulos fijas. " +
                                             $"\r\nSe incluye el campo Importe en el timbrado externo. " +
                                             $"\r\nSe envia el codigo de cliente seleccionado en el timbrado. " +

                                             $"\r\n2.4.1 - " +
                                             $"\r\nRequiere permiso al agregar articulo generico si la caja es 'Supervisado'. " +
                                             $"\r\nSe puede buscar un articulo con Ctrl+B o escribiendo '//' en la busqueda de articulo. " +
                                             $"\r\nGuarda correctamente los gastos de caja. " +

                                             $"\r\n2.4.0_9 - " +
                                             $"\r\nSe verifica apertura de caja en otra sucursal para evitar el cierre. " +
                                             $"\r\nCorreción de error al registrar pago. " +
                                             $"\r\nSe valida el permiso modificar precio y descuento en una venta. " +

                                             $"\r\n2.4.0_8 - " +
                                             $"\r\nSe mejoró la velocidad al guardar cuando no hay conexión a internet por dns. " +
                                             $"\r\nSe mejoró el control de errores al sincronizar los cortes de caja. " +
                                             $"\r\nSe amplio la busqueda de articulos al campo CodigoBarras. " +

                                             $"\r\n2.4.0_7 - " +
                                             $"\r\nLos campos de monto de billetes se guardan con total de dinero. " +
                                             $"\r\nSe mejoro la velocidad en la botonera. " +

                                             $"\r\n2.4.0_6 - " +
                                             $"\r\nCorrección de calculo de decimales al imprimir campo calculado en ticket. " +
                                             $"\r\nSe evita el agregado de articulos despues que el usuario presiona F8 para cobrar. " +
                                             $"\r\nCambio el tamaño de los botones de articulos. " +
                                             $"\r\nBotón de panel administración web redirecciona correctamente al servidor que le corresponde. " +
                                             $"\r\nSe puede capturar la Fecha Prometido en el documento. " +
                                             $"\r\nSi el usuario tiene el permiso Corte Supervisado, solo le permite ingresar a su sucursal en la computadora local. " +
                                             $"\r\nEl campo Localidad se captura en el Adicional5 como campo de texto Libre. " +

                                             $"\r\n2.4.0_5 - " +
                                             $"\r\nRevisión sincronizar articulos, primero eliminar-despues actualizar, anteriormente lo hacia de forma inversa. " +

                                             $"\r\n2.4.0_4 - " +
                                             $"\r\nCorrección filtro documentos facturacion externa. " +
                                             $"\r\nSe añadio validacion para no cargar configuracion de mas de 500 caracteres. " +

                                             $"\r\n2.4.0_3 - " +
                                             $"\r\nCorrección sincronizacion articulos. " +
                                             $"\r\nAgrego botón Sincronizacion de imagenes desde web. " +
                                             $"\r\nModifico boton Sincronizacion historico. " +
                                             $"\r\nSe activo la sincronizacion de huellas digitales al modificarlas. " +

                                             $"\r\n2.4.0_2 - " +
                                             $"\r\nCorrección impresion con rdlc. " +
                                             $"\r\nManejo de mensajes de error en impresion con rdlc. " +

                                             $"\r\n2.4.0_1 - " +
                                             $"\r\nCorrección al elegir cliente no existente se cierra. " +
                                             $"\r\nImprime negrita y cursiva en etiquetas TSC de EcLine. " +
                                             $"\r\nCorrección impresion con rdlc. " +


                                             $"\r\n2.4.0 - " +
                                             $"\r\nSe agregó botón para cargar imagen de fondo en las ventas. " +
                                             $"\r\nSe descarga la imagen de fondo si se tiene cargada en web (logo.png, logo.jpg). " +
                                             $"\r\nConfigurada para poder hacer uso del nuevo servidor servidorweb.example " +
                                             $"\r\nNo necesita pasar por todas las actualizaciones para llegar a la mas actual. " +

                                             $"\r\n";
        #endregion
        #region Sesiones
        /// <summary>
        /// The session values below are static auto-properties with no validation. Each starts as
        /// null until some window assigns it, and the last writer wins for the whole process.
        /// </summary>
        public static string SessionCodigoEmpresa
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as a char, so adding it to a number does numeric addition rather than
        /// concatenation: 'E' + 1 yields 70. Combine it with a string to build text.
        /// </summary>
        public static char SessionEmpresaPrefix = 'E';

        /// <summary>
        /// Set by winInicioSesion to the trimmed, lower-cased login name after InicioSesion
        /// succeeds, from inside a worker task. A member of the same name in Modelo_Selvenix.App
        /// receives the same value right after.
        /// </summary>
        public static string SessionCurrentUser
        {
            get; set;
        }

        public static string SessionCodigoCliente
        {
            get;
            set;
        }

        public static string SessionCodigo
        {
            get;
            set;
        }

        /// <summary>
        /// Default customer code. Its initial value also feeds
        /// SessionIdentificadorClientePredefinido when the class initializes.
        /// </summary>
        public static string SessionClientePredefinido = "000";

        /// <summary>
        /// Default branch name. Its initial value is joined into
        /// SessionIdentificadorClientePredefinido at class initialization.
        /// </summary>
        public static string SessionSucursalPredefinida = "MATRIZ";

        public static string SessionSucursal
        {
            get;
            set;
        }

        public static string SessionUsuario
        {
            get;
            set;
        }

        public static string SessionFolioVentaActual
        {
            get;
            set;
        }

        public static string SessionNombreBD
        {
            get;
            set;
        }

        public static string SessionAplicacion
        {
            get;
            set;
        }

        public static string SessionDireccionBD
        {
            get;
            set;
        }

        public static string SessionNombreComercial
        {
            get;
            set;
        }

        public static string SessionNombreVentana
        {
            get;
            set;
        }

        public static string SessionNombreDialogo
        {
            get;
            set;
        }

        public static string SessionBotonDialogo
        {
            get;
            set;
        }

        public static string SessionSucursalClienteDocumento
        {
            get;
            set;
        }

        public static string SessionPrecioClienteDocumento
        {
            get;
            set;
        }

        public static string SessionValor02Dialogo
        {
            get; set;
        }

        public static string SessionCodigoArticulo
        {
            get;
            set;
        }

        public static string SessionBasculaPort
        {
            get;
            set;
        }

        public static string SessionTipoDescuento
        {
            get;
            set;
        }

        public static string SessionContrasenaUsuario
        {
            get;
            set;
        }

        public static string SessionPrecio
        {
            get;
            set;
        }
        #endregion
        #region Valores por default de variables de sesión y configuracion
        /// <summary>
        /// A DateTime auto-property is not nullable, so until it is assigned it reads as
        /// DateTime.MinValue rather than null. Comparisons against it see the earliest possible
        /// date before some window sets it.
        /// </summary>
        public static DateTime SessionUltimoEnvioBD
        {
            get; set;
        }

        /// <summary>
        /// A plain field initialized to an empty string, unlike the null-default properties above,
        /// so checks against "" behave predictably before the first assignment.
        /// </summary>
        public static string SessionCargandoDatos = "";
        /// <summary>
        /// Computed once at type initialization from the two defaults declared above, giving "000
        /// MATRIZ". Later changes to either default do not update it. Moving this line above them
        /// would leave it as a single space, because the still-null fields concatenate as empty
        /// strings.
        /// </summary>
        public static string SessionIdentificadorClientePredefinido = SessionClientePredefinido + " " + SessionSucursalPredefinida;
        /// <summary>
        /// Numeric session values from here on are kept as text, starting at "0". Any arithmetic
        /// needs a conversion first, and a caller reading one before assignment gets "0" instead of
        /// null.
        /// </summary>
        public static string SessionValorCalc { get; set; } = "0";
        public static string SessionCodigoArticuloSelected { get; set; } = "0";
        public static string SessionCodigoClienteDocumento { get; set; } = "0";
        public static string SessionValor01Dialogo { get; set; } = "0";
        /// <summary>
        /// Starts as an array of 20 slots, each null until written, so indexes 0 through 19 are
        /// valid and any other index throws IndexOutOfRangeException. The public setter allows
        /// replacing it with an array of another length.
        /// </summary>
        public static string[] SessionValoresDocumento { get; set; } = new string[20];
        /// <summary>
        /// The defaults pair the MXN code with an exchange rate of "1", so an amount multiplied by
        /// the parsed rate is unchanged until another currency and rate are set.
        /// </summary>
        public static string SessionTipoMoneda { get; set; } = "MXN";
        public static string SessionTipoCambio { get; set; } = "1";
        /// <summary>
        /// Starts empty rather than null, so length or equality checks work before any folio is
        /// assigned.
        /// </summary>
        public static string SessionFolioCaja { get; set; } = "";
        public static string SessionTotalOperacion { get; set; } = "0";
        /// <summary>
        /// Empty until some window assigns a server name. As a plain public field it has no
        /// accessors and can be overwritten from anywhere in the process.
        /// </summary>
        public static string SessionNombreServidor = "";

        #endregion
    }
}
