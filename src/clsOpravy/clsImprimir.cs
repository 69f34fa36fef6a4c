/*
 * Builds the DataSet that an RDLC report prints for one business document, selected by a
 * document-type string and a record key. DatosReporte always loads the company row first. It then
 * runs the query set for the given type into fixed table names such as dtsDocumento and
 * dtsDesglose, and adds a one-row table of print settings from the configuration table. Finally it
 * rewrites several tax-catalog codes as "code - description" text. Every table name in the SQL is
 * the company code plus a suffix, so all queries of one call read the same company's tables;
 * DatoRegistro supplies a scalar key when a type needs a parent or detail id before its main
 * query.
 */
using System.Data.SqlClient;
using System.Data;
using System.IO.Compression;
using System.Windows;
using System.Net.Sockets;
using System.IO;
using System.IO.Ports;
using System;
using System.Windows.Forms;
using PelviVan.clsSelvenix;

namespace PelviVan.clsOpravy
{
  /// <summary>
  /// Keeps no state between calls beyond the data-access helper and three session values captured
  /// at construction, so one instance can serve several DatosReporte calls for different documents
  /// and companies.
  /// </summary>
  class clsImprimir
    {
        /// <summary>
        /// Helper that supplies the connection string, configuration values, amount-in-words text
        /// and the print-settings query; each clsImprimir instance creates its own.
        /// </summary>
        clsAccesoDatos Funcion = new clsAccesoDatos();
        #region DatosReporte
        /// <summary>
        /// Realiza las consultas de datos utilizados para los reportes en RDLC
        /// </summary>
        /// <param name="Error"></param>
        /// <param name="Documento"></param>
        /// <param name="Registro"></param>
        /// <param name="TipoImpresion"></param>
        /// <returns></returns>
        public DataSet DatosReporte(out string Error, string Registro, string Documento, string TipoImpresion, string CodigoEmpresa)
        {
           // INDICA SI EXISTEN ERRORES, PARA CONSULTAS RECURSIVAS
            DataSet dts = new DataSet();

            // Error starts empty, and later steps overwrite it through out parameters before
            // resetting it to "". On a normal return it is therefore empty, and failures show up
            // as exceptions or as tables without rows instead.
            Error = ""; // INDICACION DE QUE NO FALLO EL PROCESO 
            // The connection string is fetched once here and reused by most adapters, while
            // several later adapters call ConexionBD() again instead of using this variable.
            String conexion = Funcion.ConexionBD();
            // The ClasificacionEquipos setting is read before any query so it can be embedded as a
            // literal column. With a setting value X the company query becomes SELECT *, 'X' AS
            // ClasificacionEquipos, so every dtsEmpresa row carries it to the report.
            string clasificacionEquipos = Funcion.DatoConfiguracion("ClasificacionEquipos", "", "");
            string cadena = "SELECT *, '" + clasificacionEquipos + "' AS ClasificacionEquipos FROM empresas WHERE Codigo=@CodigoEmpresa";
            // Both branches create the adapter from the query text and connection string, bind
            // @CodigoEmpresa and fill dtsEmpresa; the adapter opens and closes its own connection
            // during Fill. The same two-branch pattern repeats for every query below, so a change
            // to one branch has to be mirrored in the other to keep MVC and WPF output equal.
            if (Aplicacion == "MVC")//Elige el pase de este metodo en WPF o MVC
            {
                SqlDataAdapter adapter = new SqlDataAdapter(cadena, conexion);
                adapter.SelectCommand.Parameters.AddWithValue("@CodigoEmpresa", CodigoEmpresa);
                adapter.Fill(dts, "dtsEmpresa");
            }else            
            {
                SqlDataAdapter adapter = new SqlDataAdapter(cadena, conexion);
                adapter.SelectCommand.Parameters.AddWithValue("@CodigoEmpresa", CodigoEmpresa);
                adapter.Fill(dts, "dtsEmpresa");
            }
            // Only the WPF path loads the logo from disk. Under MVC, or under any other Aplicacion
            // value, the logotipo column keeps whatever the empresas row holds.
            if (Aplicacion== "WPF")
            {
                try
                {
                    // The path joins the session directory, a backslash, the session Codigo and a
                    // fixed suffix. With DireccionBD C:\Data and Codigo E1 it reads
                    // C:\Data\E1logotipo.png. The bytes replace the logotipo value of the first
                    // company row, so that column must accept a byte array.
                    byte[] imageBytes = System.IO.File.ReadAllBytes(DireccionBD + "\\" + Codigo + "logotipo.png");
                    dts.Tables["dtsEmpresa"].Rows[0]["logotipo"] = imageBytes;
                }catch
                {
                    // If the logo cannot be read, the column is set to null. This assignment also
                    // needs a first company row: if the company query returned none, the exception
                    // raised here is not caught and leaves DatosReporte.
                    dts.Tables["dtsEmpresa"].Rows[0]["logotipo"] = null;
                }
                //WFP (Lee la imagen)   
            }
                     


            //---DATOS GENERALES DE LAS TABLAS----------------
            if (Documento == "Compra" || Documento == "Rechazo")
            {
                // Header query for purchases and rejections. With CodigoEmpresa E1 and Documento
                // Compra, the FROM clause reads E1documentoCompra and the joins use E1proveedores
                // and E1proveedoresdireccion. The supplier and branch phones are joined with a
                // space; under SQL Server's default null handling, a branch with no address row
                // makes TelCliente or CelCliente null. Because of SELECT *, columns that share a
                // name across C, P and D come back from the adapter with a numeric suffix on the
                // later copies.
                string cadenaCabecero = "SELECT (P.Telefono + ' ' + D.Telefono) AS TelCliente, (P.Celular + ' ' + D.Celular) AS CelCliente,* " +
                    "FROM " + CodigoEmpresa + "documento" + Documento + " C " +
                    "INNER JOIN " + CodigoEmpresa + "proveedores P ON P.Codigo = C.ReceptorFacturacion " +
                    "LEFT JOIN " + CodigoEmpresa + "proveedoresdireccion D ON D.Sucursal = C.SucursalFacturacion " +
                    "AND D.Codigoproveedor = P.Codigo  " +
                    "WHERE Folio=@Registro ";
                // Fills dtsDocumento with the header of the folio. An unknown folio gives an empty
                // table, and the later Rows[0] reads on it run inside their own try blocks.
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaCabecero, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaCabecero, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }

                // Purchase lines, limited to lines in the Activo state. The LEFT JOIN to
                // seriescompra yields one row per serial captured for a line, so a line with three
                // serials prints three times, each with its serial code. A line without serials
                // prints once, with null series fields.
                string cadenaDatosDesglose = "SELECT  " +
                "D.Cantidad, E.Cantidad AS Piezas, A.Descripcion, D.ValorUnitario," +
                "D.SubImporte, D.Total, Peso, " +
                "Alto, Ancho, Largo, Superficie, D.NumeroArticulo AS NoArticulo, E.CodigoSerie, A.CodigoBarras, D.CodigoArticulo, D.DescripcionComplementaria " +
                "FROM   " + CodigoEmpresa + "desglosecompra D INNER JOIN " + CodigoEmpresa + "articulos A " +
                "ON D.CodigoArticulo = A.Codigo " +
                " LEFT JOIN " + CodigoEmpresa + "seriescompra E ON E.CodigoArticulo = D.CodigoArticulo" +
                " AND E.NumeroArticulo = D.NumeroArticulo AND D.FolioDocumento = E.FolioDocumento " +
                " LEFT JOIN " + CodigoEmpresa + "series S ON S.CodigoArticulo = E.CodigoArticulo" +
                " AND S.CodigoSerie = E.CodigoSerie " +
                "WHERE D.Estado = 'Activo' AND D.FolioDocumento = @Registro ";

                // Every document branch puts its detail lines into dtsDesglose; this one puts the
                // purchase lines there.
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter2 = new SqlDataAdapter(cadenaDatosDesglose, conexion);
                    adapter2.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter2.Fill(dts, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter adapter2 = new SqlDataAdapter(cadenaDatosDesglose, conexion);
                    adapter2.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter2.Fill(dts, "dtsDesglose");
                }

                //CAPTURA LOS DATOS DE LOS COSTOS RELACIONADOS
                string cadenaCostos = "SELECT DISTINCT a.FolioAsociado,O.FechaDocumento, P.NombreEmpresa,o.Total, O.TipoCambio, A.TotalAAsociar, a.Tipo " +
                        " FROM " + CodigoEmpresa + "documentocompra C LEFT JOIN " + CodigoEmpresa + "Asociacionescompra A " +
                        " ON C.Folio = A.FolioDocumento AND A.Estado = 'Activo' " +
                        " LEFT JOIN " + CodigoEmpresa + "documentocompra O ON O.Folio = A.FolioAsociado AND A.Estado = 'Activo' " +
                        " INNER JOIN " + CodigoEmpresa + "proveedores P ON P.Codigo = O.ReceptorFacturacion " +
                        " WHERE C.Estado != 'Cancelado' AND C.Folio = @Registro";
                // Fills dtsCostosRelacionados with the associated documents found above.
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter3 = new SqlDataAdapter(cadenaCostos, conexion);
                    adapter3.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter3.Fill(dts, "dtsCostosRelacionados");
                }
                else
                {
                    SqlDataAdapter adapter3 = new SqlDataAdapter(cadenaCostos, conexion);
                    adapter3.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter3.Fill(dts, "dtsCostosRelacionados");
                }
                //CAPTURA LOS DATOS DE LOS COSTOS RELACIONADOS
                string cadenaCostosDocumento = "SELECT  D.CodigoArticulo, A.Descripcion, C.TipoCambio, D.ValorUnitario," +
                        "c.TipoCambio*d.ValorUnitario AS CostoMaterial, CASE WHEN N.Tipo = 'General' THEN N.Costo ELSE '0' END AS CostoGeneral," +
                        " CASE WHEN N.Tipo = 'Particular' THEN N.Costo ELSE '0' END AS CostoParticular, " +
                        "T.CostoActualPieza AS CostoEnBodega,T.InventarioActualPieza, A.Existencias,T.InventarioActualPieza * T.CostoActualPieza AS CostoFinal, CantidadCompraPieza" +
                        " FROM  " + CodigoEmpresa + "desglosecompra D INNER JOIN " + CodigoEmpresa + "articulos A " +
                        " ON D.CodigoArticulo = A.Codigo INNER JOIN " + CodigoEmpresa + "documentocompra C ON C.Folio = D.FolioDocumento " +
                        " LEFT JOIN " + CodigoEmpresa + "Asociacionescompra N ON N.FolioDocumento = C.Folio AND N.Estado = 'Activo' " +
                        " AND N.CodigoArticulo = D.CodigoArticulo AND N.NumeroArticulo = D.NumeroArticulo " +
                        " INNER JOIN " + CodigoEmpresa + "articuloscostos T ON T.CodigoArticulo = D.CodigoArticulo AND T.NoArticulo = D.NumeroArticulo" +
                        " AND T.FolioCompra = D.FolioDocumento " +
                        " WHERE D.Estado = 'Activo' AND D.FolioDocumento = @Registro" +
                        " GROUP BY D.CodigoArticulo, A.Descripcion, C.TipoCambio, D.ValorUnitario,N.Costo,N.Tipo,T.CostoActualPieza, A.Existencias, T.InventarioActualPieza,CantidadCompraPieza ";
                // Fills dtsCostosDocumento, the last of the four purchase tables.
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter4 = new SqlDataAdapter(cadenaCostosDocumento, conexion);
                    adapter4.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter4.Fill(dts, "dtsCostosDocumento");
                }
                else
                {
                    SqlDataAdapter adapter4 = new SqlDataAdapter(cadenaCostosDocumento, conexion);
                    adapter4.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter4.Fill(dts, "dtsCostosDocumento");
                }

            }
            else if (Documento == "solicitud")
            {
                // Quotation requests are keyed by Id, not by Folio, in documentocotizacion, and
                // their lines are matched by IdDocumento.
                string cadenaDatosDocumento = "SELECT * FROM " + CodigoEmpresa + "documentocotizacion WHERE Id=@Registro";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDatosDocumento, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDatosDocumento, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }

                // All lines of the quotation go into dtsDesglose; this adapter takes a fresh
                // ConexionBD() value rather than the conexion variable.
                string cadenaDesgloseMaquinaria = "SELECT * FROM " + CodigoEmpresa + "desglosecotizacion WHERE IdDocumento=@Registro";
                if (Aplicacion == "MVC")//Elige el pase de este metodo en WPF o MVC
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDesgloseMaquinaria, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDesgloseMaquinaria, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDesglose");
                }

            }
            else if (Documento == "maquinariacotizacion")
            {
                // For machinery records the table name is built from Documento itself, e.g.
                // E1maquinariacotizacion. The record's IdDocumento is read first and used as the
                // key of the quotation header. If the record does not exist, DatoRegistro returns
                // "" and the header query runs with an empty key.
                string documento = DatoRegistro("SELECT IdDocumento FROM " + CodigoEmpresa + "" + Documento + " WHERE Id=@Registro", conexion, Registro);
                string cadenaDatosDocumento = "SELECT * FROM " + CodigoEmpresa + "documentocotizacion WHERE Id=@Documento";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDatosDocumento, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Documento", documento);
                    adapter.Fill(dts, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDatosDocumento, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Documento", documento);
                    adapter.Fill(dts, "dtsDocumento");
                }

                // The record points to a single quotation line through IdDesglose, so here
                // dtsDesglose holds only that line and not every line of the quotation.
                string desglose = DatoRegistro("SELECT IdDesglose FROM " + CodigoEmpresa + "" + Documento + " WHERE Id=@Registro", conexion, Registro);
                string cadenaDesgloseMaquinaria = "SELECT * FROM " + CodigoEmpresa + "desglosecotizacion WHERE Id=@Desglose";
                if (Aplicacion == "MVC")//Elige el pase de este metodo en WPF o MVC
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDesgloseMaquinaria, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Desglose", desglose);
                    adapter.Fill(dts, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDesgloseMaquinaria, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Desglose", desglose);
                    adapter.Fill(dts, "dtsDesglose");
                }


                // Last, the machinery record itself fills dtsMaquinaria, still keyed by the
                // original Registro.
                string cadenaMaquinaria = "SELECT * FROM " + CodigoEmpresa + "" + Documento + " WHERE Id=@Registro";
                if (Aplicacion == "MVC")//Elige el pase de este metodo en WPF o MVC
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaMaquinaria, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsMaquinaria");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaMaquinaria, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsMaquinaria");
                }
            }
            else if (Documento == "maquinariaservicio")
            {
                // Same three-step lookup as the quotation machinery case, but against
                // documentoservicio and desgloseservicio. It loads the parent header by
                // IdDocumento, then one detail line by IdDesglose, then the record into
                // dtsMaquinaria.
                string documento = DatoRegistro("SELECT IdDocumento FROM " + CodigoEmpresa + "" + Documento + " WHERE Id=@Registro", conexion, Registro);
                string cadenaDatosDocumento = "SELECT * FROM " + CodigoEmpresa + "documentoservicio WHERE Id=@Documento";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDatosDocumento, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Documento", documento);
                    adapter.Fill(dts, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDatosDocumento, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Documento", documento);
                    adapter.Fill(dts, "dtsDocumento");
                }

                // IdDesglose selects one row of desgloseservicio, so dtsDesglose holds that single
                // service line.
                string desglose = DatoRegistro("SELECT IdDesglose FROM " + CodigoEmpresa + "" + Documento + " WHERE Id=@Registro", conexion, Registro);
                string cadenaDesgloseMaquinaria = "SELECT * FROM " + CodigoEmpresa + "desgloseservicio WHERE Id=@Desglose";
                if (Aplicacion == "MVC")//Elige el pase de este metodo en WPF o MVC
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDesgloseMaquinaria, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Desglose", desglose);
                    adapter.Fill(dts, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDesgloseMaquinaria, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Desglose", desglose);
                    adapter.Fill(dts, "dtsDesglose");
                }


                // The service machinery record fills dtsMaquinaria under the original Registro
                // key.
                string cadenaMaquinaria = "SELECT * FROM " + CodigoEmpresa + "" + Documento + " WHERE Id=@Registro";
                if (Aplicacion == "MVC")//Elige el pase de este metodo en WPF o MVC
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaMaquinaria, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsMaquinaria");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaMaquinaria, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsMaquinaria");
                }
            }
            else if (Documento == "Venta" || Documento == "Cotizacion" || Documento == "Salida" || Documento == "Devolucion")
            {
                // Sales-side documents share one query set whose tables follow Documento, e.g.
                // E1documentoVenta, E1impuestosVenta, E1desgloseVenta and E1seriesVenta. This
                // first query reads the header alone into a local table, because the balance is
                // needed before the report query can be built.
                SqlDataAdapter adapterConsulta = new SqlDataAdapter("SELECT * FROM " + CodigoEmpresa + "documento" + Documento + " WHERE Folio = @Registro ", conexion);
                adapterConsulta.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                DataTable tabConsulta = new DataTable();
                adapterConsulta.Fill(tabConsulta);
                string saldoletra = Funcion.CantidadEnLetra(Convert.ToDouble(tabConsulta.Rows[0]["Saldo"]), tabConsulta.Rows[0]["CodigoMoneda"].ToString());
                // The amount in words is embedded as the literal SaldoLetra column, so the report
                // reads it from dtsDocumento. Client phones are joined as in the purchase header.
                // D.Colonia is also exposed as ColoniaDireccion, so the branch colony keeps a
                // fixed name beside any Colonia column returned by *.
                string cadenaDatosDocumento = "SELECT '" + saldoletra + "' AS SaldoLetra, (P.Telefono + ' ' + D.Telefono) AS TelCliente, (P.Celular + ' ' + D.Celular) AS CelCliente," +
                    "D.Colonia as ColoniaDireccion, * " +
                    "FROM " + CodigoEmpresa + "documento" + Documento + " C " +
                    "INNER JOIN " + CodigoEmpresa + "clientes P ON P.Codigo = C.ReceptorFacturacion " +
                    "LEFT JOIN " + CodigoEmpresa + "clientesdireccion D ON D.Sucursal = C.SucursalFacturacion " +
                    "AND d.CodigoCliente = P.Codigo  " +
                    "WHERE Folio=@Registro ";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDatosDocumento, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDatosDocumento, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }

                // Tax rows of the folio go to dtsImpuestos, matched on FolioDocumento.
                string cadenaDesgloseImpuestos = "SELECT * FROM " + CodigoEmpresa + "impuestos" + Documento + " WHERE FolioDocumento = @Registro";
                if (Aplicacion == "MVC")//Elige el pase de este metodo en WPF o MVC
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDesgloseImpuestos, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsImpuestos");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDesgloseImpuestos, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsImpuestos");
                }


                // Detail lines with their serials. The series join keeps only Activo serials of
                // the same folio and line number, so NoArticulo comes from the series row and is
                // null for lines without serials. Lines marked Eliminado are excluded, and because
                // <> is not true for a null Estado, lines with no Estado are excluded as well.
                string cadenaVentaDatos = "SELECT E.NumeroArticulo AS NoArticulo, * " +
                                    "FROM " + CodigoEmpresa + "desglose" + Documento + " V " +
                                    "LEFT JOIN " + CodigoEmpresa + "articulos A ON A.Codigo = V.CodigoArticulo " +
                                    "LEFT JOIN " + CodigoEmpresa + "series" + Documento + " E ON E.CodigoArticulo = V.CodigoArticulo " +
                                    "AND E.Estado = 'Activo' AND V.FolioDocumento = E.FolioDocumento " +
                                    "AND V.NumeroArticulo = E.NumeroArticulo " +
                                    "LEFT JOIN " + CodigoEmpresa + "series S ON S.CodigoArticulo = E.CodigoArticulo " +
                                    "AND S.CodigoSerie = E.CodigoSerie   WHERE V.FolioDocumento = @Registro AND V.Estado <> 'Eliminado'";
                if (Aplicacion == "MVC")//Elige el pase de este metodo en WPF o MVC
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaVentaDatos, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaVentaDatos, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDesglose");
                }


                //Datos de la maquina
                string equipo = DatoRegistro("SELECT CodigoEquipo FROM " + CodigoEmpresa + "documento" + Documento + " WHERE Folio=@Registro", conexion, Registro);
                // The equipment code is read from the document header by DatoRegistro, and is ""
                // when the header has none; the equipment row then goes into dtsEquipos. The '' AS
                // CamposEquipos column only reserves a place for the value written next.
                string cadenaEquipos = "SELECT *, '' AS CamposEquipos FROM " + CodigoEmpresa + "equipos WHERE Codigo=@Equipo";
                if (Aplicacion == "MVC")//Elige el pase de este metodo en WPF o MVC
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaEquipos, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Equipo", equipo);
                    adapter.Fill(dts, "dtsEquipos");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaEquipos, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Equipo", equipo);
                    adapter.Fill(dts, "dtsEquipos");
                }
                
                try{
                    // Copies the CamposEquipos setting into the first equipment row only. When the
                    // document has no equipment the table is empty, Rows[0] throws, and the empty
                    // catch leaves dtsEquipos without rows.
                    dts.Tables["dtsEquipos"].Rows[0]["CamposEquipos"] = Funcion.DatoConfiguracion("CamposEquipos", "", "");
                }catch{}




            }
            else if (Documento == "Entrada")
            {
                // Goods receipts read a supplier header the way purchases do. Their detail and
                // taxes, however, come from the Documento-named tables, e.g. E1desgloseEntrada and
                // E1seriesEntrada. No amount in words and no equipment data are loaded for this
                // type.
                string cadenaDatosDocumento = "SELECT (P.Telefono + ' ' + D.Telefono) AS TelCliente, (P.Celular + ' ' + D.Celular) AS CelCliente," +
                    " * FROM " + CodigoEmpresa + "documento" + Documento + " C " +
                    "INNER JOIN " + CodigoEmpresa + "proveedores P ON P.Codigo = C.ReceptorFacturacion " +
                    "LEFT JOIN " + CodigoEmpresa + "proveedoresdireccion D ON D.Sucursal = C.SucursalFacturacion " +
                    "AND D.Codigoproveedor = P.Codigo  " +
                    "WHERE Folio=@Registro ";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDatosDocumento, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDatosDocumento, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }

                // Receipt taxes come from the impuestos table named after Documento, e.g.
                // E1impuestosEntrada, into dtsImpuestos.
                string cadenaDesgloseImpuestos = "SELECT * FROM " + CodigoEmpresa + "impuestos" + Documento + " WHERE FolioDocumento = @Registro";
                if (Aplicacion == "MVC")//Elige el pase de este metodo en WPF o MVC
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDesgloseImpuestos, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsImpuestos");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDesgloseImpuestos, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsImpuestos");
                }


                // Same detail query as the sales group, including the Eliminado filter and the
                // per-serial rows, run against the Entrada tables.
                string cadenaVentaDatos = "SELECT E.NumeroArticulo AS NoArticulo, * " +
                                    "FROM " + CodigoEmpresa + "desglose" + Documento + " V " +
                                    "LEFT JOIN " + CodigoEmpresa + "articulos A ON A.Codigo = V.CodigoArticulo " +
                                    "LEFT JOIN " + CodigoEmpresa + "series" + Documento + " E ON E.CodigoArticulo = V.CodigoArticulo " +
                                    "AND E.Estado = 'Activo' AND V.FolioDocumento = E.FolioDocumento " +
                                    "AND V.NumeroArticulo = E.NumeroArticulo " +
                                    "LEFT JOIN " + CodigoEmpresa + "series S ON S.CodigoArticulo = E.CodigoArticulo " +
                                    "AND S.CodigoSerie = E.CodigoSerie   WHERE V.FolioDocumento = @Registro AND V.Estado <> 'Eliminado'";
                if (Aplicacion == "MVC")//Elige el pase de este metodo en WPF o MVC
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaVentaDatos, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaVentaDatos, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDesglose");
                }



            }
            else if (Documento =="Inventario")
            {
                // Inventory counts use no documento prefix: with E1 the header table is
                // E1Inventario.
                string cadenaDatosDocumento = "SELECT * FROM " + CodigoEmpresa + Documento + " WHERE Folio = @Registro";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDatosDocumento, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaDatosDocumento, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }

                //CAPTURA LOS DATOS DE LOS desglose y series
                string cadenaInventarios = " SELECT D.CodigoArticulo, A.CodigoBarras, A.Descripcion, Existencia, Conteo, Diferencia, CodigoSerie, Cantidad " +
                    "  FROM " + CodigoEmpresa + "inventariodesglose D LEFT JOIN " + CodigoEmpresa + "inventarioseries S ON S.CodigoArticulo = D.CodigoArticulo " +
                    "AND D.FolioInventario = S.FolioInventario AND S.Estado = 'Activo' " +
                    "INNER JOIN " + CodigoEmpresa + "articulos A ON A.Codigo = D.CodigoArticulo " +
                    " WHERE D.FolioInventario = @Registro AND D.Estado = 'Activo'";
                // Each counted article carries its Existencia, Conteo and Diferencia. The LEFT
                // JOIN to active inventarioseries repeats an article once per serial, and the
                // INNER JOIN to articulos drops counts whose article code has no articulos row.
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaInventarios, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDesglose");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaInventarios, Funcion.ConexionBD());
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDesglose");
                }
            }
            else if (Documento == "Cobros")
            {
                // CAPTURA LOS DATOS DEL CABECERO
                string referencia = "Venta";
                // Collections are grouped by FolioGrupo, so here Registro is a group folio and
                // dtsDocumento can hold several rows, one per non-cancelled collection. Each row
                // is joined through FolioVentaCompra to the sale it pays and to that sale's
                // client. The INNER JOINs drop any collection whose sale or client is not found.
                string cadenaCobros = "SELECT (e.Telefono + ' ' + dir.Telefono) AS TelCliente, " +
                    "(e.Celular + ' ' + dir.Celular) AS CelCliente,* " +
                    "FROM " + CodigoEmpresa + Documento + " c INNER JOIN " + CodigoEmpresa + "documento" + referencia + " d ON c.FolioVentaCompra=d.Folio" +
                    " INNER JOIN " + CodigoEmpresa + "clientes e ON e.Codigo = d.ReceptorFacturacion " +
                    " LEFT JOIN " + CodigoEmpresa + "clientesdireccion dir ON dir.CodigoCliente=e.Codigo AND dir.Sucursal = d.SucursalFacturacion" +
                    " WHERE c.FolioGrupo=@Registro AND C.Estado <> 'Cancelado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaCobros, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaCobros, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }
            }else if(Documento == "Pagos"){
                // CAPTURA LOS DATOS DEL CABECERO
                string referencia = "Compra";
                // Payments mirror collections, but against purchases and suppliers and with LEFT
                // JOINs. A payment without a matching purchase or supplier still appears, with
                // null supplier columns.
                string cadenaCobros = "SELECT (e.Telefono + ' ' + dir.Telefono) AS TelCliente, " +
                    "(e.Celular + ' ' + dir.Celular) AS CelCliente,* " +
                    "FROM " + CodigoEmpresa + Documento + " c LEFT JOIN " + CodigoEmpresa + "documento" + referencia + " d ON c.FolioVentaCompra=d.Folio" +
                    " LEFT JOIN " + CodigoEmpresa + "proveedores e ON e.Codigo = d.ReceptorFacturacion " +
                    " LEFT JOIN " + CodigoEmpresa + "proveedoresdireccion dir ON dir.CodigoProveedor=e.Codigo AND dir.Sucursal = d.SucursalFacturacion" +
                    " WHERE c.FolioGrupo=@Registro AND C.Estado <> 'Cancelado'";
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaCobros, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaCobros, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "dtsDocumento");
                }
            }
            else if (Documento == "CorteCaja")
            {
                // CAPTURA LOS DATOS DEL CABECERO
                string cadenaCorteCaja = "SELECT * " +
                    "FROM " + CodigoEmpresa + "cortecaja WHERE Folio = @Registro";
                // Cash-register closings fill tables named CorteCaja and CorteMontos rather than
                // names with the dts prefix, so the layout for this type must bind to those names.
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaCorteCaja, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "CorteCaja");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaCorteCaja, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "CorteCaja");
                }

                // CAPTURA LOS DATOS DEL CABECERO
                string cadenaCorteMontos = "SELECT * " +
                    "FROM " + CodigoEmpresa + "CorteMontos WHERE FolioCorte = @Registro";
                // The amount rows of the closing are matched on FolioCorte, which gives one
                // closing with many amounts.
                if (Aplicacion == "MVC")
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaCorteMontos, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "CorteMontos");
                }
                else
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(cadenaCorteMontos, conexion);
                    adapter.SelectCommand.Parameters.AddWithValue("@Registro", Registro);
                    adapter.Fill(dts, "CorteMontos");
                }
            }



            // Print settings for this document type: configuraciones rows whose Descripcion is
            // Impresion, whose Referencia equals Documento and whose Dato contains Impresion. This
            // step runs for every type. If Documento matched no branch above, the DataSet holds
            // only dtsEmpresa and this table.
            DataTable tabla = Funcion.RegistroConsultado(out Error, "SELECT Dato,Valor FROM [Tabla]configuraciones WHERE Descripcion='Impresion' AND Referencia='" + Documento + "' AND Dato LIKE'%Impresion%'");
            // dtsConfigImpresion always gets exactly one row with these eight string columns, so
            // the report can read its first row even when no setting exists.
            DataTable tabImpresion = new DataTable("dtsConfigImpresion");
            tabImpresion.Columns.Add("ImpresionPagare");
            tabImpresion.Columns.Add("ImpresionMostrarEspacioDesglose");
            tabImpresion.Columns.Add("ImpresionTitulo");
            tabImpresion.Columns.Add("ImpresionOpcional1");
            tabImpresion.Columns.Add("ImpresionOpcional2");
            tabImpresion.Columns.Add("ImpresionOpcional3");
            tabImpresion.Columns.Add("ImpresionOpcional4");
            tabImpresion.Columns.Add("ImpresionOpcional5");
            DataRow row = tabImpresion.NewRow();
            // Each setting row is matched on its exact Dato name and copied into the column of
            // that name. Names outside the eight are ignored, a repeated name keeps the later
            // row's value, and an absent name leaves its column DBNull. For example, rows
            // (ImpresionTitulo, X) and (ImpresionPagare, Y) produce a row with those two columns
            // set and the other six empty.
            for (int i = 0; i < tabla.Rows.Count; i++)
            {
                if (tabla.Rows[i]["Dato"].ToString() == "ImpresionPagare") row["ImpresionPagare"] = tabla.Rows[i]["Valor"].ToString();
                if (tabla.Rows[i]["Dato"].ToString() == "ImpresionMostrarEspacioDesglose") row["ImpresionMostrarEspacioDesglose"] = tabla.Rows[i]["Valor"].ToString();
                if (tabla.Rows[i]["Dato"].ToString() == "ImpresionTitulo") row["ImpresionTitulo"] = tabla.Rows[i]["Valor"].ToString();
                if (tabla.Rows[i]["Dato"].ToString() == "ImpresionOpcional1") row["ImpresionOpcional1"] = tabla.Rows[i]["Valor"].ToString();
                if (tabla.Rows[i]["Dato"].ToString() == "ImpresionOpcional2") row["ImpresionOpcional2"] = tabla.Rows[i]["Valor"].ToString();
                if (tabla.Rows[i]["Dato"].ToString() == "ImpresionOpcional3") row["ImpresionOpcional3"] = tabla.Rows[i]["Valor"].ToString();
                if (tabla.Rows[i]["Dato"].ToString() == "ImpresionOpcional4") row["ImpresionOpcional4"] = tabla.Rows[i]["Valor"].ToString();
                if (tabla.Rows[i]["Dato"].ToString() == "ImpresionOpcional5") row["ImpresionOpcional5"] = tabla.Rows[i]["Valor"].ToString();

            }
            tabImpresion.Rows.Add(row);

            dts.Tables.Add(tabImpresion);

            // The catalog lookups go through a separate helper set to WPF with a fixed database
            // directory, independent of this class's Aplicacion and DireccionBD fields.
            clsAccesoDatosGeneral proceso = new clsAccesoDatosGeneral();
            proceso.Aplicacion = "WPF";
            proceso.DireccionBD = @"C:\Selvenix\PelviVan";
            //ACTUALIZA DATOS DEL RECEPTOR/REMITENTE Y DEL EMISOR
            string descripcionEmisor = "";
            // Each catalog lookup is wrapped on its own. DataSet.Tables returns null for an
            // unknown name and Rows[0] throws on an empty table, so a table, row or column that is
            // not there only leaves that one description as "" without stopping the others. The
            // regimen code comes from the first company row.
            try
            {
                //GATOS FIJOS EMISOR CFDI"
                descripcionEmisor = proceso.wsDatoTablas(out Error, "SELECT Descripcion FROM CatalogosSAT WHERE NombreCatalogo='" + "c_RegimenFiscal" + "' AND Codigo='" + dts.Tables["dtsEmpresa"].Rows[0]["RegimenFiscal"].ToString() + "'", "", "", "", "", "");
            }
            catch
            { }
            //GATOS FIJOS FORMAPAGO"
            string descripcionMetodoPago = "";
            try
            {
                // The payment method, form of payment and CFDI usage codes are read from dtsCFDI.
                // When the DataSet has no table of that name these lookups throw, and their
                // descriptions stay "".
                descripcionMetodoPago = proceso.wsDatoTablas(out Error, "SELECT Descripcion FROM CatalogosSAT WHERE NombreCatalogo='" + "c_MetodoPago" + "' AND Codigo='" + dts.Tables["dtsCFDI"].Rows[0]["MetodoDePago"].ToString() + "'", "", "", "", "", "");
            }
            catch
            { }

            //GATOS FIJOS FAMAPAGO"
            string descripcionFormaPago = "";
            try
            {
                descripcionFormaPago = proceso.wsDatoTablas(out Error, "SELECT Descripcion FROM CatalogosSAT WHERE NombreCatalogo='" + "c_FormaPago" + "' AND Codigo='" + dts.Tables["dtsCFDI"].Rows[0]["FormaDePago"].ToString() + "'", "", "", "", "", "");
            }
            catch
            { }

            //GATOS FIJOS USOCFDI"
            string descripcionUsoCFDI = "";
            try
            {
                descripcionUsoCFDI = proceso.wsDatoTablas(out Error, "SELECT Descripcion FROM CatalogosSAT WHERE NombreCatalogo='" + "c_UsoCFDI" + "' AND Codigo='" + dts.Tables["dtsCFDI"].Rows[0]["UsoCFDI"].ToString() + "'", "", "", "", "", "");
            }
            catch
            { }

            //GATOS FIJOS PAIS"
            string descripcionPais = "";
            try
            {
                // Address descriptions come from the c_CodigoPostal catalog with keys that narrow
                // step by step. The country uses ClavePais, and the state uses ClaveEstado. The
                // municipality uses the municipality plus the state, and the locality uses
                // locality, state and municipality, all taken from the first dtsDocumento row.
                descripcionPais = proceso.wsDatoTablas(out Error, "SELECT DescripcionPais FROM CatalogosSAT WHERE NombreCatalogo='" + "c_CodigoPostal" + "' AND ClavePais='" + dts.Tables["dtsDocumento"].Rows[0]["Pais"].ToString() + "'", "", "", "", "", "");
            }
            catch
            { }

            //GATOS FIJOS ESTADO"
            string descripcionEstado = "";
            try
            {
                descripcionEstado = proceso.wsDatoTablas(out Error, "SELECT DescripcionEstado FROM CatalogosSAT WHERE NombreCatalogo='" + "c_CodigoPostal" + "' AND ClaveEstado='" + dts.Tables["dtsDocumento"].Rows[0]["EntidadFederativa"].ToString() + "'", "", "", "", "", "");
            }
            catch
            { }

            //GATOS FIJOS MUNICIPIO"
            string descripcionMunicipio = "";
            try
            {
                descripcionMunicipio = proceso.wsDatoTablas(out Error, "SELECT DescripcionMunicipio FROM CatalogosSAT WHERE NombreCatalogo='" + "c_CodigoPostal" + "' AND ClaveMunicipio='" + dts.Tables["dtsDocumento"].Rows[0]["Municipio"].ToString() + "' AND ClaveEstado='" + dts.Tables["dtsDocumento"].Rows[0]["EntidadFederativa"].ToString() + "'", "", "", "", "", "");
            }
            catch
            { }

            //GATOS FIJOS LOCALIDAD"
            string descripcionLocalidad = "";
            try
            {
                descripcionLocalidad = proceso.wsDatoTablas(out Error, "SELECT DescripcionLocalidad FROM CatalogosSAT WHERE NombreCatalogo='" + "c_CodigoPostal" + "' AND ClaveLocalidad='" + dts.Tables["dtsDocumento"].Rows[0]["Localidad"].ToString() + "' AND ClaveEstado='" + dts.Tables["dtsDocumento"].Rows[0]["EntidadFederativa"].ToString() + "' AND ClaveMunicipio='" + dts.Tables["dtsDocumento"].Rows[0]["Municipio"].ToString() + "'", "", "", "", "", "");
            }
            catch
            { }
            // Clears the Error text left by the lookups, so their failures do not reach the
            // caller.
            Error = "";
            //ACTUALIZA LOS DATOS
            try
            {
                // Each field is rewritten as "code - description", so a RegimenFiscal C with
                // description D becomes "C - D". A description of exactly "Error" leaves the field
                // unchanged. An empty description, from a lookup that threw, still appends " - "
                // and gives "C - ". Each write is guarded on its own, so a column that is not
                // there skips only that field.
                if (descripcionEmisor != "Error") dts.Tables["dtsEmpresa"].Rows[0]["RegimenFiscal"] = dts.Tables["dtsEmpresa"].Rows[0]["RegimenFiscal"] + " - " + descripcionEmisor;
            }
            catch
            { }
            try
            {
                // The payment-method description looked up from dtsCFDI is also appended to the
                // MetodoDePago column of dtsDocumento.
                if (descripcionMetodoPago != "Error") dts.Tables["dtsDocumento"].Rows[0]["MetodoDePago"] = dts.Tables["dtsDocumento"].Rows[0]["MetodoDePago"] + " - " + descripcionMetodoPago;
            }
            catch
            { }
            try
            {
                // In dtsDocumento the form-of-payment column is FormaPago, while dtsCFDI, the
                // lookup source, names it FormaDePago.
                if (descripcionFormaPago != "Error") dts.Tables["dtsDocumento"].Rows[0]["FormaPago"] = dts.Tables["dtsDocumento"].Rows[0]["FormaPago"] + " - " + descripcionFormaPago;
            }
            catch
            { }
            try
            {
                if (descripcionUsoCFDI != "Error") dts.Tables["dtsDocumento"].Rows[0]["UsoCFDI"] = dts.Tables["dtsDocumento"].Rows[0]["UsoCFDI"] + " - " + descripcionUsoCFDI;
            }
            catch
            { }
            try
            {
                if (descripcionPais != "Error") dts.Tables["dtsDocumento"].Rows[0]["Pais"] = dts.Tables["dtsDocumento"].Rows[0]["Pais"] + " - " + descripcionPais;
            }
            catch
            { }
            try
            {
                if (descripcionEstado != "Error") dts.Tables["dtsDocumento"].Rows[0]["EntidadFederativa"] = dts.Tables["dtsDocumento"].Rows[0]["EntidadFederativa"] + " - " + descripcionEstado;
            }
            catch
            { }
            try
            {
                if (descripcionMunicipio != "Error") dts.Tables["dtsDocumento"].Rows[0]["Municipio"] = dts.Tables["dtsDocumento"].Rows[0]["Municipio"] + " - " + descripcionMunicipio;
            }
            catch
            { }
            try
            {
                if (descripcionLocalidad != "Error") dts.Tables["dtsDocumento"].Rows[0]["Localidad"] = dts.Tables["dtsDocumento"].Rows[0]["Localidad"] + " - " + descripcionLocalidad;
            }
            catch
            { }
            //CFDI
            try
            {
                // Applies the same rewrites to dtsCFDI. The descriptions were read from its codes
                // before any of these writes, so changing those codes here does not affect what
                // was looked up.
                if (descripcionMetodoPago != "Error") dts.Tables["dtsCFDI"].Rows[0]["MetodoDePago"] = dts.Tables["dtsCFDI"].Rows[0]["MetodoDePago"] + " - " + descripcionMetodoPago;
            }
            catch
            { }
            try
            {
                if (descripcionEmisor != "Error") dts.Tables["dtsCFDI"].Rows[0]["RegimenFiscal"] = dts.Tables["dtsCFDI"].Rows[0]["RegimenFiscal"] + " - " + descripcionEmisor;
            }
            catch
            { }
            try
            {
                if (descripcionUsoCFDI != "Error") dts.Tables["dtsCFDI"].Rows[0]["UsoCFDI"] = dts.Tables["dtsCFDI"].Rows[0]["UsoCFDI"] + " - " + descripcionUsoCFDI;
            }
            catch
            { }
            try
            {
                if (descripcionFormaPago != "Error") dts.Tables["dtsCFDI"].Rows[0]["FormaDePago"] = dts.Tables["dtsCFDI"].Rows[0]["FormaDePago"] + " - " + descripcionFormaPago;
            }
            catch
            { }
            // The address enrichment is repeated for dtsRemitente and then for dtsDestinatario,
            // reusing the four description variables. Each block reads its keys from the first row
            // of its own table and writes back only to that table.
            try
            {

                //GATOS FIJOS PAIS
                try
                {
                    // Sender keys come from the first dtsRemitente row, with the same catalog
                    // narrowing used for the document address.
                    descripcionPais = proceso.wsDatoTablas(out Error, "SELECT DescripcionPais FROM CatalogosSAT WHERE NombreCatalogo='" + "c_CodigoPostal" + "' AND ClavePais='" + dts.Tables["dtsRemitente"].Rows[0]["Pais"].ToString() + "'", "", "", "", "", "");
                }
                catch
                { }
                //GATOS FIJOS ESTADO"
                try
                {
                    descripcionEstado = proceso.wsDatoTablas(out Error, "SELECT DescripcionEstado FROM CatalogosSAT WHERE NombreCatalogo='" + "c_CodigoPostal" + "' AND ClaveEstado='" + dts.Tables["dtsRemitente"].Rows[0]["EntidadFederativa"].ToString() + "'", "", "", "", "", "");
                }
                catch
                { }

                //GATOS FIJOS MUNICIPIO"
                try
                {
                    descripcionMunicipio = proceso.wsDatoTablas(out Error, "SELECT DescripcionMunicipio FROM CatalogosSAT WHERE NombreCatalogo='" + "c_CodigoPostal" + "' AND ClaveMunicipio='" + dts.Tables["dtsRemitente"].Rows[0]["Municipio"].ToString() + "' AND ClaveEstado='" + dts.Tables["dtsRemitente"].Rows[0]["EntidadFederativa"].ToString() + "'", "", "", "", "", "");
                }
                catch
                { }

                //GATOS FIJOS LOCALIDAD"
                try
                {
                    descripcionLocalidad = proceso.wsDatoTablas(out Error, "SELECT DescripcionLocalidad FROM CatalogosSAT WHERE NombreCatalogo='" + "c_CodigoPostal" + "' AND ClaveLocalidad='" + dts.Tables["dtsRemitente"].Rows[0]["Localidad"].ToString() + "' AND ClaveEstado='" + dts.Tables["dtsRemitente"].Rows[0]["EntidadFederativa"].ToString() + "' AND ClaveMunicipio='" + dts.Tables["dtsRemitente"].Rows[0]["Municipio"].ToString() + "'", "", "", "", "", "");
                }
                catch
                { }
                // Clears Error again after the sender lookups.
                Error = "";
                //ACTUALIZA LOS DATOS
                try
                {
                    // The same "code - description" rewrite with the "Error" check, each sender
                    // field guarded on its own.
                    if (descripcionPais != "Error") dts.Tables["dtsRemitente"].Rows[0]["Pais"] = dts.Tables["dtsRemitente"].Rows[0]["Pais"] + " - " + descripcionPais;
                }
                catch
                { }
                try
                {
                    if (descripcionEstado != "Error") dts.Tables["dtsRemitente"].Rows[0]["EntidadFederativa"] = dts.Tables["dtsRemitente"].Rows[0]["EntidadFederativa"] + " - " + descripcionEstado;
                }
                catch
                { }
                try
                {
                    if (descripcionMunicipio != "Error") dts.Tables["dtsRemitente"].Rows[0]["Municipio"] = dts.Tables["dtsRemitente"].Rows[0]["Municipio"] + " - " + descripcionMunicipio;
                }
                catch
                { }
                try
                {
                    if (descripcionLocalidad != "Error") dts.Tables["dtsRemitente"].Rows[0]["Localidad"] = dts.Tables["dtsRemitente"].Rows[0]["Localidad"] + " - " + descripcionLocalidad;
                }
                catch
                { }

                //----
                //GATOS FIJOS PAIS
                try
                {
                    // Recipient keys come from the first dtsDestinatario row.
                    descripcionPais = proceso.wsDatoTablas(out Error, "SELECT DescripcionPais FROM CatalogosSAT WHERE NombreCatalogo='" + "c_CodigoPostal" + "' AND ClavePais='" + dts.Tables["dtsDestinatario"].Rows[0]["Pais"].ToString() + "'", "", "", "", "", "");
                }
                catch
                { }
                //GATOS FIJOS ESTADO"
                try
                {
                    descripcionEstado = proceso.wsDatoTablas(out Error, "SELECT DescripcionEstado FROM CatalogosSAT WHERE NombreCatalogo='" + "c_CodigoPostal" + "' AND ClaveEstado='" + dts.Tables["dtsDestinatario"].Rows[0]["EntidadFederativa"].ToString() + "'", "", "", "", "", "");
                }
                catch
                { }
                //GATOS FIJOS MUNICIPIO"
                try
                {
                    descripcionMunicipio = proceso.wsDatoTablas(out Error, "SELECT DescripcionMunicipio FROM CatalogosSAT WHERE NombreCatalogo='" + "c_CodigoPostal" + "' AND ClaveMunicipio='" + dts.Tables["dtsDestinatario"].Rows[0]["Municipio"].ToString() + "' AND ClaveEstado='" + dts.Tables["dtsDestinatario"].Rows[0]["EntidadFederativa"].ToString() + "'", "", "", "", "", "");
                }
                catch
                { }
                //GATOS FIJOS LOCALIDAD"
                try
                {
                    descripcionLocalidad = proceso.wsDatoTablas(out Error, "SELECT DescripcionLocalidad FROM CatalogosSAT WHERE NombreCatalogo='" + "c_CodigoPostal" + "' AND ClaveLocalidad='" + dts.Tables["dtsDestinatario"].Rows[0]["Localidad"].ToString() + "' AND ClaveEstado='" + dts.Tables["dtsDestinatario"].Rows[0]["EntidadFederativa"].ToString() + "' AND ClaveMunicipio='" + dts.Tables["dtsDestinatario"].Rows[0]["Municipio"].ToString() + "'", "", "", "", "", "");
                }
                catch
                { }
                // Last reset. Nothing after this point assigns Error, so DatosReporte returns it
                // empty.
                Error = "";

                //ACTUALIZA LOS DATOS
                try
                {
                    if (descripcionPais != "Error") dts.Tables["dtsDestinatario"].Rows[0]["Pais"] = dts.Tables["dtsDestinatario"].Rows[0]["Pais"] + " - " + descripcionPais;
                }
                catch
                { }
                try
                {
                    if (descripcionEstado != "Error") dts.Tables["dtsDestinatario"].Rows[0]["EntidadFederativa"] = dts.Tables["dtsDestinatario"].Rows[0]["EntidadFederativa"] + " - " + descripcionEstado;
                }
                catch
                { }
                try
                {
                    if (descripcionMunicipio != "Error") dts.Tables["dtsDestinatario"].Rows[0]["Municipio"] = dts.Tables["dtsDestinatario"].Rows[0]["Municipio"] + " - " + descripcionMunicipio;
                }
                catch
                { }
                try
                {
                    if (descripcionLocalidad != "Error") dts.Tables["dtsDestinatario"].Rows[0]["Localidad"] = dts.Tables["dtsDestinatario"].Rows[0]["Localidad"] + " - " + descripcionLocalidad;
                }
                catch
                { }
            }
            catch
            { }
            try
            {
                // For a Comprobante table of version 3.2, empty sender and recipient tables each
                // receive one placeholder row. Its Localidad comes from the document's
                // DescripcionFallo, its Calle is CONOCIDO, and its Pais is already in "code -
                // description" form, because these rows are added after the enrichment and are not
                // rewritten. Any table or column that is not there makes this block throw into the
                // empty catch.
                if (dts.Tables["Comprobante"].Rows[0]["Version"].ToString() == "3.2")
                {
                    DataRow fila = null;
                    // Only a table with no rows gets the placeholder, so existing sender data is
                    // never replaced.
                    if (dts.Tables["dtsRemitente"].Rows.Count == 0)
                    {
                        fila = dts.Tables["dtsRemitente"].NewRow();
                        fila["Localidad"] = dts.Tables["dtsDocumento"].Rows[0]["DescripcionFallo"].ToString();
                        fila["Calle"] = "CONOCIDO";
                        fila["Pais"] = "MEX - MEXICO";
                        dts.Tables["dtsRemitente"].Rows.Add(fila);
                    }
                    if (dts.Tables["dtsDestinatario"].Rows.Count == 0)
                    {
                        fila = dts.Tables["dtsDestinatario"].NewRow();
                        fila["Localidad"] = dts.Tables["dtsDocumento"].Rows[0]["DescripcionFallo"].ToString();
                        fila["Calle"] = "CONOCIDO";
                        fila["Pais"] = "MEX - MEXICO";
                        dts.Tables["dtsDestinatario"].Rows.Add(fila);
                    }

                }
            }
            catch { }

            // The result holds dtsEmpresa, the tables of the matched document branch and
            // dtsConfigImpresion, with codes enriched wherever the lookups succeeded.
            return dts;
        }

        private string DatoRegistro(string consulta, string conexion, string Registro)
        {
            using (SqlConnection cn = new SqlConnection(conexion))
            using (SqlCommand cmd = new SqlCommand(consulta, cn))
            {
                cmd.Parameters.AddWithValue("@Registro", Registro);
                cn.Open();
                object dato = cmd.ExecuteScalar();
                return dato == null ? "" : dato.ToString();
            }
        }
        #endregion
        /// <summary>
        /// These initializers read the App session values once, when clsImprimir is constructed, so
        /// an existing instance does not see later session changes. Aplicacion selects the branches
        /// and the logo step; DireccionBD and Codigo form the logo path.
        /// </summary>
        string Aplicacion = App.SessionAplicacion;
        string DireccionBD = App.SessionDireccionBD;
        string Codigo = App.SessionCodigo;
    }

}
