/*
 * Rejects a null snackbar message queue with ArgumentNullException and otherwise keeps no state.
 */
using System;
using System.Windows.Controls;

namespace PelviVan.winDialogos
{
    class clsMostrarSnackBar
    {
        public clsMostrarSnackBar(MaterialDesignThemes.Wpf.ISnackbarMessageQueue snackbarMessageQueue)
        {
            if (snackbarMessageQueue == null) throw new ArgumentNullException(nameof(snackbarMessageQueue));
        }
    }
}
