using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace PelviVan.controllers
{
    /// <summary>
    /// Sincroniza una tabla con el servidor: construida con Subir en false descarga la tabla y
    /// aplica sus registros a la tabla local; con true sube los registros locales.
    /// </summary>
    class SyncConfiguracion : SyncDocuments
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly bool Subir;
        private readonly clsSelvenix.clsAccesoDatos ad = new clsSelvenix.clsAccesoDatos();

        public SyncConfiguracion(bool Subir)
        {
            this.Subir = Subir;
        }

        /// <summary>
        /// Tabla de la empresa CodigoEmpresa (sin su prefijo 'E'). Al descargar, cada registro
        /// reemplaza al local con la misma llave; con Actualizar en false solo se quita el local
        /// (registros cancelados), y con ArtExis solo se actualizan las existencias.
        /// </summary>
        public void SincronizarTablas(out string Error, string Tabla, string CodigoEmpresa, string Condicion = "", string SeleccionCampos = "*", bool Actualizar = true, bool ArtExis = false)
        {
            string Empresa = App.SessionEmpresaPrefix + CodigoEmpresa;
            if (Subir)
                SubirTabla(out Error, Tabla, Empresa, Empresa + Tabla, Condicion, SeleccionCampos);
            else
                DescargarTabla(out Error, "DescargarTabla", Tabla, Empresa, Empresa + Tabla, Condicion, SeleccionCampos, Actualizar, ArtExis);
        }

        /// <summary>
        /// Como SincronizarTablas, para las tablas comunes a todas las empresas, que el servicio
        /// atiende con la empresa "E0001" (como clsAccesoDatosGeneral.wsDatoTablas).
        /// </summary>
        public void SincronizarTablasGeneral(out string Error, string Tabla, string Condicion = "", string SeleccionCampos = "*", bool Actualizar = true)
        {
            if (Subir)
                SubirTabla(out Error, Tabla, "E0001", Tabla, Condicion, SeleccionCampos);
            else
                DescargarTabla(out Error, "DescargarTablaGeneral", Tabla, "E0001", Tabla, Condicion, SeleccionCampos, Actualizar, false);
        }

        private void DescargarTabla(out string Error, string Metodo, string Tabla, string Empresa, string TablaLocal, string Condicion, string SeleccionCampos, bool Actualizar, bool ArtExis)
        {
            Error = "";
            try
            {
                string Respuesta = deserializarBase64(ad.wsDescargaXml(out Error, Metodo, "", App.SessionUsuario, App.SessionContrasenaUsuario, Empresa, Tabla, Condicion, SeleccionCampos));
                if (Respuesta == "" || !Respuesta.TrimStart().StartsWith("<"))
                {
                    Error = Respuesta == "" ? "Error: sin respuesta al descargar " + Tabla : Respuesta;
                    return;
                }
                DataSet Datos = new DataSet();
                Datos.ReadXml(new StringReader(Respuesta));
                if (Datos.Tables.Count == 0) return;
                // Una huella cambiada aquí desde la última sincronización es la que la siguiente
                // subida envía (HuellasModelo, HuellasUsuariosModelo): la descarga no la reemplaza.
                string Pendientes = Tabla.EndsWith("huellas", StringComparison.OrdinalIgnoreCase) ? ad.DatoConfiguracion("UltimaSincronizacion", "", "") : "";
                AplicarRegistros(out Error, Datos.Tables.Contains(Tabla) ? Datos.Tables[Tabla] : Datos.Tables[0], TablaLocal, Empresa, Actualizar, ArtExis, Pendientes);
            }
            catch (Exception ex)
            {
                Error = "Error al descargar " + Tabla + ": " + ex.Message;
                logger.Error(ex, Error);
            }
        }

        /// <summary>
        /// Escribe los registros descargados en la tabla local. La llave es la llave primaria de
        /// la tabla local; solo se escriben las columnas que existen en las dos tablas. Con
        /// Pendientes (una fecha), el registro local modificado desde esa fecha se conserva.
        /// </summary>
        private void AplicarRegistros(out string Error, DataTable Descargados, string TablaLocal, string Empresa, bool Actualizar, bool ArtExis, string Pendientes = "")
        {
            Error = "";
            string ConsultaColumnas = "SELECT c.name AS Nombre, c.is_identity AS Identidad, " +
                "CAST(CASE WHEN ic.column_id IS NULL THEN 0 ELSE 1 END AS bit) AS Llave FROM sys.columns c " +
                "LEFT JOIN sys.indexes i ON i.object_id = c.object_id AND i.is_primary_key = 1 " +
                "LEFT JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id AND ic.column_id = c.column_id " +
                "WHERE c.object_id = OBJECT_ID(@p0)";
            DataTable Columnas = ad.RegistroConsultado(out Error, ConsultaColumnas, TablaLocal);
            if (Columnas == null || Columnas.Rows.Count == 0)
            {
                Error = "Error: no existe la tabla local " + TablaLocal + " " + Error;
                return;
            }
            List<DataRow> Comunes = Columnas.AsEnumerable().Where(c => Descargados.Columns.Contains(c["Nombre"].ToString())).ToList();
            List<string> Llave = Comunes.Where(c => (bool)c["Llave"]).Select(c => c["Nombre"].ToString()).ToList();
            if (Llave.Count == 0)
            {
                Error = "Error: la tabla " + TablaLocal + " no tiene llave para sincronizar";
                return;
            }
            bool Identidad = Comunes.Any(c => (bool)c["Identidad"]);
            List<string> Campos = Comunes.Select(c => c["Nombre"].ToString())
                .Where(c => !ArtExis || Llave.Contains(c) || c.StartsWith("Existencias") || c == "FechaModificacionExistencias").ToList();
            string Donde = " WHERE " + string.Join(" AND ", Llave.Select(c => "[" + c + "] = @p" + Campos.IndexOf(c)));
            string Conservar = Pendientes == "" ? "" : " AND (FechaModificacion IS NULL OR FechaModificacion < @p" + Campos.Count + ")";

            foreach (DataRow Registro in Descargados.Rows)
            {
                object[] Valores = Campos.Select(c => Registro[c]).Concat(Pendientes == "" ? new object[0] : new object[] { Pendientes }).ToArray();
                string Resultado;
                if (ArtExis)
                    Resultado = ad.RegistroModificado("UPDATE " + TablaLocal + " SET " +
                        string.Join(", ", Campos.Where(c => !Llave.Contains(c)).Select(c => "[" + c + "] = @p" + Campos.IndexOf(c))) + Donde, "", Empresa, Valores);
                else
                {
                    Resultado = ad.RegistroModificado("DELETE FROM " + TablaLocal + Donde + Conservar, "", Empresa, Valores);
                    if (Resultado != null && Actualizar)
                        Resultado = ad.RegistroModificado((Identidad ? "SET IDENTITY_INSERT " + TablaLocal + " ON; " : "") +
                            (Conservar == "" ? "" : "IF NOT EXISTS (SELECT * FROM " + TablaLocal + Donde + ") ") + "INSERT INTO " + TablaLocal + " (" + string.Join(", ", Campos.Select(c => "[" + c + "]")) + ") VALUES (" +
                            string.Join(", ", Campos.Select((c, i) => "@p" + i)) + ")" +
                            (Identidad ? "; SET IDENTITY_INSERT " + TablaLocal + " OFF" : ""), "", Empresa, Valores);
                }
                if (Resultado == null) Error = "Error al guardar en " + TablaLocal;
            }
        }

        /// <summary>
        /// Sube los registros locales de la tabla que cumplen la condición.
        /// </summary>
        private void SubirTabla(out string Error, string Tabla, string Empresa, string TablaLocal, string Condicion, string SeleccionCampos)
        {
            string Donde = Condicion.Trim() == "" || Condicion.TrimStart().StartsWith("WHERE", StringComparison.OrdinalIgnoreCase) ? Condicion : " WHERE " + Condicion;
            DataTable Registros = ad.RegistroConsultado(out Error, "SELECT " + SeleccionCampos + " FROM " + TablaLocal + Donde);
            if (Registros == null || Registros.Rows.Count == 0) return;
            Registros.TableName = Tabla;
            string Datos = serializarBase64(datasetToXml(new List<DataTable> { Registros }));
            try
            {
                string Respuesta = deserializarBase64(ad.wsDescargaXml(out Error, "SubirDatos", "", App.SessionUsuario, App.SessionContrasenaUsuario, Empresa, Tabla, "", Datos));
                if (Respuesta == "" || Respuesta.Contains("Error") || Respuesta.Contains("error"))
                    Error = "Error al subir " + Tabla + ": " + Respuesta;
            }
            catch (Exception ex)
            {
                Error = "Error al subir " + Tabla + ": " + ad.VerificarDatosSubidaBajada(App.SessionUsuario, App.SessionContrasenaUsuario, Empresa, Datos, app);
                logger.Error(ex, Error);
            }
        }
    }
}
