/*
 * Code-behind for the check dialog. Each button forwards the click to the view model taken from
 * the DataContext, then closes the window.
 */
using System.Windows;
using System.Windows.Controls;



namespace Lanvalor.TL1_WirecastCtrlWin.Views
{
    /// <summary>
    /// WirecastCheckedBoxWin.xaml の相互作用ロジック
    /// </summary>
    public partial class WirecastCheckedBoxWin : MahApps.Metro.Controls.MetroWindow
    {

        private ViewModels.WirecastCheckedBoxWinViewModel CheckedBoxViewModel
        {
            get;
            set;
        }


        public WirecastCheckedBoxWin()
        {
            InitializeComponent();
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // The view model is read from DataContext at click time, so it is whatever was
            // assigned after construction. The as cast gives null if the DataContext is any other
            // type.
            CheckedBoxViewModel = this.DataContext as ViewModels.WirecastCheckedBoxWinViewModel;
            CheckedBoxViewModel.OnOKButtonClicked();
            // Closing comes after the view model call, so the view model handles the choice while
            // the window is still open.
            this.Close();
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            CheckedBoxViewModel = this.DataContext as ViewModels.WirecastCheckedBoxWinViewModel;
            CheckedBoxViewModel.OnCancelButtonClicked();
            this.Close();
        }

    }


}
