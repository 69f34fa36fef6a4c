/*
 * Static helpers for the till screens. They parse money text into double or decimal and check the
 * cash in the open till against the session user's warning and maximum limits. They also find the
 * open till folio for the session and build SQL column lists with two-decimal formatting. All
 * database work goes through the one data-access object in the static field, so every call here
 * shares the same instance. revisarCaja relies on ValidarCajasEmpresas, and both parsers clean
 * their input with removerSignoDolar first.
 */
using NLog;
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelviVan.controllers
{
    class Helper
    {
        static clsSelvenix.clsAccesoDatos ad = new clsSelvenix.clsAccesoDatos();
        public static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Strips "$" and surrounding spaces, then parses with es-MX rules, where "." is the
        /// decimal point and "," groups thousands, so "$1,234.50" gives 1234.5. The regex is not
        /// anchored and only needs a number somewhere in the text: "abc12" passes it, fails to
        /// convert and returns 0. Text with no digits also returns 0. A null argument throws in
        /// removerSignoDolar before the try is reached.
        /// </summary>
        public static double stringToDouble(string cantidad)
        {
            cantidad = removerSignoDolar(cantidad);
            Regex match = new Regex(@"-?\d+(?:\.\d+)?");

            if (match.IsMatch(cantidad))
            {
                try
                {
                    return Convert.ToDouble(cantidad, System.Globalization.CultureInfo.CreateSpecificCulture("es-MX"));
                }
                catch
                {
                    return 0;
                }
            }
            else
                return 0;
        }
        /// <summary>
        /// Decimal counterpart of stringToDouble, with the same "$" cleanup and es-MX parsing. It
        /// returns 0 when the text has no number or the conversion fails.
        /// </summary>
        public static decimal stringToDecimal(string cantidad)
        {
            cantidad = removerSignoDolar(cantidad);
            Regex match = new Regex(@"-?\d+(?:\.\d+)?");

            if (match.IsMatch(cantidad))
            {
                try
                {
                    return Convert.ToDecimal(cantidad, System.Globalization.CultureInfo.CreateSpecificCulture("es-MX"));
                }
                catch
                {
                    return 0.0M;
                }
            }
            else
                return 0.0M;
        }

        /// <summary>
        /// The balance is the sum of AbonoTotal in cobros minus the sum in pagos, both limited to
        /// FormatoPago '01' and the open till's folio. It returns "Maximo|" when that balance
        /// exceeds the user's maximum and "Aviso|" plus the warning amount when it only exceeds the
        /// warning amount. Otherwise it returns "", which also covers no till row with an empty
        /// Estado and both limits at 0. Example: limits 1000 and 5000 with cobros 3200 and pagos
        /// 500 give 2700, so the result is "Aviso|1000".
        /// </summary>
        public static string control_Efectivo()
        {
            string Error = "";
            double totalEnCaja = 0;
            DataTable folioCaja = ad.RegistroConsultado(out Error, "SELECT Folio, Estado FROM [Tabla]cortecaja WHERE Estado=''");
            DataTable efectivoConfiguracion = ad.RegistroConsultado(out Error, "SELECT EfectivoAvisoCaja, EfectivoMaximoCaja FROM usuarios WHERE usuario = '" + (App.SessionCurrentUser ?? "").Replace("'", "''") + "' AND CodigoEmpresa = '[Tabla]'");
            string totalIngresos = folioCaja.Rows.Count > 0 ? ad.DatoTablas("SELECT SUM(AbonoTotal) FROM [Tabla]pagos WHERE FormatoPago = '01' AND FolioCaja = '"+ folioCaja.Rows[0]["Folio"].ToString().Replace("'", "''") + "'", "") : "";
            string totalEfectivo = "";

            // Rows[0] of the user's limits is read before any row count check, so the session user
            // must have a usuarios row. Either limit above 0 turns the check on.
            if ((Convert.ToDouble(efectivoConfiguracion.Rows[0][0].ToString()) > 0 || Convert.ToDouble(efectivoConfiguracion.Rows[0][1].ToString()) > 0) && folioCaja.Rows.Count > 0 && folioCaja.Rows[0]["Estado"].ToString() == "")
            {
                totalEfectivo = ad.DatoTablas("SELECT FORMAT(SUM(AbonoTotal),'F2','es-MX') FROM [Tabla]cobros WHERE FormatoPago = '01' AND FolioCaja = '" + folioCaja.Rows[0]["Folio"].ToString().Replace("'", "''") + "'", "");
                // An empty result counts as 0, so the conversions below have a number to parse.
                if(totalEfectivo == "")
                {
                    totalEfectivo = "0";
                }
                if (totalIngresos == "")
                {
                    totalIngresos = "0";
                }
                totalEnCaja += Convert.ToDouble(totalEfectivo);
                totalEnCaja -= Convert.ToDouble(totalIngresos);

                // The maximum is tested first, so a balance above both limits reports only
                // "Maximo|".
                if (totalEnCaja > Convert.ToDouble(efectivoConfiguracion.Rows[0][1].ToString()))
                {
                    return "Maximo|";
                }
                else if (totalEnCaja > Convert.ToDouble(efectivoConfiguracion.Rows[0][0].ToString()))
                {
                    return "Aviso|" + efectivoConfiguracion.Rows[0][0].ToString();
                }
            }
            return "";
        }

        public static double obtenerDiferencia(double cantidad1, double cantidad2)
        {
            return cantidad1 - cantidad2;
        }

        /// <summary>
        /// Sets App.SessionFolioCaja to the first CorteCaja folio whose Estado is not 'Cerrada'.
        /// The query can fail, no till can be open here, or ValidarCajasEmpresas can find one open
        /// in another company. In any of those cases Error is replaced with the message asking to
        /// open a till, and the session folio keeps its value.
        /// </summary>
        public static void revisarCaja(out string Error)
        {
            Error = "";
            string consulta = string.Format("SELECT FOLIO FROM [Tabla]{0} WHERE Estado != '{1}'", "CorteCaja", "Cerrada");
            DataTable data = ad.RegistroConsultado(out Error, consulta);
            string cajasEnOtrasEmpresas = ValidarCajasEmpresas();
            if (Error == "" && data.Rows.Count > 0 && cajasEnOtrasEmpresas =="")
            {
                App.SessionFolioCaja = data.Rows[0]["Folio"].ToString();
            }
            else
            {
                Error = "Debes abrir Caja/Turno para realizar esta accion.";
            }

        }

        /// <summary>
        /// Queries the cortecaja table of each active company other than App.SessionCodigo, using
        /// the company code as the table prefix, for a folio not 'Cerrada'. It stops at the first
        /// hit and returns " en otra empresa (CODE)", ready to append to a message, or "" when none
        /// is found. A company whose query throws is skipped by the inner catch.
        /// </summary>
        public static string ValidarCajasEmpresas()
        {
            string existeEnEmpresa = "";
            string cajaAbiertaEmpresa = "";
            string Error = "";

            DataTable empresasActivas = ad.RegistroConsultado(out Error, "SELECT Codigo FROM empresas WHERE Estado='Activo' AND Codigo<>'" + (App.SessionCodigo ?? "").Replace("'", "''") + "'");

            try
            {
                for (int i = 0; i < empresasActivas.Rows.Count; i++)
                {
                    try
                    {
                        cajaAbiertaEmpresa = ad.DatoTablas("SELECT Folio FROM " + empresasActivas.Rows[i]["Codigo"].ToString() + "cortecaja WHERE Estado <> 'Cerrada'", "");
                        if (cajaAbiertaEmpresa != "")
                        {
                            existeEnEmpresa = " en otra empresa (" + empresasActivas.Rows[i]["Codigo"].ToString() + ")";
                            break;
                        }
                    }
                    catch
                    {

                    }

                }
            }
            catch
            {

            }
            

            return existeEnEmpresa;
        }

        /// <summary>
        /// Removes every "$" and trims, so "  $ 45.00 " becomes "45.00".
        /// </summary>
        public static string removerSignoDolar(string stringToParse)
        {
            return stringToParse.Replace("$", "").Trim();
        }

        /// <summary>
        /// Turns a comma-separated column list into a SELECT list in which the listed price and
        /// percentage columns become FORMAT(col,'N2') AS col. Example: "Codigo,Precio1" gives
        /// "Codigo,FORMAT(Precio1,'N2') AS Precio1". Names are compared exactly, so " Precio1" with
        /// a leading space passes through unformatted. An empty input returns "".
        /// </summary>
        public static string dosDecimalesParser(string campos)
        {

            // Campos que de verse de los decimales dentro del datagrid.
            string[] camposDecimales = { "UltimoCostoCaja", "CostoPromedioCaja", "CostoPromedioCaja", "Precio1",
                "Precio2", "Precio3", "Precio4", "Precio5", "Porcentaje1a", "Porcentaje2a", "Porcentaje3a",
                "Porcentaje4a", "Porcentaje5a", "Porcentaje1", "Porcentaje2", "Porcentaje3", "Porcentaje4", "Porcentaje5"};

            string[] camposSeparados = campos.Split(',');
            string camposEditados = "";

            foreach (string campo in camposSeparados){

                if (camposDecimales.Contains(campo))
                {
                    camposEditados += string.Format("FORMAT({0},'N2') AS {0},", campo);
                }
                else
                {
                    camposEditados += string.Format("{0},", campo);
                }
            }

            // Each piece adds a trailing comma, and the last one is removed here.
            return camposEditados.TrimEnd(',');
        }
    }

}
