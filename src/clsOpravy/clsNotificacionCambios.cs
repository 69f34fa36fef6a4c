/*
 * Extension helper for property setters: it assigns the backing field and raises a change
 * notification, but only when the default equality comparer finds the new value different.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace PelviVan.clsOpravy
{
    static class clsNotificacionCambios
    {
        /// <summary>
        /// CallerMemberName fills in the calling property's name when the caller leaves it out.
        /// </summary>
        public static void MutateVerbose<TField>(this INotifyPropertyChanged instance, ref TField field, TField newValue, Action<PropertyChangedEventArgs> raise, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TField>.Default.Equals(field, newValue)) return;
            field = newValue;
            if (raise == null) return;
            raise(new PropertyChangedEventArgs(propertyName));
        }
    }
}
