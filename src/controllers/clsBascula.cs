/*
 * Reads a weight from a scale on the serial port named in App.SessionBasculaPort. obtenerPeso
 * opens the port at 9600 baud, sends a one-byte request, waits for the reply and joins its parts.
 * It then closes the port and cuts the text down to the numeric part. The result is kept in a
 * field, so a call that cannot open the port returns the previous reading, or null before the
 * first one.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;

namespace PelviVan.controllers
{
    class clsBascula
    {
        string peso;

        public string obtenerPeso()
        {
            SerialPort serialPort = new SerialPort();
            try
            {
                //Port from which data is to be read
                serialPort.PortName = App.SessionBasculaPort;

                //Baud Rate for the communication
                serialPort.BaudRate = 9600;

                //Opening Communication Port
                serialPort.Open(); 
            }
            catch
            {
                // No message is shown when no port is configured, and the call still returns the
                // stored value.
                if (App.SessionBasculaPort != "")
                    MessageBox.Show("No se pudo abrir el puerto");

                return peso;
            }

           

            // If Open returned but the port is not open, only a hint to check the scale connection
            // is shown.
            if (serialPort.IsOpen)
            {
                try
                {
                    byte[] dataPedir = new byte[1] { 0x50 };
                    serialPort.Write(dataPedir, 0, dataPedir.Length);
                    System.Threading.Thread.Sleep(600);
                    
                    peso = serialPort.ReadExisting();
                    // Up to two extra reads 400 ms apart, 1.4 s in all. This runs while the reply
                    // lacks "=" or "k", or holds "?". A reply split across reads is joined; one
                    // that holds "?" is replaced by the next.
                    if (!(peso.Contains("=") || peso.Contains("k")) || peso.Contains("?"))
                    {
                        System.Threading.Thread.Sleep(400);
                        peso = (peso.Contains("?") ? "" : peso) + serialPort.ReadExisting();
                    }
                    if (!(peso.Contains("=") || peso.Contains("k")) || peso.Contains("?"))
                    {
                        System.Threading.Thread.Sleep(400);
                        peso = (peso.Contains("?") ? "" : peso) + serialPort.ReadExisting();
                    }
                    serialPort.Close();
                    // Cleanup before parsing: "kg" is always dropped, while "+" and carriage
                    // returns are dropped only when a "+" is present.
                    peso = peso.Replace("kg", "");
                    if (peso.Contains("+"))
                    {
                        peso = peso.Replace("+", "");
                        peso = peso.Replace("\r", "");
                    }
                    // The first '='-separated piece that parses as a double in the current culture
                    // becomes the weight, kept untrimmed. Example: "=  12.345" splits into "" and
                    // "  12.345"; the empty piece fails, so "  12.345" is returned. If no piece
                    // parses, the whole cleaned reply is returned.
                    string[] peso1 = peso.Split('=');
                    double result;
                    for (int i = 0; i < peso1.Length; i++)
                    {
                        if (double.TryParse(peso1[i].Trim(), out result))
                        {
                            peso = peso1[i];
                            break;
                        }
                    }
                }
                catch
                {
                    MessageBox.Show("No se pudo leer la pesada");
                }

            }
            else
            {
                MessageBox.Show("Revice que la bascula este bien conectada y encendida.");
            }

            return peso;

        }
    }
}
