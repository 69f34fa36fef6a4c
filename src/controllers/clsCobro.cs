/*
 * Applies one cash amount to a list of selected sale documents, one row at a time, in the order
 * given. For each row it reads the document's current balance and registers a payment through the
 * finance component for the part the remaining cash covers. After the loop it updates the group
 * total for the consecutive folio and alerts the user if that update fails.
 */
using PelviVan.models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Windows;

namespace PelviVan.controllers
{
    class clsCobro
    {
        CobroModel model;

        const string tipoDeCobro = "Cobro";

        private ModeloOpravy.clsOpravy.clsFinanzas Finanzas;

        DocumentoVentaModel DocumentoVentaModel;

        public clsCobro () 
        {
            model = new CobroModel();
            Finanzas = new ModeloOpravy.clsOpravy.clsFinanzas();
            DocumentoVentaModel = new DocumentoVentaModel();
        }

        /// <summary>
        /// Rows need not have every column: a missing ReceptorFacturacion falls back to the session
        /// client, and a missing Folio falls back to folioConsecutivo.
        /// </summary>
        public void cobrarNotas(IList selected, string tipoCobro, string efectivoTotal, string saldo, string observaciones, string horaYFecha, string folioConsecutivo)
        {
            List<string> numero = new List<string>();
            List<string> noTransaccion = new List<string>();
            string json = "";

            double efectivo = Convert.ToDouble(efectivoTotal);

            foreach (DataRowView item in selected)
            {
                string clienteCobroFolio = item.Row.Table.Columns.Contains("ReceptorFacturacion") ? item["ReceptorFacturacion"].ToString() : App.SessionCodigoCliente;
                string datoFolio = item.Row.Table.Columns.Contains("Folio") ? item["Folio"].ToString() : folioConsecutivo;
                double saldoObtenido = DocumentoVentaModel.obtenerSaldo(datoFolio);

                // Rows with no balance, or reached after the cash is used up, are skipped and get
                // no payment.
                if(efectivo > 0 && saldoObtenido > 0)
                {
                   // The payment is the smaller of cash and balance, and the leftover cash is what
                   // is reported as the remaining amount. Example: cash 500 with balances 300 and
                   // 400 gives a first payment of 300 with 200 left over, then a second payment of
                   // 200 with 0 left over.
                   double monto = efectivo >= saldoObtenido ? saldoObtenido : efectivo;
                   double saldoRestante = efectivo >= saldoObtenido ? efectivo - saldoObtenido : 0;

                    decimal m_efectivo = 0;
                    // Only payment type "100" fills the cash amount; other types pass 0.
                    if(tipoCobro == "100") //Efectivo
                        m_efectivo = Convert.ToDecimal(monto);

                    Finanzas.RegistrarAbono(
                        out json, 
                        "Cobros", 
                        "", 
                        horaYFecha, 
                        horaYFecha, 
                        clienteCobroFolio,
                        saldoRestante.ToString(),
                        monto.ToString(), 
                        tipoCobro,
                        App.SessionTipoMoneda, 
                        App.SessionTipoCambio, 
                        observaciones, 
                        "", 
                        "",
                        App.SessionFolioCaja,
                        "", 
                        "Abono", 
                        datoFolio, 
                        "Venta", 
                        "Activo", 
                        App.SessionValor02Dialogo, 
                        "",
                        App.SessionValor01Dialogo,
                        "", 
                        "",
                        App.SessionCurrentUser, 
                        "", 
                        App.SessionCurrentUser,
                        m_efectivo
                        );

                    // The full balance is subtracted even when it exceeds the cash, so the amount
                    // can go negative; the check above then skips every later row.
                    efectivo = efectivo - saldoObtenido;
                }
            }

            if (!model.actualizarAbonoTotalGrupo(folioConsecutivo))
            {
                Helper.logger.Debug("Error actualizando el abono total de grupo Folio Consecutivo {0}", folioConsecutivo);
                MessageBox.Show("Error actualizando el abono total grupo");
            }
        }

    }
}
