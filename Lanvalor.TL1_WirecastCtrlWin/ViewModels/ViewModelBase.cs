/*
 * Base class for the view models, derived from DisposableBase. It shows message boxes through
 * Windows Forms and reports whether the key combination for develop mode is held down.
 */
using Lanvalor.TL1_WirecastCtrlWin.Common;
using Lanvalor.TL1_WirecastCtrlWin.Models;
using Reactive.Bindings;
using System;
using System.Windows.Forms;

namespace Lanvalor.TL1_WirecastCtrlWin.ViewModels
{
    public class ViewModelBase : DisposableBase
    {
        protected WirecastCtrlWinViewModel MainViewModel;

        public ViewModelBase()
        {
        }

        public void ShowErrorMessage(string msg)
        {
            MessageBox.Show(msg, "error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            return;
        }

        public void ShowMessage(string msg)
        {
            MessageBox.Show(msg);
            return;
        }

        public Boolean IsDevelopModeKeyPress()
        {
            // Masking with Shift|Control keeps only those two bits, so the check is true only when
            // both are held. Alt or other modifiers held as well do not change the result.
            if((Control.ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control))
            {
                return true;
            }
            return false;
        }

    }
}
