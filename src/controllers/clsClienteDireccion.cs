/*
 * Forwards reads and updates of a single customer-address field to ClientesDireccionModel, passing
 * the field name as given and returning the model's string result.
 */
using PelviVan.models;


namespace PelviVan.controllers
{
    class clsClienteDireccion
    {
        private ClientesDireccionModel model;

        public clsClienteDireccion()
        {
            model = new ClientesDireccionModel();
        }

        public string buscarClienteDireccionAttr(string codigoCliente, string campoParaBuscar)
        {
            return model.buscarClienteDireccionAttr(codigoCliente, campoParaBuscar);
        }

        public string cambiarClienteDireccion(string codigoCliente, string campoParaActualizar, string valor)
        {
            return model.cambiarClienteDireccion(codigoCliente, campoParaActualizar, valor);
        }
    }
}
