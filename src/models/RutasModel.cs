/*
 * Lists the route codes of the Rutas table as strings. When there are no routes the list holds a
 * single empty string, so callers always get at least one item.
 */
using PelviVan.clsSelvenix;
using System;
using System.Collections.Generic;
using System.Data;

namespace PelviVan.models
{
    class RutasModel
    {
        private string error;
        const string tabla = "Rutas";
        const string camposSeleccionados = "Codigo";

        private clsAccesoDatos ad;
        public RutasModel()
        {
            ad = new clsAccesoDatos();
        }

        public List<String> obtenerRutas()
        {
            List<string> rutas = new List<string>();
            string consulta = string.Format("SELECT {0} FROM [Tabla]{1}", camposSeleccionados, tabla);

            DataTable dt = ad.RegistroConsultado(out error, consulta);
            if(dt.Rows.Count > 0) {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each Codigo is converted with ToString, so a NULL code becomes an empty
                    // string.
                    string ruta = dt.Rows[i][camposSeleccionados].ToString();
                    rutas.Add(ruta);
                }
            }
            else
            {
                rutas.Add("");
            }
            return rutas;
        }
    }
}
