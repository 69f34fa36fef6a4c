/*
 * Covers two change-notification helpers. The test class implements INotifyPropertyChanged so that
 * MutateVerbose can be called on it, with Nombre as the backing field.
 */
using PelviVan.clsOpravy;
using PelviVan.clsSelvenix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;

namespace PelviVan.Tests
{
    public class NotificacionTests : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        string Nombre = "A";

        [Fact]
        public void MutateVerbose_avisa_solo_cuando_el_valor_cambia_y_sin_aviso_igual_asigna()
        {
            List<string> Avisos = new List<string>();

            this.MutateVerbose(ref Nombre, "A", e => Avisos.Add(e.PropertyName), "Nombre");
            this.MutateVerbose(ref Nombre, "B", e => Avisos.Add(e.PropertyName), "Nombre");
            this.MutateVerbose(ref Nombre, "C", null, "Nombre");

            // Setting A over A raises nothing and changing A to B raises one notice. Changing B to
            // C with a null callback still assigns the value without any notice.
            Assert.Equal(new[] { "Nombre" }, Avisos);
            Assert.Equal("C", Nombre);
        }

        [Fact]
        public void AppData_Update_avisa_a_quien_escucha_y_sin_nadie_falla()
        {
            AppData Datos = new AppData();
            // With no OnChange handler, Update throws NullReferenceException. After one subscriber
            // is added, one call gives exactly one notification.
            Assert.Throws<NullReferenceException>(() => Datos.Update());

            int Avisos = 0;
            Datos.OnChange += () => Avisos++;
            Datos.Update();

            Assert.Equal(1, Avisos);
        }
    }
}
