/*
 * Creates a clsWpfModelo when built and uses it to list the breakdown rows of a sale document. It
 * also makes random folio strings.
 */
using PelviVan.clsOpravy;
using PelviVan.clsSelvenix;
using System;
using System.Data;
using System.Linq;

namespace PelviVan.controllers
{
    class clsDesglose
    {
        const string doc = "DocumentoVenta";
        private Random random = new Random();
        /// <summary>
        /// Folios are 15 characters drawn at random, with replacement, from this 62-character pool,
        /// so two calls can return the same value.
        /// </summary>
        private const string pool = "abcdefghijklmnopqrstuvwyxzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private const int length = 15;
        private const string docVenta = "venta";
        private clsWpfModelo model;
        private string error;
        public clsDesglose() {       
            crearModelo();
        }

        void crearModelo()
        {
            model = new clsWpfModelo();
        }

        void prepararDesglose(DataTable articulo)            
        {
            var folio = obtenerFolio();
        }
        public string obtenerFolio()
        {
            var generador = Enumerable.Range(0, length).Select(x => pool[random.Next(0, pool.Length)]);
            return new string(generador.ToArray());
        }

        public DataTable obtenerDesgloseVenta()
        {
            DataTable desgloses;
            string noVenta = "11";
            // Always asks for sale number "11" with document type "venta"; any error text the
            // model returns is stored in the error field.
            model.ListarDesgloseDocumento(out error, out desgloses, noVenta, docVenta);
            return desgloses;
        }
    }
}
