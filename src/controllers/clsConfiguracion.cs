/*
 * Passes configuration reads and writes straight to ConfiguracionModel. One pair of methods
 * handles checkbox values and the other pair handles any other value, each looked up by dato,
 * referencia and usuario.
 */
using PelviVan.models;

namespace PelviVan.controllers
{
    class clsConfiguracion
    {
        private ConfiguracionModel model;
        public clsConfiguracion() {
            model = new ConfiguracionModel();

    }
        
        /// <summary>
        /// Readers may leave out referencia and usuario, which then default to empty strings.
        /// </summary>
        public bool obtenerConfiguracionCheckbox(string dato, string referencia = "", string usuario = "")
        {
            return model.obtenerConfiguracionCheckbox(dato, referencia, usuario);
        }
        public bool actualizarConfiguracionCheckbox(string valor, string dato, string referencia, string usuario = "")
        {
            return model.editarConfiguracionCheckbox(valor, dato, referencia, usuario);
        }

      

        public string obtenerConfiguracionNoBoleana(string dato, string referencia = "", string usuario = "")
        {
            return model.obtenerConfiguracionNoBoleana(dato, referencia, usuario);
        }
        /// <summary>
        /// Unlike the checkbox update, this returns the model's string result instead of a success
        /// flag.
        /// </summary>
        public string actualizarConfiguracionNoBoleana(string valor, string dato, string referencia, string usuario = "")
        {
            return model.editarConfiguracionNoBoleana(valor, dato, referencia, usuario);
        }


    }
}
