/*
 * Code-behind for the main window. It creates WirecastCtrlWinViewModel as the DataContext and
 * passes the settings save and load clicks on to it. Closing needs a Yes/No confirmation. A 500 ms
 * DispatcherTimer polls the view model for settings that disagree with Wirecast and for Wirecast
 * having closed, and it shuts the application down in the second case.
 */
using Lanvalor.TL1_WirecastCtrlWin.Models;
using Lanvalor.TL1_WirecastCtrlWin.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

using System.ComponentModel;

using System.Windows.Threading;

using Lanvalor.TL1_WirecastCtrlWin.Properties;

using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace Lanvalor.TL1_WirecastCtrlWin.Views
{
    /// <summary>
    /// WirecastCtrlWin.xaml の相互作用ロジック
    /// </summary>
    public partial class WirecastCtrlWin : MahApps.Metro.Controls.MetroWindow
    {

        public object WirecastApp;
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so the checks can touch the view model
        /// and the UI directly.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        private WirecastCtrlWinViewModel ViewModel
        {
            get;
            set;
        }

        /// Constructor 
        public WirecastCtrlWin()
        {
            ViewModel = new WirecastCtrlWinViewModel();
            this.InitializeComponent();

            DataContext = ViewModel;

            // 500 ms between polls.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);

            timer.Tick += new EventHandler(TimerDetectWirecastError);

            timer.Start();
        }

        void WirecastCtrlWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Answering No sets Cancel, so the window stays open. Yes lets the close go on.
            if (MessageBox.Show(Properties.Resources.Closing_OK ,"",MessageBoxButton.YesNo,MessageBoxImage.Warning ) == MessageBoxResult.No) 
            {
                //[NO] button pushed -> cancel closing
                e.Cancel = true;
            }
        }

        private void button_settings_save_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ShotSettings_SaveDialog();
        }

        private void button_settings_load_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ShotSettings_LoadDialog();
        }

        private void TimerDetectWirecastError(object sender, EventArgs e)
        {
            // Stopping the timer keeps another tick from starting while the checks run. Restarting
            // at the end starts the next 500 ms interval after they finish.
            timer.Stop();
            //StID、ソースと Wirecastの設定食い違い検査
            ViewModel.DetectSettingsUnmatch();

            //Wirecastクローズの検出
            if ( ViewModel.DetectWirecastClosed() )
            {
                //強制終了
                Application.Current.Shutdown();
            }

            timer.Start();

        }
    }
}
