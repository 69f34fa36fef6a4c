/*
 * Gets route names by passing the call straight to a RutasModel created with the object.
 */
using PelviVan.models;
using System.Collections.Generic;

namespace PelviVan.controllers
{
    class clsRutas
    {
        RutasModel model;
        public clsRutas()
        {
            model = new RutasModel();
        }

        public List<string> obtenerRutas()
        {
            return model.obtenerRutas();
        }
    }
}
