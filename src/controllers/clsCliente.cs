/*
 * Passes calls from the controllers to ClienteModelo to read a customer and to read or change the
 * customer's preferential price, returning the model's result unchanged.
 */
using PelviVan.models;
using System.Data;

namespace PelviVan.controllers
{
    class clsCliente
    {
        private ClienteModelo model;

        public clsCliente()
        {
            model = new ClienteModelo();
        }

        public DataTable ObtenerCliente(string CodigoCliente)
        {
            DataTable dt = model.buscarCliente(CodigoCliente);

            return dt;
        }

        public string actualizarPrecioPreferente(string codigoCliente, string pPreferente)
        {
            return model.cambiarPrecioPreferente(codigoCliente, pPreferente);
        }

        public string getPrecioPreferente(string CodigoCliente)
        {
            return model.obtenerPrecioPreferente(CodigoCliente);
        }
    }
}
