-- External database of the web-service stand-in (stubs/ServidorWeb): the plainest customer
-- database that invoicing (ucFacturacionExterna, clsTimbradoArcos) reads through the setting
-- Externo and the default queries QueryExterno1-6. It is created once, as PelviVanExterno on
-- the instance MSSQLLocalDB, with the SQL login that the setting names.
-- The six listings (ticket, factura, ticketf, facturaf, devolucion, credito) are views: a
-- document leaves ticket, factura or devolucion once cfdiemitidos records it, and shows in
-- ticketf, facturaf or credito with its state. Tickets are series T, invoices A and returns D, so
-- the Serie-Folio that the stamping service keeps names one document.
IF NOT EXISTS (SELECT * FROM sys.server_principals WHERE name = 'facturacion')
    CREATE LOGIN facturacion WITH PASSWORD = 'Facturacion.2026', CHECK_POLICY = OFF, DEFAULT_DATABASE = PelviVanExterno
GO
CREATE USER facturacion FOR LOGIN facturacion
GO
ALTER ROLE db_owner ADD MEMBER facturacion
GO
CREATE TABLE Clientes (ClienteID NVARCHAR(20) NOT NULL PRIMARY KEY, Nombre NVARCHAR(200) NOT NULL, Rfc NVARCHAR(20) NOT NULL,
    Direccion NVARCHAR(200) NULL, Colonia NVARCHAR(100) NULL, CodigoPostal NVARCHAR(10) NULL, EstadoID NVARCHAR(10) NULL,
    Municipio NVARCHAR(100) NULL, Poblacion NVARCHAR(100) NULL, Pagina NVARCHAR(200) NULL, Telefono NVARCHAR(50) NULL)
CREATE TABLE ClienteContactos (ClienteID NVARCHAR(20) NOT NULL, CorreoElectronico NVARCHAR(200) NOT NULL, Telefono NVARCHAR(50) NULL)
CREATE TABLE Productos (ProductoID NVARCHAR(20) NOT NULL PRIMARY KEY, Descripcion NVARCHAR(200) NOT NULL, Peso DECIMAL(18, 0) NULL)
CREATE TABLE Tickets (Serie NVARCHAR(10) NOT NULL, FacturaID INT NOT NULL, Fecha DATETIME NOT NULL, Hora DATETIME NOT NULL,
    Total DECIMAL(18, 2) NOT NULL, PRIMARY KEY (Serie, FacturaID))
CREATE TABLE TicketDet (Serie NVARCHAR(10) NOT NULL, FacturaID INT NOT NULL, ProductoID NVARCHAR(20) NOT NULL, UnidadID NVARCHAR(10) NOT NULL,
    Cantidad DECIMAL(18, 3) NOT NULL, Precio DECIMAL(18, 2) NOT NULL, Iva INT NOT NULL)
CREATE TABLE Facturas (Serie NVARCHAR(10) NOT NULL, FacturaID INT NOT NULL, ClienteID NVARCHAR(20) NOT NULL, Fecha DATETIME NOT NULL,
    Hora DATETIME NOT NULL, Total DECIMAL(18, 2) NOT NULL, PRIMARY KEY (Serie, FacturaID))
CREATE TABLE FacturaDet (Serie NVARCHAR(10) NOT NULL, FacturaID INT NOT NULL, ProductoID NVARCHAR(20) NOT NULL, UnidadID NVARCHAR(10) NOT NULL,
    Descripcion NVARCHAR(200) NOT NULL, Cantidad DECIMAL(18, 3) NOT NULL, Precio DECIMAL(18, 2) NOT NULL, Iva INT NOT NULL)
-- A return is DevolucionID = its series and number; Serie and FacturaID name the invoice it returns.
CREATE TABLE Devoluciones (DevolucionID NVARCHAR(20) NOT NULL PRIMARY KEY, Numero INT NOT NULL, Serie NVARCHAR(10) NOT NULL,
    FacturaID INT NOT NULL, ClientID NVARCHAR(20) NOT NULL, Fecha DATETIME NOT NULL, Hora DATETIME NOT NULL, Total DECIMAL(18, 2) NOT NULL)
CREATE TABLE DevolucionDet (DevolucionID NVARCHAR(20) NOT NULL, ProductoID NVARCHAR(20) NOT NULL, Unidad NVARCHAR(10) NOT NULL,
    Cantidad DECIMAL(18, 3) NOT NULL, Precio DECIMAL(18, 2) NOT NULL, Iva INT NOT NULL)
-- The same columns as clsTimbradoArcos.CrearTablaCfdiEmitidos.
CREATE TABLE cfdiemitidos (Folio NVARCHAR(255) NULL, TipoDocumento NVARCHAR(255) NULL, FechaTimbrado DATETIME NULL,
    UsuarioTimbrado NVARCHAR(255) NULL, FechaCancelacion DATETIME NULL, UsuarioCancelacion NVARCHAR(255) NULL, Estado NVARCHAR(255) NULL)
GO
CREATE VIEW ticket AS SELECT T.FacturaID AS Id, T.Serie AS SerieTicket, T.Fecha, T.Total FROM Tickets T
    WHERE NOT EXISTS (SELECT * FROM cfdiemitidos C WHERE C.Folio = T.Serie + CAST(T.FacturaID AS NVARCHAR(20)) AND C.TipoDocumento = 'Ticket')
GO
CREATE VIEW ticketf AS SELECT T.FacturaID AS Id, T.Serie AS SerieTicket, T.Fecha, T.Total, C.FechaTimbrado, C.Estado FROM Tickets T
    INNER JOIN cfdiemitidos C ON C.Folio = T.Serie + CAST(T.FacturaID AS NVARCHAR(20)) AND C.TipoDocumento = 'Ticket'
GO
CREATE VIEW factura AS SELECT F.FacturaID AS Id, F.Serie AS SerieFactura, F.ClienteID, K.Nombre, F.Fecha, F.Total FROM Facturas F
    INNER JOIN Clientes K ON K.ClienteID = F.ClienteID
    WHERE NOT EXISTS (SELECT * FROM cfdiemitidos C WHERE C.Folio = F.Serie + CAST(F.FacturaID AS NVARCHAR(20)) AND C.TipoDocumento = 'Factura')
GO
CREATE VIEW facturaf AS SELECT F.FacturaID AS Id, F.Serie AS SerieFactura, F.ClienteID, K.Nombre, F.Fecha, F.Total, C.FechaTimbrado, C.Estado
    FROM Facturas F INNER JOIN Clientes K ON K.ClienteID = F.ClienteID
    INNER JOIN cfdiemitidos C ON C.Folio = F.Serie + CAST(F.FacturaID AS NVARCHAR(20)) AND C.TipoDocumento = 'Factura'
GO
CREATE VIEW devolucion AS SELECT D.Numero AS Id, LEFT(D.DevolucionID, LEN(D.DevolucionID) - LEN(CAST(D.Numero AS NVARCHAR(20)))) AS SerieDevolucion, D.DevolucionID, D.ClientID, K.Nombre, D.Fecha, D.Total FROM Devoluciones D
    INNER JOIN Clientes K ON K.ClienteID = D.ClientID
    WHERE NOT EXISTS (SELECT * FROM cfdiemitidos C WHERE C.Folio = D.DevolucionID AND C.TipoDocumento = 'Devolucion')
GO
CREATE VIEW credito AS SELECT D.Numero AS Id, LEFT(D.DevolucionID, LEN(D.DevolucionID) - LEN(CAST(D.Numero AS NVARCHAR(20)))) AS SerieDevolucion, D.DevolucionID, D.ClientID, K.Nombre, D.Fecha, D.Total, C.FechaTimbrado, C.Estado
    FROM Devoluciones D INNER JOIN Clientes K ON K.ClienteID = D.ClientID
    INNER JOIN cfdiemitidos C ON C.Folio = D.DevolucionID AND C.TipoDocumento = 'Devolucion'
GO
INSERT INTO Clientes (ClienteID, Nombre, Rfc, Direccion, Colonia, CodigoPostal, EstadoID, Municipio, Poblacion, Pagina, Telefono) VALUES
    ('CL01', 'TIENDA DON PEPE SA DE CV', 'TDP800101AB1', 'Av. Juarez 100', 'Centro', '44100', 'JAL', 'Guadalajara', 'Guadalajara', 'pepe@correo.example', '3300000001'),
    ('CL02', 'MISCELANEA LUPITA', 'MLU850202CD2', 'Calle Morelos 15', 'Centro', '44100', 'JAL', 'Zapopan', 'Zapopan', '', '3300000003')
INSERT INTO ClienteContactos (ClienteID, CorreoElectronico, Telefono) VALUES ('CL01', 'compras@correo.example', '3300000009')
INSERT INTO Productos (ProductoID, Descripcion, Peso) VALUES
    ('P001', 'Refresco de cola 600 ml', 50202306), ('P002', 'Galletas de avena 300 g', 50181900), ('P003', 'Queso fresco', 50131800)
INSERT INTO Tickets (Serie, FacturaID, Fecha, Hora, Total) VALUES
    ('T', 1, '2026-12-01', '1900-01-01 10:30:00', 63.50), ('T', 2, '2026-12-02', '1900-01-01 12:15:00', 140.00)
INSERT INTO TicketDet (Serie, FacturaID, ProductoID, UnidadID, Cantidad, Precio, Iva) VALUES
    ('T', 1, 'P001', 'pza', 2, 18.00, 16), ('T', 1, 'P002', 'pza', 1, 27.50, 0), ('T', 2, 'P003', 'kg', 1, 140.00, 0)
INSERT INTO Facturas (Serie, FacturaID, ClienteID, Fecha, Hora, Total) VALUES
    ('A', 1, 'CL01', '2026-12-03', '1900-01-01 09:00:00', 208.80), ('A', 2, 'CL02', '2026-12-04', '1900-01-01 17:45:00', 55.00)
INSERT INTO FacturaDet (Serie, FacturaID, ProductoID, UnidadID, Descripcion, Cantidad, Precio, Iva) VALUES
    ('A', 1, 'P001', 'cja', 'Refresco de cola 600 ml, caja', 1, 180.00, 16), ('A', 2, 'P002', 'pza', 'Galletas de avena 300 g', 2, 27.50, 0)
INSERT INTO Devoluciones (DevolucionID, Numero, Serie, FacturaID, ClientID, Fecha, Hora, Total) VALUES
    ('D1', 1, 'A', 1, 'CL01', '2026-12-05', '1900-01-01 11:00:00', 20.88), ('D2', 2, 'A', 2, 'CL02', '2026-12-06', '1900-01-01 16:20:00', 27.50)
INSERT INTO DevolucionDet (DevolucionID, ProductoID, Unidad, Cantidad, Precio, Iva) VALUES
    ('D1', 'P001', 'pza', 1, 18.00, 16), ('D2', 'P002', 'pza', 1, 27.50, 0)
GO
