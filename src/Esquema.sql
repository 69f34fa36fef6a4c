-- Esquema de la base de datos local pelvivan_.
-- Cada bloque entre líneas GO crea una tabla si aún no existe. Los bloques sin el prefijo de
-- empresa son las tablas comunes y se crean con la base de datos (clsAccesoDatosGeneral.VerificarDBG);
-- los que lo llevan son las tablas de cada empresa y se crean antes de su carga inicial
-- (clsWpfModelo.DatosInicialesEmpresa). Las llaves primarias son las llaves con las que la
-- sincronización reemplaza los registros descargados.

IF OBJECT_ID('usuarios') IS NULL CREATE TABLE usuarios (
    Usuario NVARCHAR(50) NOT NULL, CodigoEmpresa NVARCHAR(20) NOT NULL, Contrasena NVARCHAR(200) NULL,
    Nombre NVARCHAR(200) NULL, Estado NVARCHAR(20) NOT NULL DEFAULT 'Activo',
    ClientesConsultar NVARCHAR(20) NULL, ClientesModificar NVARCHAR(20) NULL, ArticulosConsultar NVARCHAR(20) NULL,
    CobrosConsultar NVARCHAR(20) NULL, CobrosCrear NVARCHAR(20) NULL, DatosSubir NVARCHAR(20) NULL,
    MostrarCostos NVARCHAR(20) NULL, Caja NVARCHAR(20) NULL, DescuentoVentasModificar NVARCHAR(20) NULL,
    PrecioVentasModificar NVARCHAR(20) NULL, ReimprimirDocumentos NVARCHAR(20) NULL, SalidasModificar NVARCHAR(20) NULL,
    VentasCancelar NVARCHAR(20) NULL, VentasModificar NVARCHAR(20) NULL, TicketConsultar NVARCHAR(20) NULL,
    NotaPendiente NVARCHAR(20) NULL, NotaVencida NVARCHAR(20) NULL, LimiteCredito NVARCHAR(20) NULL,
    EstatusSuspendido NVARCHAR(20) NULL, AprobacionCreditos NVARCHAR(20) NULL,
    FacturasCancelar NVARCHAR(20) NULL, CreditosCancelar NVARCHAR(20) NULL,
    EfectivoAvisoCaja DECIMAL(18, 4) NULL, EfectivoMaximoCaja DECIMAL(18, 4) NULL,
    -- Los límites nombran la columna de precio de articulos (Precio1..Precio5); '' es sin límite.
    LimiteInferiorPrecio NVARCHAR(20) NULL, LimiteSuperiorPrecio NVARCHAR(20) NULL,
    FechaCreacion DATETIME2 NULL, FechaModificacion DATETIME2 NULL,
    PRIMARY KEY (Usuario, CodigoEmpresa))
GO
IF OBJECT_ID('empresas') IS NULL CREATE TABLE empresas (
    Codigo NVARCHAR(20) NOT NULL PRIMARY KEY, Sucursal NVARCHAR(50) NULL, NombreComercial NVARCHAR(200) NULL,
    RazonSocial NVARCHAR(200) NULL, Rfc NVARCHAR(20) NULL, RegimenFiscal NVARCHAR(10) NULL, logotipo NVARCHAR(200) NULL,
    Estado NVARCHAR(20) NOT NULL DEFAULT 'Activo', FechaCreacion DATETIME2 NULL, FechaModificacion DATETIME2 NULL)
GO
IF OBJECT_ID('configuraciones') IS NULL CREATE TABLE configuraciones (
    Id INT IDENTITY(1, 1) PRIMARY KEY, Dato NVARCHAR(100) NOT NULL, Valor NVARCHAR(MAX) NULL)
GO
IF OBJECT_ID('SecuenciaUsuariosHuellas') IS NULL CREATE SEQUENCE SecuenciaUsuariosHuellas AS BIGINT START WITH -1 INCREMENT BY -1
GO
-- Id toma un valor negativo hasta que el servidor le da el suyo (SyncHuellasUsuarios).
IF OBJECT_ID('usuarioshuellas') IS NULL CREATE TABLE usuarioshuellas (
    Id BIGINT NOT NULL PRIMARY KEY DEFAULT (NEXT VALUE FOR SecuenciaUsuariosHuellas),
    NombreUsuario NVARCHAR(50) NOT NULL, Mascara INT NOT NULL, Huella NVARCHAR(MAX) NOT NULL, Estado NVARCHAR(20) NOT NULL,
    UsuarioCreacion NVARCHAR(50) NULL, FechaCreacion DATETIME2 NULL, UsuarioModificacion NVARCHAR(50) NULL, FechaModificacion DATETIME2 NULL)
GO
IF OBJECT_ID('CatalogosSAT') IS NULL CREATE TABLE CatalogosSAT (
    NombreCatalogo NVARCHAR(50) NOT NULL, Codigo NVARCHAR(50) NOT NULL, Descripcion NVARCHAR(500) NULL,
    ClavePais NVARCHAR(10) NOT NULL DEFAULT '', DescripcionPais NVARCHAR(200) NULL,
    ClaveEstado NVARCHAR(10) NOT NULL DEFAULT '', DescripcionEstado NVARCHAR(200) NULL,
    ClaveMunicipio NVARCHAR(10) NOT NULL DEFAULT '', DescripcionMunicipio NVARCHAR(200) NULL,
    ClaveLocalidad NVARCHAR(10) NOT NULL DEFAULT '', DescripcionLocalidad NVARCHAR(200) NULL,
    PRIMARY KEY (NombreCatalogo, Codigo, ClavePais, ClaveEstado, ClaveMunicipio, ClaveLocalidad))
GO
IF OBJECT_ID('[Tabla]articulos') IS NULL CREATE TABLE [Tabla]articulos (
    Codigo NVARCHAR(50) NOT NULL PRIMARY KEY, CodigoBarras NVARCHAR(50) NULL, Descripcion NVARCHAR(500) NULL,
    Estado NVARCHAR(20) NOT NULL DEFAULT 'Activo', Clasificacion NVARCHAR(100) NULL, Categoria NVARCHAR(100) NULL,
    CodigoMoneda NVARCHAR(10) NULL DEFAULT 'MXN', Existencias DECIMAL(18, 4) NOT NULL DEFAULT 0,
    ExistenciasPreferido DECIMAL(18, 4) NOT NULL DEFAULT 0, CostoPromedioPieza DECIMAL(18, 4) NULL, UltimoCostoPieza DECIMAL(18, 4) NULL,
    PrecioVentaPieza DECIMAL(18, 4) NULL, Precio1 DECIMAL(18, 4) NULL, Precio2 DECIMAL(18, 4) NULL, Precio3 DECIMAL(18, 4) NULL,
    Precio4 DECIMAL(18, 4) NULL, Precio5 DECIMAL(18, 4) NULL, UnidadMedidaPieza NVARCHAR(20) NULL,
    UnidadMedidaPiezaDescripcion NVARCHAR(100) NULL, ClaveProdServ NVARCHAR(20) NULL, PiezasPorCaja DECIMAL(18, 4) NOT NULL DEFAULT 1,
    VentaPorPesada INT NOT NULL DEFAULT 0, TipoAplicacion NVARCHAR(50) NULL,
    FechaCreacion DATETIME2 NULL, FechaModificacion DATETIME2 NULL, FechaModificacionExistencias DATETIME2 NULL)
GO
IF OBJECT_ID('[Tabla]articulosimpuestos') IS NULL CREATE TABLE [Tabla]articulosimpuestos (
    CodigoArticulo NVARCHAR(50) NOT NULL, CodigoImpuesto NVARCHAR(20) NOT NULL, Estado NVARCHAR(20) NULL,
    FechaCreacion DATETIME2 NULL, FechaModificacion DATETIME2 NULL, PRIMARY KEY (CodigoArticulo, CodigoImpuesto))
GO
IF OBJECT_ID('[Tabla]impuestos') IS NULL CREATE TABLE [Tabla]impuestos (
    Codigo NVARCHAR(20) NOT NULL PRIMARY KEY, TipoImpuesto NVARCHAR(20) NULL, CodigoSAT NVARCHAR(10) NULL,
    Monto DECIMAL(18, 6) NULL, OrdenCalculo INT NULL, Acumulable INT NULL, Estado NVARCHAR(20) NULL, FechaModificacion DATETIME2 NULL)
GO
IF OBJECT_ID('[Tabla]moneda') IS NULL CREATE TABLE [Tabla]moneda (
    Codigo NVARCHAR(10) NOT NULL PRIMARY KEY, Descripcion NVARCHAR(100) NULL, TipoCambio DECIMAL(18, 6) NOT NULL DEFAULT 1,
    FechaModificacion DATETIME2 NULL)
GO
IF OBJECT_ID('[Tabla]ConfiguracionesValidacion') IS NULL CREATE TABLE [Tabla]ConfiguracionesValidacion (
    Id INT NOT NULL PRIMARY KEY, Validacion NVARCHAR(100) NULL, Documento NVARCHAR(50) NULL, Predeterminado NVARCHAR(50) NULL,
    AfectaInventario INT NOT NULL DEFAULT 0, Estado NVARCHAR(20) NULL, FechaModificacion DATETIME2 NULL)
GO
IF OBJECT_ID('[Tabla]clientes') IS NULL CREATE TABLE [Tabla]clientes (
    Codigo NVARCHAR(50) NOT NULL PRIMARY KEY, NombreEmpresa NVARCHAR(300) NULL, Rfc NVARCHAR(20) NULL,
    PrecioPreferente NVARCHAR(20) NULL, CodigoRuta NVARCHAR(50) NULL, CodigoVendedor NVARCHAR(50) NULL,
    DiasCredito INT NOT NULL DEFAULT 0, LimiteCredito DECIMAL(18, 4) NOT NULL DEFAULT 0, CreditoEjercido DECIMAL(18, 4) NOT NULL DEFAULT 0,
    CreditoVencido DECIMAL(18, 4) NOT NULL DEFAULT 0, FechaModificacionCredito DATETIME2 NULL,
    Puntos DECIMAL(18, 4) NOT NULL DEFAULT 0, FechaCaducidadPuntos DATETIME2 NULL, AprobarCreditoHuella INT NOT NULL DEFAULT 0,
    Telefono NVARCHAR(50) NULL, Celular NVARCHAR(50) NULL, CorreoElectronico NVARCHAR(200) NULL, Estado NVARCHAR(20) NOT NULL DEFAULT 'Activo',
    FechaCreacion DATETIME2 NULL, FechaModificacion DATETIME2 NULL)
GO
IF OBJECT_ID('[Tabla]clientesdireccion') IS NULL CREATE TABLE [Tabla]clientesdireccion (
    CodigoCliente NVARCHAR(50) NOT NULL, Sucursal NVARCHAR(50) NOT NULL, Calle NVARCHAR(200) NULL, NoInterior NVARCHAR(50) NULL,
    NoExterior NVARCHAR(50) NULL, Colonia NVARCHAR(200) NULL, CodigoPostal NVARCHAR(10) NULL, Municipio NVARCHAR(200) NULL,
    EntidadFederativa NVARCHAR(200) NULL, Pais NVARCHAR(100) NULL, Telefono NVARCHAR(50) NULL, Celular NVARCHAR(50) NULL,
    Estado NVARCHAR(20) NOT NULL DEFAULT 'Activo', FechaCreacion DATETIME2 NULL, FechaModificacion DATETIME2 NULL,
    PRIMARY KEY (CodigoCliente, Sucursal))
GO
IF OBJECT_ID('[Tabla]Configuraciones') IS NULL CREATE TABLE [Tabla]Configuraciones (
    Dato NVARCHAR(100) NOT NULL, Referencia NVARCHAR(100) NOT NULL DEFAULT '', Usuario NVARCHAR(50) NOT NULL DEFAULT '',
    Valor NVARCHAR(MAX) NULL, Descripcion NVARCHAR(500) NULL, Estado NVARCHAR(20) NOT NULL DEFAULT 'Activo',
    FechaModificacion DATETIME2 NULL DEFAULT SYSDATETIME(), PRIMARY KEY (Dato, Referencia, Usuario))
GO
IF OBJECT_ID('[Tabla]documentoventa') IS NULL CREATE TABLE [Tabla]documentoventa (
    Folio NVARCHAR(50) NOT NULL PRIMARY KEY, FolioAleatorio NVARCHAR(50) NULL,
    NombreValidacion NVARCHAR(100) NULL, FechaDocumento DATETIME2 NULL, FechaPrometido DATETIME2 NULL, CondicionPago NVARCHAR(50) NULL,
    DiasCredito INT NULL, CodigoPromocion NVARCHAR(50) NULL, CodigoMoneda NVARCHAR(10) NULL, TipoCambio DECIMAL(18, 6) NULL,
    DesglosarPrecio NVARCHAR(20) NULL, PrecioPreferente NVARCHAR(20) NULL, ReceptorFacturacion NVARCHAR(50) NULL,
    SucursalFacturacion NVARCHAR(50) NULL, Observaciones NVARCHAR(MAX) NULL, CorreoEnvio NVARCHAR(200) NULL, CodigoEquipo NVARCHAR(50) NULL,
    DescripcionFallo NVARCHAR(MAX) NULL, TipoDescuento NVARCHAR(20) NULL, Adicional1 NVARCHAR(200) NULL, Adicional2 NVARCHAR(200) NULL,
    Adicional3 NVARCHAR(200) NULL, Adicional4 NVARCHAR(200) NULL, Adicional5 NVARCHAR(200) NULL, Estado NVARCHAR(20) NULL,
    FolioServicio NVARCHAR(50) NULL, Vendedor NVARCHAR(50) NULL, Ruta NVARCHAR(50) NULL, Puntos DECIMAL(18, 4) NOT NULL DEFAULT 0,
    FolioCaja NVARCHAR(50) NULL, FolioVentaCompra NVARCHAR(50) NULL, FolioFactura NVARCHAR(50) NULL,
    SubImporte DECIMAL(18, 4) NOT NULL DEFAULT 0, DescuentoGeneral DECIMAL(18, 4) NOT NULL DEFAULT 0,
    DescuentoIndividual DECIMAL(18, 4) NOT NULL DEFAULT 0, Importe DECIMAL(18, 4) NOT NULL DEFAULT 0,
    ImpuestosRetenidos DECIMAL(18, 4) NOT NULL DEFAULT 0, ImpuestosTrasladados DECIMAL(18, 4) NOT NULL DEFAULT 0,
    Total DECIMAL(18, 4) NOT NULL DEFAULT 0, TotalLetra NVARCHAR(500) NULL, Abonos DECIMAL(18, 4) NOT NULL DEFAULT 0,
    Devoluciones DECIMAL(18, 4) NOT NULL DEFAULT 0, Intereses DECIMAL(18, 4) NOT NULL DEFAULT 0, Saldo DECIMAL(18, 4) NOT NULL DEFAULT 0,
    FechaAbono DATETIME2 NULL, FechaCreacion DATETIME2 NULL, UsuarioCreacion NVARCHAR(50) NULL,
    FechaModificacion DATETIME2 NULL, UsuarioModificacion NVARCHAR(50) NULL)
GO
IF OBJECT_ID('[Tabla]desgloseventa') IS NULL CREATE TABLE [Tabla]desgloseventa (
    Id INT IDENTITY(1, 1) NOT NULL UNIQUE, FolioDocumento NVARCHAR(50) NOT NULL, NumeroArticulo INT NOT NULL,
    CodigoArticulo NVARCHAR(50) NOT NULL, Cantidad DECIMAL(18, 4) NOT NULL DEFAULT 0, UnidadMedida NVARCHAR(100) NULL,
    VentaPorCaja INT NOT NULL DEFAULT 0, DescripcionComplementaria NVARCHAR(500) NULL, ValorUnitario DECIMAL(18, 4) NOT NULL DEFAULT 0,
    Descuento DECIMAL(18, 4) NOT NULL DEFAULT 0, TipoDescuento NVARCHAR(20) NULL, SubImporte DECIMAL(18, 4) NOT NULL DEFAULT 0,
    Descuentos DECIMAL(18, 4) NOT NULL DEFAULT 0, Importe DECIMAL(18, 4) NOT NULL DEFAULT 0,
    ImpuestosTrasladados DECIMAL(18, 4) NOT NULL DEFAULT 0, ImpuestosRetenidos DECIMAL(18, 4) NOT NULL DEFAULT 0,
    Total DECIMAL(18, 4) NOT NULL DEFAULT 0, Descuento2 DECIMAL(18, 4) NOT NULL DEFAULT 0, TipoDescuento2 NVARCHAR(20) NULL,
    Descuentos2 DECIMAL(18, 4) NOT NULL DEFAULT 0, FechaReferencia DATETIME2 NULL, Actualizados DECIMAL(18, 4) NOT NULL DEFAULT 0,
    Validados DECIMAL(18, 4) NOT NULL DEFAULT 0, ActualizadosPreferido DECIMAL(18, 4) NOT NULL DEFAULT 0, Costo DECIMAL(18, 4) NULL,
    Tecnico NVARCHAR(50) NULL, Estado NVARCHAR(20) NULL, ClaveProdServ NVARCHAR(20) NULL, ClaveUnidad NVARCHAR(20) NULL,
    NoIdentificacion NVARCHAR(100) NULL, FechaCreacion DATETIME2 NULL, UsuarioCreacion NVARCHAR(50) NULL,
    FechaModificacion DATETIME2 NULL, UsuarioModificacion NVARCHAR(50) NULL,
    PRIMARY KEY (FolioDocumento, NumeroArticulo))
GO
IF OBJECT_ID('[Tabla]impuestosventa') IS NULL CREATE TABLE [Tabla]impuestosventa (
    FolioDocumento NVARCHAR(50) NOT NULL, NumeroArticulo INT NOT NULL, CodigoArticulo NVARCHAR(50) NULL, CodigoImpuesto NVARCHAR(20) NULL, Base DECIMAL(18, 4) NULL, Importe DECIMAL(18, 4) NULL)
GO
IF OBJECT_ID('[Tabla]seriesventa') IS NULL CREATE TABLE [Tabla]seriesventa (
    FolioDocumento NVARCHAR(50) NOT NULL, NumeroArticulo INT NOT NULL, CodigoArticulo NVARCHAR(50) NULL, CodigoSerie NVARCHAR(100) NULL,
    Cantidad DECIMAL(18, 4) NOT NULL DEFAULT 1, Estado NVARCHAR(20) NULL)
GO
IF OBJECT_ID('[Tabla]cobros') IS NULL CREATE TABLE [Tabla]cobros (
    Folio NVARCHAR(50) NOT NULL PRIMARY KEY, FolioGrupo NVARCHAR(50) NULL, FechaAbono DATETIME2 NULL,
    Referencia NVARCHAR(200) NULL, Saldo DECIMAL(18, 4) NOT NULL DEFAULT 0, AbonoTotal DECIMAL(18, 4) NOT NULL DEFAULT 0,
    AbonoTotalGrupo DECIMAL(18, 4) NOT NULL DEFAULT 0, FormatoPago NVARCHAR(10) NULL, CodigoMoneda NVARCHAR(10) NULL,
    TipoCambio DECIMAL(18, 6) NULL, Observaciones NVARCHAR(MAX) NULL, FolioCaja NVARCHAR(50) NULL, TipoAbono NVARCHAR(50) NULL,
    FolioVentaCompra NVARCHAR(50) NULL, TipoDocumento NVARCHAR(50) NULL, Estado NVARCHAR(20) NOT NULL DEFAULT '',
    Efectivo DECIMAL(18, 4) NOT NULL DEFAULT 0, FechaCreacion DATETIME2 NULL, UsuarioCreacion NVARCHAR(50) NULL,
    FechaModificacion DATETIME2 NULL, UsuarioModificacion NVARCHAR(50) NULL)
GO
IF OBJECT_ID('[Tabla]pagos') IS NULL CREATE TABLE [Tabla]pagos (
    Folio NVARCHAR(50) NOT NULL PRIMARY KEY, FolioGrupo NVARCHAR(50) NULL, FechaAbono DATETIME2 NULL,
    Referencia NVARCHAR(200) NULL, Saldo DECIMAL(18, 4) NOT NULL DEFAULT 0, AbonoTotal DECIMAL(18, 4) NOT NULL DEFAULT 0,
    AbonoTotalGrupo DECIMAL(18, 4) NOT NULL DEFAULT 0, FormatoPago NVARCHAR(10) NULL, CodigoMoneda NVARCHAR(10) NULL,
    TipoCambio DECIMAL(18, 6) NULL, Observaciones NVARCHAR(MAX) NULL, FolioCaja NVARCHAR(50) NULL, TipoAbono NVARCHAR(50) NULL,
    FolioVentaCompra NVARCHAR(50) NULL, TipoDocumento NVARCHAR(50) NULL, Estado NVARCHAR(20) NOT NULL DEFAULT '',
    Efectivo DECIMAL(18, 4) NOT NULL DEFAULT 0, FechaCreacion DATETIME2 NULL, UsuarioCreacion NVARCHAR(50) NULL,
    FechaModificacion DATETIME2 NULL, UsuarioModificacion NVARCHAR(50) NULL)
GO
IF OBJECT_ID('[Tabla]SecuenciaClientesHuellas') IS NULL CREATE SEQUENCE [Tabla]SecuenciaClientesHuellas AS BIGINT START WITH -1 INCREMENT BY -1
GO
-- Id toma un valor negativo hasta que el servidor le da el suyo (SyncHuellasClientes).
IF OBJECT_ID('[Tabla]ClientesHuellas') IS NULL CREATE TABLE [Tabla]ClientesHuellas (
    Id BIGINT NOT NULL PRIMARY KEY DEFAULT (NEXT VALUE FOR [Tabla]SecuenciaClientesHuellas),
    CodigoCliente NVARCHAR(50) NOT NULL, SucursalCliente NVARCHAR(50) NOT NULL, Mascara INT NOT NULL, Huella NVARCHAR(MAX) NOT NULL,
    Estado NVARCHAR(20) NOT NULL, UsuarioCreacion NVARCHAR(50) NULL, FechaCreacion DATETIME2 NULL,
    UsuarioModificacion NVARCHAR(50) NULL, FechaModificacion DATETIME2 NULL)
GO
IF OBJECT_ID('[Tabla]series') IS NULL CREATE TABLE [Tabla]series (
    CodigoArticulo NVARCHAR(50) NOT NULL, CodigoSerie NVARCHAR(100) NOT NULL, Cantidad DECIMAL(18, 4) NOT NULL DEFAULT 1,
    Estado NVARCHAR(20) NULL, FechaCreacion DATETIME2 NULL, FechaModificacion DATETIME2 NULL, PRIMARY KEY (CodigoArticulo, CodigoSerie))
GO
IF OBJECT_ID('[Tabla]promociones') IS NULL CREATE TABLE [Tabla]promociones (
    Codigo NVARCHAR(50) NOT NULL PRIMARY KEY, Descripcion NVARCHAR(200) NULL, Estado NVARCHAR(20) NULL, AplicaPara NVARCHAR(50) NULL,
    Vigencia NVARCHAR(50) NULL, InicioVigencia DATETIME2 NULL, FinVigencia DATETIME2 NULL, DiaSemana NVARCHAR(20) NULL, DiaMes INT NULL,
    TipoVenta NVARCHAR(50) NULL, VentaRequerida DECIMAL(18, 4) NULL, Prioridad INT NULL, TipoPromocion NVARCHAR(50) NULL,
    TipoAplicacion NVARCHAR(50) NULL, MontoOtorgado DECIMAL(18, 4) NULL, FactorAumento DECIMAL(18, 4) NULL,
    FechaCreacion DATETIME2 NULL, FechaModificacion DATETIME2 NULL)
GO
IF OBJECT_ID('[Tabla]articulospromociones') IS NULL CREATE TABLE [Tabla]articulospromociones (
    CodigoPromocion NVARCHAR(50) NOT NULL, CodigoArticulo NVARCHAR(50) NOT NULL, PRIMARY KEY (CodigoPromocion, CodigoArticulo))
GO
IF OBJECT_ID('[Tabla]documentosalida') IS NULL CREATE TABLE [Tabla]documentosalida (
    Folio NVARCHAR(50) NOT NULL PRIMARY KEY, FolioAleatorio NVARCHAR(50) NULL,
    FolioSalidaEntrada NVARCHAR(50) NULL, ReceptorFacturacion NVARCHAR(50) NULL, SucursalFacturacion NVARCHAR(50) NULL,
    CodigoDestinatario NVARCHAR(50) NULL, FolioCaja NVARCHAR(50) NULL, CodigoMoneda NVARCHAR(10) NULL, TipoCambio DECIMAL(18, 6) NULL,
    SubImporte DECIMAL(18, 4) NOT NULL DEFAULT 0, Descuentos DECIMAL(18, 4) NOT NULL DEFAULT 0, Importe DECIMAL(18, 4) NOT NULL DEFAULT 0,
    Total DECIMAL(18, 4) NOT NULL DEFAULT 0, Saldo DECIMAL(18, 4) NOT NULL DEFAULT 0, CodigoEquipo NVARCHAR(50) NULL,
    Estado NVARCHAR(20) NULL, FechaDocumento DATETIME2 NULL, FechaCreacion DATETIME2 NULL, UsuarioCreacion NVARCHAR(50) NULL,
    FechaModificacion DATETIME2 NULL, UsuarioModificacion NVARCHAR(50) NULL)
GO
IF OBJECT_ID('[Tabla]desglosesalida') IS NULL CREATE TABLE [Tabla]desglosesalida (
    Id INT IDENTITY(1, 1) NOT NULL UNIQUE, FolioDocumento NVARCHAR(50) NOT NULL, NumeroArticulo INT NOT NULL,
    CodigoArticulo NVARCHAR(50) NOT NULL, Cantidad DECIMAL(18, 4) NOT NULL DEFAULT 0, UnidadMedida NVARCHAR(100) NULL,
    ValorUnitario DECIMAL(18, 4) NOT NULL DEFAULT 0, Descuentos DECIMAL(18, 4) NOT NULL DEFAULT 0, SubImporte DECIMAL(18, 4) NOT NULL DEFAULT 0, Importe DECIMAL(18, 4) NOT NULL DEFAULT 0,
    ImpuestosTrasladados DECIMAL(18, 4) NOT NULL DEFAULT 0, ImpuestosRetenidos DECIMAL(18, 4) NOT NULL DEFAULT 0,
    Total DECIMAL(18, 4) NOT NULL DEFAULT 0, ClaveProdServ NVARCHAR(20) NULL, ClaveUnidad NVARCHAR(20) NULL, Estado NVARCHAR(20) NULL,
    FechaCreacion DATETIME2 NULL, UsuarioCreacion NVARCHAR(50) NULL, FechaModificacion DATETIME2 NULL, UsuarioModificacion NVARCHAR(50) NULL,
    PRIMARY KEY (FolioDocumento, NumeroArticulo))
GO
IF OBJECT_ID('[Tabla]impuestossalida') IS NULL CREATE TABLE [Tabla]impuestossalida (
    FolioDocumento NVARCHAR(50) NOT NULL, NumeroArticulo INT NOT NULL, CodigoArticulo NVARCHAR(50) NULL, CodigoImpuesto NVARCHAR(20) NULL, Base DECIMAL(18, 4) NULL, Importe DECIMAL(18, 4) NULL)
GO
IF OBJECT_ID('[Tabla]seriessalida') IS NULL CREATE TABLE [Tabla]seriessalida (
    FolioDocumento NVARCHAR(50) NOT NULL, NumeroArticulo INT NOT NULL, CodigoArticulo NVARCHAR(50) NULL, CodigoSerie NVARCHAR(100) NULL,
    Cantidad DECIMAL(18, 4) NOT NULL DEFAULT 1, Estado NVARCHAR(20) NULL)
GO
IF OBJECT_ID('[Tabla]documentoentrada') IS NULL CREATE TABLE [Tabla]documentoentrada (
    Folio NVARCHAR(50) NOT NULL PRIMARY KEY, FolioAleatorio NVARCHAR(50) NULL,
    FolioSalidaEntrada NVARCHAR(50) NULL, CodigoDestinatario NVARCHAR(50) NULL, ReceptorFacturacion NVARCHAR(50) NULL,
    SucursalFacturacion NVARCHAR(50) NULL, FolioCaja NVARCHAR(50) NULL, CodigoMoneda NVARCHAR(10) NULL, TipoCambio DECIMAL(18, 6) NULL,
    SubImporte DECIMAL(18, 4) NOT NULL DEFAULT 0, Descuentos DECIMAL(18, 4) NOT NULL DEFAULT 0, Importe DECIMAL(18, 4) NOT NULL DEFAULT 0,
    Total DECIMAL(18, 4) NOT NULL DEFAULT 0, Estado NVARCHAR(20) NULL, FechaDocumento DATETIME2 NULL, FechaCreacion DATETIME2 NULL,
    UsuarioCreacion NVARCHAR(50) NULL, FechaModificacion DATETIME2 NULL, UsuarioModificacion NVARCHAR(50) NULL)
GO
IF OBJECT_ID('[Tabla]desgloseentrada') IS NULL CREATE TABLE [Tabla]desgloseentrada (
    Id INT IDENTITY(1, 1) NOT NULL UNIQUE, FolioDocumento NVARCHAR(50) NOT NULL, NumeroArticulo INT NOT NULL,
    CodigoArticulo NVARCHAR(50) NOT NULL, Cantidad DECIMAL(18, 4) NOT NULL DEFAULT 0, UnidadMedida NVARCHAR(100) NULL,
    ValorUnitario DECIMAL(18, 4) NOT NULL DEFAULT 0, Descuentos DECIMAL(18, 4) NOT NULL DEFAULT 0,
    SubImporte DECIMAL(18, 4) NOT NULL DEFAULT 0, Importe DECIMAL(18, 4) NOT NULL DEFAULT 0, Total DECIMAL(18, 4) NOT NULL DEFAULT 0,
    ClaveProdServ NVARCHAR(20) NULL, ClaveUnidad NVARCHAR(20) NULL, Estado NVARCHAR(20) NULL, FechaCreacion DATETIME2 NULL,
    UsuarioCreacion NVARCHAR(50) NULL, FechaModificacion DATETIME2 NULL, UsuarioModificacion NVARCHAR(50) NULL,
    PRIMARY KEY (FolioDocumento, NumeroArticulo))
GO
IF OBJECT_ID('[Tabla]impuestosentrada') IS NULL CREATE TABLE [Tabla]impuestosentrada (
    FolioDocumento NVARCHAR(50) NOT NULL, NumeroArticulo INT NOT NULL, CodigoArticulo NVARCHAR(50) NULL, CodigoImpuesto NVARCHAR(20) NULL, Base DECIMAL(18, 4) NULL, Importe DECIMAL(18, 4) NULL)
GO
IF OBJECT_ID('[Tabla]cortecaja') IS NULL CREATE TABLE [Tabla]cortecaja (
    Folio NVARCHAR(50) NOT NULL PRIMARY KEY, Estado NVARCHAR(20) NOT NULL DEFAULT '', SaldoInicial DECIMAL(18, 4) NOT NULL DEFAULT 0,
    CajaChica DECIMAL(18, 4) NOT NULL DEFAULT 0, UsuarioApertura NVARCHAR(50) NULL, FechaApertura DATETIME2 NULL,
    SaldoFinal DECIMAL(18, 4) NULL, UsuarioCierre NVARCHAR(50) NULL, FechaCierre DATETIME2 NULL)
GO
IF OBJECT_ID('[Tabla]cortemontos') IS NULL CREATE TABLE [Tabla]cortemontos (
    FolioCorte NVARCHAR(50) NOT NULL, FormatoPago NVARCHAR(10) NOT NULL, MontoSistema DECIMAL(18, 4) NOT NULL DEFAULT 0,
    MontoContado DECIMAL(18, 4) NOT NULL DEFAULT 0, Diferencia DECIMAL(18, 4) NOT NULL DEFAULT 0, PRIMARY KEY (FolioCorte, FormatoPago))
GO
IF OBJECT_ID('[Tabla]rutas') IS NULL CREATE TABLE [Tabla]rutas (
    Codigo NVARCHAR(50) NOT NULL PRIMARY KEY, Descripcion NVARCHAR(200) NULL, Estado NVARCHAR(20) NOT NULL DEFAULT 'Activo',
    FechaModificacion DATETIME2 NULL)
GO
IF OBJECT_ID('[Tabla]equipos') IS NULL CREATE TABLE [Tabla]equipos (
    Codigo NVARCHAR(50) NOT NULL PRIMARY KEY, Descripcion NVARCHAR(200) NULL, Estado NVARCHAR(20) NOT NULL DEFAULT 'Activo')
GO
IF OBJECT_ID('[Tabla]documentocompra') IS NULL CREATE TABLE [Tabla]documentocompra (
    Folio NVARCHAR(50) NOT NULL PRIMARY KEY, ReceptorFacturacion NVARCHAR(50) NULL, SucursalFacturacion NVARCHAR(50) NULL)
GO
IF OBJECT_ID('[Tabla]proveedores') IS NULL CREATE TABLE [Tabla]proveedores (
    Codigo NVARCHAR(50) NOT NULL PRIMARY KEY, NombreEmpresa NVARCHAR(300) NULL, Telefono NVARCHAR(50) NULL, Celular NVARCHAR(50) NULL)
GO
IF OBJECT_ID('[Tabla]proveedoresdireccion') IS NULL CREATE TABLE [Tabla]proveedoresdireccion (
    CodigoProveedor NVARCHAR(50) NOT NULL, Sucursal NVARCHAR(50) NOT NULL, Telefono NVARCHAR(50) NULL, Celular NVARCHAR(50) NULL,
    PRIMARY KEY (CodigoProveedor, Sucursal))
GO
IF OBJECT_ID('[Tabla]documentofacturacliente') IS NULL CREATE TABLE [Tabla]documentofacturacliente (
    Folio NVARCHAR(50) NOT NULL, FolioFactura NVARCHAR(50) NOT NULL, Estado NVARCHAR(20) NULL, PRIMARY KEY (Folio, FolioFactura))
GO
IF OBJECT_ID('[Tabla]cfdiemitidos') IS NULL CREATE TABLE [Tabla]cfdiemitidos (
    FolioFactura NVARCHAR(50) NOT NULL PRIMARY KEY, UUID NVARCHAR(50) NULL, Estado NVARCHAR(20) NULL)
GO
