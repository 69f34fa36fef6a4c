-- Seed of the web-service stand-in (stubs/ServidorWeb), run once when its database is created.
-- Blocks without the company prefix fill the common tables; blocks with it run for each
-- company of empresas, with the prefix replaced by its code. Passwords are written here as typed at the login; the
-- stand-in stores them the way the program does (clsAccesoDatosGeneral.Encriptar).
INSERT INTO empresas (Codigo, Sucursal, NombreComercial, RazonSocial, Rfc, RegimenFiscal, logotipo, Estado, FechaCreacion, FechaModificacion) VALUES
    ('E0001', 'MATRIZ', 'Abarrotes La Esquina', 'ABARROTES LA ESQUINA SA DE CV', 'AES010101AAA', '601', '', 'Activo', '2026-01-01', '2026-01-01'),
    ('E0002', 'CENTRO', 'Papeleria El Centro', 'PAPELERIA EL CENTRO SA DE CV', 'PEC010101AAA', '601', '', 'Activo', '2026-01-01', '2026-01-01')
GO
-- admin: every permission, in both companies; supervises the others; no price limits.
-- cajero: the till under supervision (Caja = 'Supervisado'), no discounts or price changes, and
-- prices between Precio2 and Precio1. vendedor: sells and sends sales without charging them
-- (no CobrosCrear).
INSERT INTO usuarios (Usuario, CodigoEmpresa, Contrasena, Nombre, Estado, ClientesConsultar, ClientesModificar, ArticulosConsultar,
    CobrosConsultar, CobrosCrear, DatosSubir, MostrarCostos, Caja, DescuentoVentasModificar, PrecioVentasModificar, ReimprimirDocumentos,
    SalidasModificar, VentasCancelar, VentasModificar, TicketConsultar, NotaPendiente, NotaVencida, LimiteCredito, EstatusSuspendido,
    AprobacionCreditos, FacturasCancelar, CreditosCancelar, EfectivoAvisoCaja, EfectivoMaximoCaja, LimiteInferiorPrecio, LimiteSuperiorPrecio,
    FechaCreacion, FechaModificacion) VALUES
    ('admin', 'E0001', 'admin', 'Administrador', 'Activo', '1', '1', '1', '1', '1', '1', '1', '1', '1', '1', '1', '1', '1', '1', '1',
        '1', '1', '1', '1', '1', '1', '1', 0, 0, '', '', '2026-01-01', '2026-01-01'),
    ('admin', 'E0002', 'admin', 'Administrador', 'Activo', '1', '1', '1', '1', '1', '1', '1', '1', '1', '1', '1', '1', '1', '1', '1',
        '1', '1', '1', '1', '1', '1', '1', 0, 0, '', '', '2026-01-01', '2026-01-01'),
    ('cajero', 'E0001', 'cajero', 'Cajero', 'Activo', '1', '0', '1', '1', '1', '1', '0', 'Supervisado', '0', '0', '0', '1', '0', '1', '1',
        '0', '0', '0', '0', '0', '0', '0', 0, 0, 'Precio2', 'Precio1', '2026-01-01', '2026-01-01'),
    ('vendedor', 'E0001', 'vendedor', 'Vendedor', 'Activo', '1', '0', '1', '1', '0', '1', '0', '1', '0', '0', '0', '1', '0', '1', '1',
        '0', '0', '0', '0', '0', '0', '0', 0, 0, '', '', '2026-01-01', '2026-01-01')
GO
INSERT INTO CatalogosSAT (NombreCatalogo, Codigo, Descripcion, ClavePais, DescripcionPais, ClaveEstado, DescripcionEstado,
    ClaveMunicipio, DescripcionMunicipio, ClaveLocalidad, DescripcionLocalidad) VALUES
    ('c_Estado', 'JAL', 'Jalisco', 'MEX', 'México', '', NULL, '', NULL, '', NULL),
    ('c_Estado', 'CMX', 'Ciudad de México', 'MEX', 'México', '', NULL, '', NULL, '', NULL),
    ('c_Municipio', '039', 'Guadalajara', '', NULL, 'JAL', 'Jalisco', '', NULL, '', NULL),
    ('c_Municipio', '120', 'Zapopan', '', NULL, 'JAL', 'Jalisco', '', NULL, '', NULL),
    ('c_Municipio', '015', 'Cuauhtémoc', '', NULL, 'CMX', 'Ciudad de México', '', NULL, '', NULL),
    ('c_Localidad', '01', 'Guadalajara', '', NULL, 'JAL', 'Jalisco', '', NULL, '', NULL),
    ('c_Localidad', '02', 'Zapopan', '', NULL, 'JAL', 'Jalisco', '', NULL, '', NULL),
    ('c_CodigoPostal', '44100', NULL, 'MEX', 'México', 'JAL', 'Jalisco', '039', 'Guadalajara', '01', 'Guadalajara'),
    ('c_RegimenFiscal', '601', 'General de Ley Personas Morales', '', NULL, '', NULL, '', NULL, '', NULL),
    ('c_RegimenFiscal', '616', 'Sin obligaciones fiscales', '', NULL, '', NULL, '', NULL, '', NULL),
    ('c_FormaPago', '01', 'Efectivo', '', NULL, '', NULL, '', NULL, '', NULL),
    ('c_FormaPago', '04', 'Tarjeta de crédito', '', NULL, '', NULL, '', NULL, '', NULL),
    ('c_FormaPago', '28', 'Tarjeta de débito', '', NULL, '', NULL, '', NULL, '', NULL),
    ('c_MetodoPago', 'PUE', 'Pago en una sola exhibición', '', NULL, '', NULL, '', NULL, '', NULL),
    ('c_MetodoPago', 'PPD', 'Pago en parcialidades o diferido', '', NULL, '', NULL, '', NULL, '', NULL),
    ('c_UsoCFDI', 'G03', 'Gastos en general', '', NULL, '', NULL, '', NULL, '', NULL),
    ('c_UsoCFDI', 'S01', 'Sin efectos fiscales', '', NULL, '', NULL, '', NULL, '', NULL)
GO
INSERT INTO [Tabla]Configuraciones (Dato, Referencia, Usuario, Valor, Descripcion, FechaModificacion) VALUES
    ('FormatoFecha', '', '', 'yyyy-MM-dd HH:mm:ss', 'Formato de las fechas', '2026-01-01'),
    ('HorarioLocal', '', '', '-6', 'Horas de la hora local sobre la UTC', '2026-01-01'),
    ('ClienteMostrador', '', '', 'MOSTRADOR', 'Cliente de las ventas sin cliente', '2026-01-01'),
    ('SucursalMostrador', '', '', 'MATRIZ', 'Sucursal del cliente de mostrador', '2026-01-01'),
    ('TipoDescuento', '', '', 'Porcentaje', 'Tipo del descuento general', '2026-01-01'),
    ('FormatoImpresion', 'Venta', '', 'Ticket', 'Formato de impresión del ticket de venta', '2026-01-01'),
    ('FormatoImpresion', 'Salida', '', 'Salida', 'Formato de impresión de las salidas', '2026-01-01'),
    ('FormatoImpresion', 'Cobros', '', 'Cobros', 'Formato de impresión de los cobros', '2026-01-01'),
    ('FormatoImpresion', 'Pagos', '', 'Pagos', 'Formato de impresión de los gastos', '2026-01-01'),
    ('FormatoImpresion', 'CorteCaja', '', 'CorteCaja', 'Formato de impresión del corte de caja', '2026-01-01'),
    ('Campos', 'Articulos', '', ',Precio1 AS Precio,Existencias', 'Columnas del listado de artículos', '2026-01-01'),
    ('Filtros', 'Articulos', '', 'Codigo,CodigoBarras,Descripcion', 'Columnas de búsqueda de artículos', '2026-01-01'),
    ('Filtros', 'Clientes', '', 'NombreEmpresa', 'Columnas de búsqueda de clientes', '2026-01-01'),
    ('Filtros', 'Cobros', '', 'C.Folio,P.NombreEmpresa', 'Columnas de búsqueda de cobranza', '2026-01-01')
GO
-- E0001 is the shop: the payment slip prints after each payment in Cobranza.
IF '[Tabla]' = 'E0001'
INSERT INTO [Tabla]Configuraciones (Dato, Referencia, Usuario, Valor, Descripcion, FechaModificacion) VALUES
    ('ImprimirComprobante', 'Cobros', '', '1', 'Imprimir el comprobante de cada cobro', '2026-01-01')
GO
-- E0002 invoices the external database (setting Externo), which leaves it only Facturación. Its
-- queries give each document the series of its own table, so no two kinds share a Serie-Folio.
IF '[Tabla]' = 'E0002'
INSERT INTO [Tabla]Configuraciones (Dato, Referencia, Usuario, Valor, Descripcion, FechaModificacion) VALUES
    ('Externo', '', '', '(localdb)\MSSQLLocalDB;PelviVanExterno;facturacion;Facturacion.2026', 'Base de datos externa de facturación', '2026-01-01'),
    ('QueryExterno1', '', '', 'SELECT SerieTicket Serie, Id IdDocumento, * FROM ticket WHERE 1=1 [AND] Id = [FILTRO] ORDER BY SerieTicket, Id', 'Tickets por facturar', '2026-01-01'),
    ('QueryExterno2', '', '', 'SELECT SerieFactura Serie, Id IdDocumento, * FROM factura WHERE 1=1 [AND] Id = [FILTRO] ORDER BY SerieFactura, Id', 'Facturas por timbrar', '2026-01-01'),
    ('QueryExterno3', '', '', 'SELECT SerieTicket Serie, Id IdDocumento, * FROM ticketf WHERE 1=1 [AND] Id = [FILTRO] ORDER BY SerieTicket, Id', 'Tickets facturados', '2026-01-01'),
    ('QueryExterno4', '', '', 'SELECT SerieFactura Serie, Id IdDocumento, * FROM facturaf WHERE 1=1 [AND] Id = [FILTRO] ORDER BY SerieFactura, Id', 'Facturas timbradas', '2026-01-01'),
    ('QueryExterno5', '', '', 'SELECT SerieDevolucion Serie, Id IdDocumento, * FROM devolucion WHERE 1=1 [AND] Id = [FILTRO] ORDER BY SerieDevolucion, Id', 'Devoluciones por timbrar', '2026-01-01'),
    ('QueryExterno6', '', '', 'SELECT SerieDevolucion Serie, Id IdDocumento, * FROM credito WHERE 1=1 [AND] Id = [FILTRO] ORDER BY SerieDevolucion, Id', 'Notas de crédito timbradas', '2026-01-01')
GO
INSERT INTO [Tabla]moneda (Codigo, Descripcion, TipoCambio, FechaModificacion) VALUES
    ('MXN', 'Peso mexicano', 1, '2026-01-01'),
    ('USD', 'Dólar estadounidense', 18.5, '2026-01-01')
GO
INSERT INTO [Tabla]ConfiguracionesValidacion (Id, Validacion, Documento, Predeterminado, AfectaInventario, Estado, FechaModificacion) VALUES
    (5, 'Cobranza', 'Venta', 'Cobranza', 1, 'Activo', '2026-01-01')
GO
INSERT INTO [Tabla]impuestos (Codigo, TipoImpuesto, CodigoSAT, Monto, OrdenCalculo, Acumulable, Estado, FechaModificacion) VALUES
    ('IVA16', 'Traslado', '002', 16, 1, 0, 'Activo', '2026-01-01')
GO
-- The stocked articles are 'Producto', the category whose stock sales check and lower. '/' is the
-- generic article that the generic-article buttons and typing "/" add, with the price typed.
INSERT INTO [Tabla]articulos (Codigo, CodigoBarras, Descripcion, Estado, Clasificacion, Categoria, CodigoMoneda, Existencias,
    CostoPromedioPieza, UltimoCostoPieza, PrecioVentaPieza, Precio1, Precio2, Precio3, Precio4, Precio5, UnidadMedidaPieza,
    UnidadMedidaPiezaDescripcion, ClaveProdServ, PiezasPorCaja, VentaPorPesada, FechaCreacion, FechaModificacion, FechaModificacionExistencias) VALUES
    ('A001', '7501000000011', 'Refresco de cola 600 ml', 'Activo', 'Bebidas', 'Producto', 'MXN', 120, 9, 9, 18, 18, 17, 16, 16, 16, 'H87', 'Pieza', '50202306', 24, 0, '2026-01-01', '2026-01-01', '2026-01-01'),
    ('A002', '7501000000028', 'Galletas de avena 300 g', 'Activo', 'Galletas', 'Producto', 'MXN', 60, 14, 14, 27.5, 27.5, 26, 25, 25, 25, 'H87', 'Pieza', '50181900', 12, 0, '2026-01-01', '2026-01-01', '2026-01-01'),
    ('A003', '7501000000035', 'Queso fresco', 'Activo', 'Lácteos', 'Producto', 'MXN', 15.5, 80, 80, 140, 140, 135, 130, 130, 130, 'KGM', 'Kilogramo', '50131800', 1, 1, '2026-01-01', '2026-01-01', '2026-01-01'),
    ('A004', '7501000000042', 'Cuaderno profesional', 'Activo', 'Papelería', 'Producto', 'MXN', 40, 22, 22, 45, 45, 43, 40, 40, 40, 'H87', 'Pieza', '14111514', 10, 0, '2026-01-01', '2026-01-01', '2026-01-01'),
    ('/', '/', 'Artículo genérico', 'Activo', 'Genérico', 'Servicio', 'MXN', 0, 0, 0, 0, 0, 0, 0, 0, 0, 'H87', 'Pieza', '01010101', 1, 0, '2026-01-01', '2026-01-01', '2026-01-01')
GO
INSERT INTO [Tabla]articulosimpuestos (CodigoArticulo, CodigoImpuesto, Estado, FechaCreacion, FechaModificacion) VALUES
    ('A001', 'IVA16', 'Activo', '2026-01-01', '2026-01-01'),
    ('A004', 'IVA16', 'Activo', '2026-01-01', '2026-01-01')
GO
INSERT INTO [Tabla]clientes (Codigo, NombreEmpresa, Rfc, PrecioPreferente, CodigoRuta, CodigoVendedor, DiasCredito, LimiteCredito,
    CreditoEjercido, CreditoVencido, Puntos, AprobarCreditoHuella, Telefono, Celular, CorreoElectronico, Estado, FechaCreacion, FechaModificacion) VALUES
    ('MOSTRADOR', 'Público en general', 'XAXX010101000', 'Precio1', '', '', 0, 0, 0, 0, 0, 0, '', '', '', 'Activo', '2026-01-01', '2026-01-01'),
    ('C001', 'Tienda Don Pepe', 'PEPE800101AB1', 'Precio2', 'R1', 'V1', 15, 5000, 0, 0, 0, 1, '3300000001', '3311111111', 'pepe@correo.example', 'Activo', '2026-01-01', '2026-01-01'),
    ('C002', 'Miscelánea Lupita', 'LUPI850202CD2', 'Precio1', 'R1', 'V1', 0, 0, 0, 0, 0, 0, '3300000003', '', '', 'Activo', '2026-01-01', '2026-01-01')
GO
INSERT INTO [Tabla]clientesdireccion (CodigoCliente, Sucursal, Calle, NoInterior, NoExterior, Colonia, CodigoPostal, Municipio,
    EntidadFederativa, Pais, Telefono, Celular, Estado, FechaCreacion, FechaModificacion) VALUES
    ('MOSTRADOR', 'MATRIZ', 'Conocido', '', 'S/N', 'Centro', '44100', 'Guadalajara', 'Jalisco', 'MEX', '', '', 'Activo', '2026-01-01', '2026-01-01'),
    ('C001', 'MATRIZ', 'Av. Juárez', '', '100', 'Centro', '44100', 'Guadalajara', 'Jalisco', 'MEX', '3300000001', '', 'Activo', '2026-01-01', '2026-01-01'),
    ('C001', 'NORTE', 'Av. Patria', '', '2500', 'Zapopan Norte', '45130', 'Zapopan', 'Jalisco', 'MEX', '3300000002', '', 'Activo', '2026-01-01', '2026-01-01'),
    ('C002', 'MATRIZ', 'Calle Morelos', '', '15', 'Centro', '44100', 'Guadalajara', 'Jalisco', 'MEX', '3300000003', '', 'Activo', '2026-01-01', '2026-01-01')
GO
INSERT INTO [Tabla]rutas (Codigo, Descripcion, FechaModificacion) VALUES ('R1', 'Ruta centro', '2026-01-01')
GO
