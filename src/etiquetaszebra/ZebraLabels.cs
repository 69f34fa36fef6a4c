/*
 * Builds printer instruction strings for labels. Each type implements IZebraCommand, computes its
 * string once in its constructor, and returns that cached string from ToZebraInstruction.
 * BMPZebraCommand packs a bitmap into one-bit rows and wraps them with position and size in a GW
 * command. The row byte count and height pass from BMP to the private constructor through App
 * session fields, so the image is always converted before the string is formatted.
 * ImprimirEtiquetaZebra reads a semicolon-separated layout file named after the chosen format. It
 * resolves each element's value from a document row, a series lookup, a sale line or the article
 * record, then adds image, text or barcode commands to a ZebraCommands collection.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows;

namespace PelviVan.etiquetaszebra
{
	/// <summary>
	/// Creates the Zebra Instruction for a BMP
	/// </summary>
	public class BMPZebraCommand : IZebraCommand
	{
		/// <summary>
		/// Holds the finished GW command, set once by the private constructor.
		/// </summary>
		private readonly string deleteStoreAndPrintCommand;

		/// <summary>
		/// Gets the BMPZebraCommand from the file path
		/// </summary>
		/// <param name="filePath">File path to get bitmap from</param>
		private static string ImageFrom( string filePath )
		{
			// The file is loaded completely before conversion, so a missing or unreadable path
			// throws here, inside the constructor chain.
			Bitmap image = (Bitmap)Bitmap.FromFile( filePath );
			return BMP(image);
		}
		/// <summary>
		/// Gets the Zebra BMP Horizontal Data (HD) and Vertical Data (VD)
		/// </summary>
		/// <param name="bitmap">Bitmap image</param>
		private static string BMP(Bitmap bitmap)
		{
			using(MemoryStream stream = new MemoryStream())
			{
				using(BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII))
				{

					// Each row is padded up to whole bytes. For example, a width of 10 pixels
					// gives 2 bytes, which is 16 bits with 6 padding bits.
					int widthInBytes = (int)Math.Ceiling(bitmap.Width/8.0);
					int heightInBytes = bitmap.Height;

                    // These session values are what the private constructor reads when it formats
                    // the GW header, so they always describe the most recently converted bitmap.
                    App.SessionValor01Dialogo = widthInBytes.ToString();
					App.SessionValor02Dialogo = heightInBytes.ToString();

					int bitmapWidth = widthInBytes*8;

					for(int y = 0;y < bitmap.Height;y++)
					{
						// The inner loop advances x, so each pass of this loop emits exactly one
						// byte.
						for(int x = 0;x < bitmapWidth;)
						{
							byte currentByte = 0;

							for(int bit = 0;bit < 8;bit++,x++)
							{
								// Padding bits past the real width stay 1.
								int bitValue = 1;

								if(x < bitmap.Width)
								{
									Color pixelColor = bitmap.GetPixel(x, y);
									// Luminance-weighted gray. White (255,255,255) gives 255,
									// which becomes bit 1; gray (100,100,100) gives 100, which
									// becomes bit 0.
									int grayScale = ( int )( ( pixelColor.R * 0.3 )   + 
										( pixelColor.G * 0.59 ) + 
										( pixelColor.B * 0.11 ) ); 

									bitValue = grayScale > 127 ? 1 : 0;
								}

								// The most significant bit comes first: pixel bit 0 is shifted
								// left by 7, and bit 7 by 0.
								currentByte |= ( byte )( bitValue << ( 7 - bit ) );
							}

							writer.Write( currentByte );
						}
					}

					writer.Flush();
					stream.Position = 0;

					// Code page 1252 maps each byte to one character, so the string carries the
					// packed bytes one per character.
					return Encoding.GetEncoding(1252).GetString(stream.ToArray());
				}
			}
		}

		public BMPZebraCommand( Stream fileStream,int xPositionInDots,int yPositionInDots) : this(xPositionInDots,yPositionInDots, ImageFrom(fileStream) )
		{
		}

		private static string ImageFrom( Stream stream )
		{
			return "";
		}
		/// <summary>
		/// Create the PCX in the printer
		/// </summary>
		/// <param name="filename">Filename of the pcx</param>
		/// <param name="xPositionInDots">The x position in dots to build the image</param>
		/// <param name="yPositionInDots">The y position in dots to build the image</param>
		public BMPZebraCommand( String filename,int xPositionInDots,int yPositionInDots)
        : this(xPositionInDots,yPositionInDots, ImageFrom( filename ) )
		{
            
        }
		/// <summary>
		/// Private constructor
		/// </summary>
		/// <param name="xPositionInDots">The x position in dots to build the image</param>
		/// <param name="yPositionInDots">The y position in dots to build the image</param>
		/// <param name="pcxFileReadInAsBytesButRepresentedAsAString">The PCX file</param>
		private BMPZebraCommand( int xPositionInDots,int yPositionInDots, string pcxFileReadInAsBytesButRepresentedAsAString )
		{
			// The first placeholder is always empty. For example, x=100, y=50, 2 bytes per row and
			// height 3 give "GW100,50,2,3," followed by the data characters.
			deleteStoreAndPrintCommand = String.Format( "{0}GW{1},{2},{3},{4},{5}", "", xPositionInDots, yPositionInDots, App.SessionValor01Dialogo, App.SessionValor02Dialogo, pcxFileReadInAsBytesButRepresentedAsAString );
		}
		/// <summary>
		/// Converts to a string
		/// </summary>
		public override string ToString()
		{
			return deleteStoreAndPrintCommand;
		}
		/// <summary>
		/// To Zebra Instruction
		/// </summary>
		public string ToZebraInstruction(string CantidadEtiquetas)
		{
			// The label count is ignored, and the same cached command is returned on every call.
			return ToString();
		}
	}

	/// <summary>
	/// Label Builder, Border
	/// </summary>
	public class BorderedLabel : IZebraCommand
	{
		private readonly string commandString;

		public BorderedLabel( string line1, string line2, string barcode )
		{
			// The layout is fixed apart from the two text lines and the barcode value, and it is
			// built once here.
			commandString = new LabelBuilder()
				.Border(5,5,195,400)
				.Barcode(barcode)
				.At(15,50)
				.Text(line1)
				.At(15,150)
				.Text(line2)
				.At(15,250)
				.Image("logo.pcx")
				.At(150,150)
				.ToZebraInstruction();
		}

		public string ToZebraInstruction(string CantidadEtiquetas)
		{
			// Returns the prebuilt string and ignores the count argument.
			return commandString;
		}
	}

	/// <summary>
	/// Represents a sample label
	/// </summary>
	public class DrawingExampleLabel : IZebraCommand
	{
		private readonly string instructions;

		/// <summary>
		/// Places a fixed layout of text, barcode, price, description and logo at hard-coded dot
		/// positions.
		/// </summary>
		public DrawingExampleLabel( string Codigo, string CodigoBarras, string Descripcion, string Precio, string CantidadEtiquetas,  string Texto1 = "", string Texto2 = "" ) {
				ZebraCommands zebraInstruction = new ZebraCommands();

				zebraInstruction.Add( ZebraCommands.TextCommand(370, 0, ElementRotation.NO_ROTATION, 4, 2, 1, false, Texto1));
				zebraInstruction.Add( ZebraCommands.BarCodeCommand(300, 30, ElementRotation.NO_ROTATION, "1", 3, 2, 60, true, Codigo) );
				zebraInstruction.Add( ZebraCommands.TextCommand(300, 120, ElementRotation.NO_ROTATION, 4, 2, 2, false, Precio) );
				zebraInstruction.Add( ZebraCommands.TextCommand(220, 170, ElementRotation.NO_ROTATION, 1, 0, 2, false,	Descripcion) );
				zebraInstruction.Add( ZebraCommands.BMPCommand( "LOGO.BMP", 100, 50 ) );

				// The label count is applied when the collection is serialized, so it is fixed at
				// construction.
				instructions = zebraInstruction.ToZebraInstruction(CantidadEtiquetas);
		}

		public string ToZebraInstruction(string CantidadEtiquetas)
		{
			return instructions;
		}
	}

	/// <summary>
	/// Clase que sirve para realizar la impresion de la etiqueta
	/// </summary>
	public class ImprimirEtiquetaZebra : IZebraCommand
	{
		private readonly string instructions;

		/// <summary>
		/// /// <summary>
		/// Clase que sirve para realizar la impresion de la etiqueta Zebra
		/// </summary>
		/// </summary>
		/// <param name="Codigo">Codigo del artículo o familia a imprimir</param>
		/// <param name="CantidadEtiquetas">Cantidades de etiquetas a imprimir</param>
		/// <param name="FormatoImpresion">Nombre del formato de impresión seleccionado</param>
		public ImprimirEtiquetaZebra(string Codigo, string CantidadEtiquetas, string FormatoImpresion, string codigoBarras = "", DataRow datosDocumento = null)
		{
			// Layout coordinates are divided by this value, which multiplies them by 80. For
			// example, 1.5 becomes 120 dots.
			double RatioDivisorZebra = 0.0125;
			string Texto1 = "", archivoTxt;
	        bool detectarWhereSerie;
			string Mensaje = "", idDesgloseVenta = "";
			bool encontroCampoDato = false;
			controllers.clsImprimirEtiqueta objImprimirEtiqueta = new controllers.clsImprimirEtiqueta();

			//Dividir el codigo
			if (Codigo.Contains(";"))
			{
				// Accepts "code;id". For example, "A100;57" gives Codigo "A100" and
				// idDesgloseVenta "57"; any parts after the second are ignored.
				string[] PartesCodigo = Codigo.Split(';');
				Codigo = PartesCodigo[0];
				idDesgloseVenta = PartesCodigo[1];
			}
			// A barcode containing "Serie" switches DATO lookups to the series table. The series
			// code is the barcode with "Serie" removed, so "Serie123" gives "123".
			if (codigoBarras.Contains("Serie"))
			{
				detectarWhereSerie = true;
			}
			else
			{
				detectarWhereSerie = false;
			}
	        //Buscar el formato del tipo de impresión
	        archivoTxt = "C:\\Selvenix\\PelviVan" + "\\impresiones\\" + FormatoImpresion + ".txt";

			//Crear el comando de impresión
			ZebraCommands zebraInstruction = new ZebraCommands();

			PelviVan.clsSelvenix.clsAccesoDatos clsAccesoDatos = new PelviVan.clsSelvenix.clsAccesoDatos();
			DataTable dtRegistros = new DataTable();

			// The data access object must be configured before any lookup below runs.
			clsAccesoDatos.DireccionBD = "C:\\Selvenix\\PelviVan";
			clsAccesoDatos.Aplicacion = "WPF";
			clsAccesoDatos.Codigo = App.SessionCodigo;
			clsAccesoDatos.NombreBD = App.SessionNombreBD;

			string xmlData = "";

			// Read the file line by line.
			using(StreamReader file = new StreamReader(archivoTxt, Encoding.Default))
			{
				while(!file.EndOfStream)
				{
					// Fields are: 0 kind, 1 x, 2 y, 3 source (DATO, CAPTURA or other), 4 value or
					// column name, then kind-specific settings from index 5 onward.
					string[] campos = file.ReadLine().Split(';');
					try
					{
						// Lines with any other kind are skipped silently.
						if (campos[0].Trim() == "IMAGEN" || campos[0].Trim() == "TEXTO" || campos[0].Trim() == "CODIGOBARRAS")
						{
							// Convert.ToInt16 throws for results above 32767. The outer catch then
							// rethrows with field 4 appended.
							int xPositionInDots = Convert.ToInt16(Convert.ToDouble(campos[1].Trim()) / RatioDivisorZebra);
							int yPositionInDots = Convert.ToInt16(Convert.ToDouble(campos[2].Trim()) / RatioDivisorZebra);
							if (campos[3].Trim() == "DATO")
							{
								// The document row is tried first. A miss falls through to the
								// database lookups below.
								if (datosDocumento != null)
									encontroCampoDato = objImprimirEtiqueta.encontrarCampoDocumento(campos[4].Trim(), datosDocumento, out Texto1);


								if (encontroCampoDato)
								{
									// Resetting the flag keeps a hit on this line from suppressing
									// the lookups of a later DATO line.
									encontroCampoDato = false;
								}
								else
								{
									if (detectarWhereSerie)
									{
										try
										{
											string tabla = "articulos AS articulos LEFT JOIN [Tabla]series AS series ON articulos.Codigo = series.CodigoArticulo";
											string where = "articulos.Codigo = '" + Codigo.Replace("'", "''") + "' AND series.CodigoSerie = '" + codigoBarras.Replace("Serie", "").Replace("'", "''") + "'";
											// Obtenemos los datos de la tabla
											string campo = campos[4].Trim();
											// The service returns base64 text, which is decoded as
											// UTF-8 and read as a DataSet before the first cell of
											// the first table is taken.
											xmlData = clsAccesoDatos.wsDescargaXml(out Mensaje, "DescargarTabla", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, tabla, where, campo);

											DataSet ds = new DataSet();
											byte[] bytes = Convert.FromBase64String(xmlData);
											Encoding encode = Encoding.GetEncoding("utf-8");
											String s1 = encode.GetString(bytes);

											ds.ReadXml(new System.Xml.XmlTextReader(new StringReader(s1)));
											Texto1 = ds.Tables[0].Rows[0][0].ToString();
											// Single quotes are turned into spaces before
											// printing.
											if (Texto1.Contains("'"))
												Texto1 = Texto1.Replace('\'', ' ');
										}
										catch (Exception ex)
										{
											// Any failure aborts the label rather than print another value.
											throw new Exception("Error al buscar la serie: " + ex.Message);
										}
									}
									else
									{
										if (idDesgloseVenta != "")
										{
											string folioDocumentoVenta = clsAccesoDatos.DatoTablas("SELECT FolioDocumento FROM [Tabla]DesgloseVenta WHERE Id = '" + idDesgloseVenta.Replace("'", "''") + "'", "");
											dtRegistros = clsAccesoDatos.RegistroConsultado(out Mensaje, "SELECT " + campos[4].Trim() + " FROM [Tabla]documentoventa AS dv INNER JOIN [Tabla]desgloseventa AS ds ON dv.Folio = ds.FolioDocumento INNER JOIN [Tabla]articulos AS a ON ds.CodigoArticulo = a.codigo WHERE ds.Id = '" + idDesgloseVenta.Replace("'", "''") + "'");
											// When the query gives no table, the column name
											// itself is printed as text.
											if (dtRegistros != null)
												Texto1 = dtRegistros.Rows[0][0].ToString();
											else
												Texto1 = campos[4].Trim(); ;
										}
										else
										{
											// Without a sale line, the value comes from the
											// article identified by Codigo.
											dtRegistros = clsAccesoDatos.RegistroConsultado(out Mensaje, "SELECT " + campos[4].Trim() + " FROM [Tabla]articulos WHERE Codigo='" + Codigo.Replace("'", "''") + "'");
											if (dtRegistros != null)
												Texto1 = dtRegistros.Rows[0][0].ToString();
											else
												Texto1 = campos[4].Trim();

											if (Texto1.Contains("'"))
												Texto1 = Texto1.Replace('\'', ' ');
										}
									}
								}
							}
							else if (campos[3].Trim() == "CAPTURA")
								Texto1 = campos[4].Trim();
							else
								Texto1 = campos[4].Trim();

							// The resolved value is used as the image file name.
							if (campos[0].Trim() == "IMAGEN")
							{
								zebraInstruction.Add(ZebraCommands.BMPCommand(Texto1, xPositionInDots, yPositionInDots));
							}
							else if (campos[0].Trim() == "TEXTO")
							{
								//Rotation(R0, R90, R180, R270)
								ElementRotation rotacion = ElementRotation.NO_ROTATION;
								int tamanioFuente = 0, multiplicador = 0;

								try
								{
									// Fields 5, 6 and 8 are font size, multiplier and rotation. If
									// any parse fails, the remaining values keep their defaults: 0
									// and NO_ROTATION.
									tamanioFuente = Convert.ToInt16(campos[5].Trim());
									multiplicador = Convert.ToInt16(campos[6].Trim());
									int Rotacion = Convert.ToInt16(campos[8].Trim());
									// Rotations other than 0, 90, 180 and 270 leave NO_ROTATION.
									if (Rotacion == 0)
										rotacion = ElementRotation.NO_ROTATION;
									else if (Rotacion == 90)
										rotacion = ElementRotation.ROTATE_90_DEGREES;
									else if (Rotacion == 180)
										rotacion = ElementRotation.ROTATE_180_DEGREES;
									else if (Rotacion == 270)
										rotacion = ElementRotation.ROTATE_270_DEGREES;
								}	
								catch
								{ }
	                            try
	                            {
	                                // Field 7 is a .NET format string applied to the value as a
	                                // number. For example, "{0:0.00}" turns "12.5" into "12.50". A
	                                // non-numeric value or a missing field leaves the text
	                                // unchanged.
	                                Texto1 = string.Format(campos[7].Trim(), Convert.ToDouble(Texto1));
	                            }
	                            catch
	                            { }

	                            zebraInstruction.Add(ZebraCommands.TextCommand(xPositionInDots, yPositionInDots, rotacion, tamanioFuente, 1, multiplicador, false, Texto1));
							}
							else if (campos[0].Trim() == "CODIGOBARRAS")
	                        {
	                            ElementRotation rotacion = ElementRotation.NO_ROTATION;
	                            int multiplicador = 0, tamanioFuente = 0, alto = 0, Rotacion = 0;
	                            string tipoCodigoBarras = "0";
	                            try
	                            {
	                                tipoCodigoBarras = campos[7].Trim();
	                                // Fields 5 and 6 are scaled like positions, so 0.025 becomes
	                                // 2, while the height in field 8 is taken as given.
	                                tamanioFuente = Convert.ToInt16(Convert.ToDouble(campos[5].Trim()) / RatioDivisorZebra);
	                                multiplicador = Convert.ToInt16(Convert.ToDouble(campos[6].Trim()) / RatioDivisorZebra);
	                                alto = Convert.ToInt16(Convert.ToDouble(campos[8].Trim()));
	                                Rotacion = Convert.ToInt16(campos[9].Trim());
	                                if (Rotacion == 0)
	                                    rotacion = ElementRotation.NO_ROTATION;
	                                else if (Rotacion == 90)
	                                    rotacion = ElementRotation.ROTATE_90_DEGREES;
	                                else if (Rotacion == 180)
	                                    rotacion = ElementRotation.ROTATE_180_DEGREES;
	                                else if (Rotacion == 270)
	                                    rotacion = ElementRotation.ROTATE_270_DEGREES;
	                            }
	                            catch
	                            { }
	                            // Field 7 supplies the barcode type, and the value is always
	                            // passed with the final flag set to true.
	                            zebraInstruction.Add(ZebraCommands.BarCodeCommand(xPositionInDots, yPositionInDots, rotacion, tipoCodigoBarras, alto, tamanioFuente, multiplicador, true, Texto1));
							}

						}
	                }
					catch(Exception ex)
					{
						// Appending field 4 identifies the failing layout line, but it throws
						// again if that line has fewer than five fields.
						throw new Exception(ex.Message + campos[4].Trim());
					}
				}
			}

			// Serialized once with the requested count, so later calls return this same string.
			instructions = zebraInstruction.ToZebraInstruction(CantidadEtiquetas);
		}

		public string ToZebraInstruction(string CantidadEtiquetas)
		{
			// The argument is ignored, and the count chosen at construction applies.
			return instructions;
		}
	}
}
