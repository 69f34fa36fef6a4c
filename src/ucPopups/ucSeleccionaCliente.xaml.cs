using PelviVan.controllers;
using PelviVan.models;
using System;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Datos del encabezado del documento para el cliente elegido, tomados de los valores del
    /// documento: [3] precio preferente, [4] vendedor, [5] ruta, [8] acumular, [11]
    /// observaciones y [12] a [16] los adicionales. Las casillas sin valor en el documento siguen
    /// su configuración (Acumular y InventarioArticulos de Venta, CapturarPreferido de Compra).
    /// </summary>
    public partial class ucSeleccionaCliente : UserControl
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public ucSeleccionaCliente(string[] ValoresDocumento)
        {
            InitializeComponent();
            try
            {
                cmbRuta.ItemsSource = new clsRutas().obtenerRutas();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucSeleccionaCliente.Rutas");
            }
            cmbPrecioPreferente.ItemsSource = new[] { "PrecioVentaPieza", "Precio1", "Precio2", "Precio3", "Precio4", "Precio5" };

            cmbPrecioPreferente.Text = ValoresDocumento[3] ?? "";
            txtVendedor.Text = ValoresDocumento[4] ?? "";
            cmbRuta.SelectedValue = ValoresDocumento[5];
            TxtObservaciones.Text = ValoresDocumento[11] ?? "";
            TextBox[] Adicionales = { txtAdicional1, txtAdicional2, txtAdicional3, txtAdicional4, txtAdicional5 };
            for (int i = 0; i < Adicionales.Length; i++)
                Adicionales[i].Text = ValoresDocumento[12 + i] ?? "";

            ConfiguracionModel Configuracion = new ConfiguracionModel();
            Acumular__Venta__Checkbox.IsChecked = ValoresDocumento[8] != null ? ValoresDocumento[8] == "true" : Configuracion.obtenerConfiguracionCheckbox("Acumular", "Venta");
            CapturarPreferido___Compra__Checkbox.IsChecked = Configuracion.obtenerConfiguracionCheckbox("CapturarPreferido", "Compra");
            InventarioArticulos__Invetario__Checkbox.IsChecked = Configuracion.obtenerConfiguracionCheckbox("InventarioArticulos", "Venta");
        }
    }
}
