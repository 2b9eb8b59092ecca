/*
 * Drives tally lights for seven stations of sixteen channels each from the live and preview state
 * of shots reported by an API model. A background loop runs one pass about every 100 ms. Each pass
 * gives every channel of each connected station a one-character code ("1" live, "2" preview, "0"
 * off), colours the channel indicators to match, and sends the station's sixteen-character string
 * over TCP only when it differs from the last one sent. Connection changes from the TCP model
 * enable or disable stations and reset or clear their channels. Editing shot assignments and
 * reacting to changed settings both stop the loop, wait for it, and start a new one with a fresh
 * cancellation source. Failures found on the polling thread only set flags, which the Detect
 * methods later act on with message boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using Lanvalor.TL1_WirecastCtrlWin.Models;
using Lanvalor.TL1_WirecastCtrlWin.Views;
using Microsoft.Win32;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lanvalor.TL1_WirecastApi;
using Reactive.Bindings.Interactivity;
using System.Windows;
using System.Windows.Media;

namespace Lanvalor.TL1_WirecastCtrlWin.ViewModels
{
    /// <summary>
    /// Station state lives in StationIDArray and in the tally arrays below, which both the polling
    /// thread and the UI thread touch. For this reason the three methods that rebuild tally strings
    /// are marked Synchronized.
    /// </summary>
    public class WirecastCtrlWinViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Replaced with a new source each time the loop restarts. Code that stops the loop cancels
        /// and disposes the current source first, so a source is never reused after a stop.
        /// </summary>
        CancellationTokenSource cancellationSource;
        /// <summary>
        /// Fixed sizes of the tally tables: seven stations of sixteen channels each. Every tally
        /// string is ChannelCounts characters long.
        /// </summary>
        static int StationCounts = 7;
        static int ChannelCounts = 16;
        /// <summary>
        /// Per-channel codes that are concatenated into the string sent to a station: off, live and
        /// preview.
        /// </summary>
        static string OffString = "0";
        static string LiveString = "1";
        static string PreviewString = "2";

        /// <summary>
        /// TallyCommIndex[station][channel] holds the current code for one channel. It starts as a
        /// 7 by 16 table of OffString and is rewritten by ProcessLoop and StationSelectClear.
        /// </summary>
        string[][] TallyCommIndex = Enumerable.Range(0, StationCounts).Select(_ => Enumerable.Repeat(OffString, ChannelCounts).ToArray()).ToArray();
        /// <summary>
        /// Last string built for each station, e.g. "1002000000000000" when channel 0 is live and
        /// channel 3 is in preview.
        /// </summary>
        string[] TallyCommPhrase = Enumerable.Repeat("", StationCounts).ToArray();
        /// <summary>
        /// Last string actually sent to each station. A new string is sent only when it differs
        /// from this one, so traffic follows state changes rather than every 100 ms pass.
        /// </summary>
        string[] TallyCommPhrase_Temp = Enumerable.Repeat("", StationCounts).ToArray();

        /// <summary>
        /// Holds the same seven objects as StationID_0 to StationID_6, indexed by station number;
        /// SendComm, the tally tables and the settings file all use that index. It is passed by ref
        /// to the checkbox dialog's view model.
        /// </summary>
        public ReactiveProperty<WirecastStatusInfo>[] StationIDArray;

        readonly CompositeDisposable Disposables = new CompositeDisposable();

        /// <summary>
        /// Supplies the per-station connection state observed in the constructor, and sends tally
        /// strings through SendComm.
        /// </summary>
        WirecastListenerTcpModel InstanceTcpModel = new WirecastListenerTcpModel();
        /// <summary>
        /// Queried for shot lists and for whether a shot ID is live or in preview. A throw from its
        /// GetShotNum ends the polling loop.
        /// </summary>
        WirecastListenerApiModel InstanceAPIModel = new WirecastListenerApiModel();

        /// <summary>
        /// Set by Dispose so that later calls return at once.
        /// </summary>
        bool dispose_flg;

        /// <summary>
        /// Set on the polling thread when a selected shot can no longer be queried.
        /// DetectSettingsUnmatch reads it and resets it.
        /// </summary>
        bool SettingsUnmatch = false;
        /// <summary>
        /// Set on the polling thread when GetShotNum throws. DetectWirecastClosed reads it and
        /// resets it.
        /// </summary>
        bool WirecastClosed = false;
        /// <summary>
        /// Task running ControlLoop. It is kept so that a stop can Wait for the current pass to end
        /// before state is edited.
        /// </summary>
        private Task TallyCtrlTask;

        // 通知プロパティ
        public ReactiveProperty<WirecastStatusInfo> StationID_1 { get; set; }
        public ReactiveProperty<WirecastStatusInfo> StationID_0 { get; set; }
        public ReactiveProperty<WirecastStatusInfo> StationID_2 { get; set; }
        public ReactiveProperty<WirecastStatusInfo> StationID_3 { get; set; }
        public ReactiveProperty<WirecastStatusInfo> StationID_4 { get; set; }
        public ReactiveProperty<WirecastStatusInfo> StationID_5 { get; set; }
        public ReactiveProperty<WirecastStatusInfo> StationID_6 { get; set; }

        /// <summary>
        /// Connection state strings mirrored from the TCP model. Only TCPIP_CONNECTED and
        /// TCPIP_DISCONNECTED trigger actions; any other value is ignored.
        /// </summary>
        public ReactiveProperty<string> Connect_StationID0 { get; set; }
        public ReactiveProperty<string> Connect_StationID1 { get; set; }
        public ReactiveProperty<string> Connect_StationID2 { get; set; }
        public ReactiveProperty<string> Connect_StationID3 { get; set; }
        public ReactiveProperty<string> Connect_StationID4 { get; set; }
        public ReactiveProperty<string> Connect_StationID5 { get; set; }
        public ReactiveProperty<string> Connect_StationID6 { get; set; }
        
        //パラメータボタン
        public ReactiveCommand ButtonCommand_Channel { get; }


        public ReactiveProperty<Dictionary<string, WirecastClientInfo>> Clients { get; }

        // プロパティーの変更を通知
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds the seven station properties, hooks up the channel button command, subscribes to
        /// each station's connection state, and starts the polling loop last. Because the loop
        /// starts last, it never sees an unassigned station.
        /// </summary>
        public WirecastCtrlWinViewModel()
        {
        

            // Disposable系はAdd対象箇所に
            StationID_0 = new ReactiveProperty<WirecastStatusInfo>(new WirecastStatusInfo()).AddTo(this.Disposables);
            StationID_1 = new ReactiveProperty<WirecastStatusInfo>(new WirecastStatusInfo()).AddTo(this.Disposables);
            StationID_2 = new ReactiveProperty<WirecastStatusInfo>(new WirecastStatusInfo()).AddTo(this.Disposables);
            StationID_3 = new ReactiveProperty<WirecastStatusInfo>(new WirecastStatusInfo()).AddTo(this.Disposables);
            StationID_4 = new ReactiveProperty<WirecastStatusInfo>(new WirecastStatusInfo()).AddTo(this.Disposables);
            StationID_5 = new ReactiveProperty<WirecastStatusInfo>(new WirecastStatusInfo()).AddTo(this.Disposables);
            StationID_6 = new ReactiveProperty<WirecastStatusInfo>(new WirecastStatusInfo()).AddTo(this.Disposables);
            // This order fixes the station index: StationIDArray[n] is StationID_n.
            StationIDArray = new ReactiveProperty<WirecastStatusInfo>[] { StationID_0, StationID_1, StationID_2, StationID_3, StationID_4, StationID_5, StationID_6};
            ButtonCommand_Channel = new ReactiveCommand().AddTo(this.Disposables);
            // Every channel button press goes to OnChannelButtonClick with that button's command
            // parameter.
            ButtonCommand_Channel.Subscribe(x => OnChannelButtonClick(x)).AddTo(this.Disposables);

            Connect_StationID0  = InstanceTcpModel.StationID0_Connect.ToReactiveProperty().AddTo(this.Disposables);
            // On connect, the station turns DarkBlue, is enabled, and gets an all-off string from
            // OnInitChannel. On disconnect, it turns White and is disabled. The colour read
            // beforehand tells whether it was connected until now: if so, its selections are
            // cleared and one error box is shown, while a repeated disconnect value finds it
            // already White and does nothing more. Stations 1 to 6 below repeat this with their
            // own index.
            Connect_StationID0.Subscribe(x =>
            {
                if (x.Equals(WirecastConst.TCPIP_CONNECTED)) {
                    StationID_0.Value.StationID_Color.Value = Brushes.DarkBlue;
                    StationID_0.Value.StationIDConnected = true;
                    StationID_0.Value.StationEnable.Value = true;
                    OnInitChannel(0);
                }
                else if (x.Equals(WirecastConst.TCPIP_DISCONNECTED)) {
                    Brush colorTemp = StationID_0.Value.StationID_Color.Value;
                    StationID_0.Value.StationID_Color.Value = Brushes.White;
                    StationID_0.Value.StationIDConnected = false;
                    StationID_0.Value.StationEnable.Value = false;
                    // In this class DarkBlue is set only by the connected branches, so this test
                    // means the link has just dropped.
                    if (colorTemp.Equals(Brushes.DarkBlue)) {
                        StationSelectClear(0);
                        MessageBox.Show("StationID 0 Disconnected", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
            });
            
            Connect_StationID1 = InstanceTcpModel.StationID1_Connect.ToReactiveProperty().AddTo(this.Disposables);
            Connect_StationID1.Subscribe(x =>
            {
                if (x.Equals(WirecastConst.TCPIP_CONNECTED)) {
                    StationID_1.Value.StationID_Color.Value = Brushes.DarkBlue;
                    StationID_1.Value.StationIDConnected = true;
                    StationID_1.Value.StationEnable.Value = true;
                    OnInitChannel(1);
                }
                else if (x.Equals(WirecastConst.TCPIP_DISCONNECTED)) {
                    Brush colorTemp = StationID_1.Value.StationID_Color.Value;
                    StationID_1.Value.StationID_Color.Value = Brushes.White;
                    StationID_1.Value.StationIDConnected = false;
                    StationID_1.Value.StationEnable.Value = false;
                    if (colorTemp.Equals(Brushes.DarkBlue)) {
                        StationSelectClear(1);
                        MessageBox.Show("StationID 1 Disconnected", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
            });
            
            Connect_StationID2 = InstanceTcpModel.StationID2_Connect.ToReactiveProperty().AddTo(this.Disposables);
            Connect_StationID2.Subscribe(x =>
            {
                if (x.Equals(WirecastConst.TCPIP_CONNECTED)) {
                    StationID_2.Value.StationID_Color.Value = Brushes.DarkBlue;
                    StationID_2.Value.StationIDConnected = true;
                    StationID_2.Value.StationEnable.Value = true;
                    OnInitChannel(2);
                }
                else if (x.Equals(WirecastConst.TCPIP_DISCONNECTED))
                {
                    Brush colorTemp = StationID_2.Value.StationID_Color.Value;
                    StationID_2.Value.StationID_Color.Value = Brushes.White;
                    StationID_2.Value.StationIDConnected = false;
                    StationID_2.Value.StationEnable.Value = false;
                    if (colorTemp.Equals(Brushes.DarkBlue))
                    {
                        StationSelectClear(2);
                        MessageBox.Show("StationID 2 Disconnected", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
            });
            
            Connect_StationID3 = InstanceTcpModel.StationID3_Connect.ToReactiveProperty().AddTo(this.Disposables);
            Connect_StationID3.Subscribe(x =>
            {
                if (x.Equals(WirecastConst.TCPIP_CONNECTED)) {
                    StationID_3.Value.StationID_Color.Value = Brushes.DarkBlue;
                    StationID_3.Value.StationIDConnected = true;
                    StationID_3.Value.StationEnable.Value = true;
                    OnInitChannel(3);
                }
                else if (x.Equals(WirecastConst.TCPIP_DISCONNECTED))
                {
                    Brush colorTemp = StationID_3.Value.StationID_Color.Value;
                    StationID_3.Value.StationID_Color.Value = Brushes.White;
                    StationID_3.Value.StationIDConnected = false;
                    StationID_3.Value.StationEnable.Value = false;
                    if (colorTemp.Equals(Brushes.DarkBlue))
                    {
                        StationSelectClear(3);
                        MessageBox.Show("StationID 3 Disconnected", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
            });

            Connect_StationID4 = InstanceTcpModel.StationID4_Connect.ToReactiveProperty().AddTo(this.Disposables);
            Connect_StationID4.Subscribe(x =>
            {
                if (x.Equals(WirecastConst.TCPIP_CONNECTED)) {
                    StationID_4.Value.StationID_Color.Value = Brushes.DarkBlue;
                    StationID_4.Value.StationIDConnected = true;
                    StationID_4.Value.StationEnable.Value = true;
                    OnInitChannel(4);
                }
                else if (x.Equals(WirecastConst.TCPIP_DISCONNECTED))
                {
                    Brush colorTemp = StationID_4.Value.StationID_Color.Value;
                    StationID_4.Value.StationID_Color.Value = Brushes.White;
                    StationID_4.Value.StationIDConnected = false;
                    StationID_4.Value.StationEnable.Value = false;
                    if (colorTemp.Equals(Brushes.DarkBlue))
                    {
                        StationSelectClear(4);
                        MessageBox.Show("StationID 4 Disconnected", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
            });

            Connect_StationID5 = InstanceTcpModel.StationID5_Connect.ToReactiveProperty().AddTo(this.Disposables);
            Connect_StationID5.Subscribe(x =>
            {
                if (x.Equals(WirecastConst.TCPIP_CONNECTED))
                {
                    StationID_5.Value.StationID_Color.Value = Brushes.DarkBlue;
                    StationID_5.Value.StationIDConnected = true;
                    StationID_5.Value.StationEnable.Value = true;
                    OnInitChannel(5);
                }
                else if (x.Equals(WirecastConst.TCPIP_DISCONNECTED))
                {
                    Brush colorTemp = StationID_5.Value.StationID_Color.Value;
                    StationID_5.Value.StationID_Color.Value = Brushes.White;
                    StationID_5.Value.StationIDConnected = false;
                    StationID_5.Value.StationEnable.Value = false;
                    if (colorTemp.Equals(Brushes.DarkBlue))
                    {
                        StationSelectClear(5);
                        MessageBox.Show("StationID 5 Disconnected", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
            });

            Connect_StationID6 = InstanceTcpModel.StationID6_Connect.ToReactiveProperty().AddTo(this.Disposables);
            Connect_StationID6.Subscribe(x =>
            {
                if (x.Equals(WirecastConst.TCPIP_CONNECTED)) {
                    StationID_6.Value.StationID_Color.Value = Brushes.DarkBlue;
                    StationID_6.Value.StationIDConnected = true;
                    StationID_6.Value.StationEnable.Value = true;
                    OnInitChannel(6);
                }
                else if (x.Equals(WirecastConst.TCPIP_DISCONNECTED))
                {
                    Brush colorTemp = StationID_6.Value.StationID_Color.Value;
                    StationID_6.Value.StationID_Color.Value = Brushes.White;
                    StationID_6.Value.StationIDConnected = false;
                    StationID_6.Value.StationEnable.Value = false;
                    if (colorTemp.Equals(Brushes.DarkBlue))
                    {
                        StationSelectClear(6);
                        MessageBox.Show("StationID 6 Disconnected", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
            });

            //クライアントの制御
            cancellationSource = new CancellationTokenSource();
            // Runs on the thread pool. The Task is kept in TallyCtrlTask so a later stop can wait
            // for it.
            TallyCtrlTask = Task.Run(() => ControlLoop(cancellationSource.Token));
        }

        /// <summary>
        /// Synchronized locks on this instance, so a station reset cannot interleave with
        /// ProcessLoop or StationSelectClear rewriting the same tally arrays.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void OnInitChannel(int StationNumber)
        {
            // Builds ChannelCounts copies of OffString (sixteen "0" characters) and whitens every
            // channel indicator of the station.
            TallyCommPhrase[StationNumber] = "";
            for (int channel = 0; channel < ChannelCounts; channel++)
            {
                TallyCommPhrase[StationNumber] = TallyCommPhrase[StationNumber] + OffString;
                this.StationIDArray[StationNumber].Value.ChannelColorArray[channel].Value = Brushes.White;
            }
            // Recording the string as already sent means the next ProcessLoop pass sends again
            // only once a channel changes. TallyCommIndex is left as it is; the next pass rewrites
            // the entries for the station's channels.
            TallyCommPhrase_Temp[StationNumber] = TallyCommPhrase[StationNumber];
            // Sent unconditionally, even if the same string went out before.
            InstanceTcpModel.SendComm(StationNumber, TallyCommPhrase[StationNumber]);
        }

        /// <summary>
        /// Stops the polling loop, opens the shot selection dialog for the pressed button, and
        /// restarts the loop whether the dialog succeeds or throws.
        /// </summary>
        private void OnChannelButtonClick(object x)
        {
            // The command parameter is split on spaces into the arguments that the dialog view
            // model reads; that class decides what they mean.
            string[] arguments = x.ToString().Split(' ');
            try
            {
                // Cancelling and then waiting means no ProcessLoop pass reads ShotItemArray or
                // ChannelButtonArray while the dialog edits them. The Wait blocks this thread
                // until the running pass, its 100 ms delay and the GetShotNum probe have finished.
                if (!cancellationSource.IsCancellationRequested) cancellationSource.Cancel();
                cancellationSource.Dispose();
                TallyCtrlTask.Wait();

                // The dialog view model gets a fresh shot list from the API model. It is disposed
                // when the block ends, whether or not the dialog was shown.
                using (var viewmodel = new WirecastCheckedBoxWinViewModel(InstanceAPIModel.LoadLayerShots(), ref StationIDArray, ref arguments))
                {
                    // An empty shot list shows an information box instead of the dialog.
                    if (viewmodel.ShotData.Count > 0)
                    {
                        var view = new WirecastCheckedBoxWin() { DataContext = viewmodel };
                        // ShowDialog is modal, so the loop restarts only after the dialog closes.
                        view.ShowDialog();
                    }
                    else
                    {
                        MessageBox.Show("No shots available.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                // A new source is needed because the old one was cancelled and disposed above.
                cancellationSource = new CancellationTokenSource();
                TallyCtrlTask = Task.Run(() => ControlLoop(cancellationSource.Token));
            }
            catch(Exception e)
            {
                MessageBox.Show("Shot settings failure.\n(" + e.Message + ")", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // The loop restarts after a failure too, so tally output resumes.
                cancellationSource = new CancellationTokenSource();
                TallyCtrlTask = Task.Run(() => ControlLoop(cancellationSource.Token));
            }
        }

        /// <summary>
        /// Acts on the flag set by ProcessLoop. When a selected shot could not be queried, it
        /// restarts the loop around a warning box, and the shots that were deselected stay
        /// deselected. Does nothing when the flag is clear.
        /// </summary>
        public void DetectSettingsUnmatch()
        {
            if (SettingsUnmatch)
            {
                SettingsUnmatch = false;
                if (!cancellationSource.IsCancellationRequested) cancellationSource.Cancel();
                cancellationSource.Dispose();
                TallyCtrlTask.Wait();
                MessageBox.Show("Wirecast Settings changed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly);
                cancellationSource = new CancellationTokenSource();
                TallyCtrlTask = Task.Run(() => ControlLoop(cancellationSource.Token));
            }
        }

        /// <summary>
        /// Returns true once after ControlLoop has stopped on a failed GetShotNum probe; in that
        /// case it disposes the view model, clears every station's selections and shows an error.
        /// Otherwise it does nothing and returns false.
        /// </summary>
        public bool DetectWirecastClosed()
        {
            if (WirecastClosed)
            {
                WirecastClosed = false;
                // Stops the loop and disposes all reactive properties and subscriptions before the
                // selections are cleared.
                Dispose();
                // Sends an all-off string to each station whose last sent string was not already
                // all off.
                AllSelectClear();
                MessageBox.Show("Wirecast appliation failure.", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs until its token is cancelled. Each iteration runs one ProcessLoop pass and a 100 ms
        /// delay on the thread pool, then probes the API with GetShotNum. Cancellation is checked
        /// only between iterations, so a pass in progress always completes.
        /// </summary>
        public async Task ControlLoop(CancellationToken cancellation)
        {
            while (!cancellation.IsCancellationRequested)
            {
                // ProcessLoop does not look at the token it is given; stopping relies on the while
                // test above.
                await Task.Run(async () => { 
                    this.ProcessLoop(cancellation); 
                    await Task.Delay(100); 
                });
                try
                {
                    // Used only as a liveness probe; the returned value is discarded.
                    InstanceAPIModel.GetShotNum();
                }
                catch
                {
                    // A throw here sets WirecastClosed and cancels the current source, which ends
                    // this loop. DetectWirecastClosed reports it later.
                    WirecastClosed = true;
                    if (!cancellationSource.IsCancellationRequested) cancellationSource.Cancel();
                    cancellationSource.Dispose();
                }
            }
        }

        /// <summary>
        /// One polling pass. For every connected station it works out each channel's code from that
        /// channel's selected shots, updates the channel buttons and colours, and sends the
        /// station's string if it changed. Being Synchronized, it never overlaps OnInitChannel or
        /// StationSelectClear.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ProcessLoop(CancellationToken cancellation)
        {
            int StationCounter = 0;
            foreach (var i in StationIDArray)
            {
                // Disconnected stations are skipped, but the counter still advances, so
                // StationCounter always equals the array index.
                if (!i.Value.StationIDConnected)
                {
                    StationCounter += 1;
                    continue;
                }
                int ChannelCounter = 0;
                // Each ShotItemArray entry is one channel's list of shots. It must have no more
                // entries than ChannelCounts, because ChannelCounter also indexes TallyCommIndex
                // and the colour and button arrays.
                foreach (var j in i.Value.ShotItemArray)
                {
                    // A channel whose button is unset is forced off without querying the API.
                    if (i.Value.ChannelButtonArray[ChannelCounter].Value.Equals(WirecastCtrlConst.UNSETTED))
                    {
                        TallyCommIndex[StationCounter][ChannelCounter] = OffString;
                        ChannelCounter++;
                        continue;
                    }
                    // Live outranks preview: a channel becomes "1" if any selected shot is live,
                    // otherwise "2" if any is in preview, otherwise it stays "0". For example,
                    // shot A in preview and shot B live gives "1" whichever is checked first.
                    string BlinkTemp = OffString;
                    bool SelectedFlag = false;
                    foreach (var k in j)
                    {
                        if (k.Selected)
                        {
                            SelectedFlag = true;
                            try
                            {
                                bool PreviewFlag = InstanceAPIModel.IsShotIDInPreview(k.id);
                                bool LiveFlag = InstanceAPIModel.IsShotIDLive(k.id);
                                if (PreviewFlag || LiveFlag)
                                {
                                    if (LiveFlag)
                                    {
                                        BlinkTemp = LiveString;
                                    }
                                    else if (!BlinkTemp.Equals(LiveString))
                                    {
                                        BlinkTemp = PreviewString;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // A selected shot whose ID the API rejects is deselected, and the
                                // mismatch is flagged for DetectSettingsUnmatch. The channel's
                                // other shots still count.
                                k.Selected = false;
                                SettingsUnmatch = true;
                            }
                        }
                    }
                    TallyCommIndex[StationCounter][ChannelCounter] = BlinkTemp;
                    // Buttons follow the selection. A channel whose last selected shot was just
                    // dropped becomes UNSETTED and is skipped on later passes.
                    if (SelectedFlag)
                    {
                        i.Value.ChannelButtonArray[ChannelCounter].Value = WirecastCtrlConst.SETTED;
                    }
                    else
                    {
                        i.Value.ChannelButtonArray[ChannelCounter].Value = WirecastCtrlConst.UNSETTED;
                    }
                    ChannelCounter++;
                }
                // The string is rebuilt from all ChannelCounts entries of TallyCommIndex,
                // including channels not touched above. Red marks live, LightGreen preview and
                // White off.
                TallyCommPhrase[StationCounter] = "";
                int ColorIterator = 0;
                foreach (var j in TallyCommIndex[StationCounter])
                {
                    TallyCommPhrase[StationCounter] = TallyCommPhrase[StationCounter] + j;
                    if (j.Equals(LiveString))
                    {
                        i.Value.ChannelColorArray[ColorIterator].Value = Brushes.Red;
                    }
                    else if (j.Equals(PreviewString))
                    {
                        i.Value.ChannelColorArray[ColorIterator].Value = Brushes.LightGreen;
                    }
                    else
                    {
                        i.Value.ChannelColorArray[ColorIterator].Value = Brushes.White;
                    }
                    ColorIterator++;
                }
                // Sent only on change. For example, it goes out when "0000000000000000" becomes
                // "1000000000000000" as channel 0 goes live, and not again while channel 0 stays
                // live.
                if (!TallyCommPhrase[StationCounter].Equals(TallyCommPhrase_Temp[StationCounter]))
                {
                    TallyCommPhrase_Temp[StationCounter] = TallyCommPhrase[StationCounter];
                    InstanceTcpModel.SendComm(StationCounter, TallyCommPhrase[StationCounter]);
                }
                StationCounter += 1;
            }
        }
        /// <summary>
        /// Clears every station in index order, whether connected or not.
        /// </summary>
        public void AllSelectClear()
        {
            int StationCounter = 0;
            foreach (var i in StationIDArray)
            {
                StationSelectClear(StationCounter);
                StationCounter++;
            }
        }

        /// <summary>
        /// Deselects every shot of one station, sets its channels off and UNSETTED, whitens the
        /// indicators, and sends the all-off string if the last string sent was different. Called
        /// on disconnect and from AllSelectClear.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StationSelectClear(int StationNumber)
        {
            var i = StationIDArray[StationNumber];

            int ChannelCounter = 0;
            foreach (var j in i.Value.ShotItemArray)
            {
                foreach (var k in j)
                {
                    k.Selected = false;
                }
                TallyCommIndex[StationNumber][ChannelCounter] = OffString;
                i.Value.ChannelButtonArray[ChannelCounter].Value = WirecastCtrlConst.UNSETTED;
                ChannelCounter++;
            }
            TallyCommPhrase[StationNumber] = "";
            int ColorIterator = 0;
            foreach (var j in TallyCommIndex[StationNumber])
            {
                TallyCommPhrase[StationNumber] = TallyCommPhrase[StationNumber] + j;
                i.Value.ChannelColorArray[ColorIterator].Value = Brushes.White;
                ColorIterator++;
            }
            // If the station's last sent string was already all off, nothing is sent.
            if (!TallyCommPhrase[StationNumber].Equals(TallyCommPhrase_Temp[StationNumber]))
            {
                TallyCommPhrase_Temp[StationNumber] = TallyCommPhrase[StationNumber];
                InstanceTcpModel.SendComm(StationNumber, TallyCommPhrase[StationNumber]);
            }
        }

        /// <summary>
        /// Several paths call this method, and the flag turns every call after the first into a
        /// no-op. It stops the polling loop and disposes all the reactive properties and
        /// subscriptions, including the connection handlers.
        /// </summary>
        public void Dispose()
        {
            if (this.dispose_flg) return;

            // Only the current loop's source is cancelled, and TallyCtrlTask is not awaited, so a
            // pass that is already running still finishes.
            if (!cancellationSource.IsCancellationRequested) cancellationSource.Cancel();
            cancellationSource.Dispose();
            this.Disposables.Dispose();
            GC.SuppressFinalize(this);
            // The flag is set last, so if a step above throws, a later call runs the whole
            // sequence again.
            this.dispose_flg = true;
        }

        /// <summary>
        /// Asks for a target file with the *.json filter preselected, and saves there only if the
        /// user confirms.
        /// </summary>
        public void ShotSettings_SaveDialog()
        {
            var dialog = new SaveFileDialog();
            dialog.Filter = "Setting File(*.json)|*.json|(*.*)|*.*";
            dialog.FilterIndex = 1;

            if (dialog.ShowDialog() == true)
            {
                ShotSettings_Save(dialog.FileName);
            }
        }
        /// <summary>
        /// Serialises the whole StationIDArray (all seven stations, connected or not) to JSON and
        /// overwrites the file. Any serialisation or I/O failure is shown in a box instead of being
        /// thrown.
        /// </summary>
        public void ShotSettings_Save(string filename)
        {
            try
            {
                string json = JsonConvert.SerializeObject(StationIDArray);
                writeFile(filename, "utf-8", json);
            }
            catch(Exception e)
            {
                MessageBox.Show("File write failure.\n(" + e.Message + ")", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Lets the user pick a settings file with the *.json filter preselected, and loads it only
        /// if the user confirms.
        /// </summary>
        public void ShotSettings_LoadDialog()
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "Setting File(*.json)|*.json|(*.*)|*.*";
            dialog.FilterIndex = 1;

            if (dialog.ShowDialog() == true)
            {
                ShotSettings_Load(dialog.FileName);
            }
        }
        /// <summary>
        /// Applies a saved file to the stations that are currently connected, matching them by
        /// array position.
        /// </summary>
        public void ShotSettings_Load(string filename)
        {
            try
            {
                // If the file holds fewer stations than the highest connected index needs, the
                // loop throws partway. Stations already processed keep their new values.
                ReactiveProperty<WirecastStatusInfo>[] stationidarraytemp = JsonConvert.DeserializeObject<ReactiveProperty<WirecastStatusInfo>[]>(ReadAllLine(filename, "utf-8"));
                int StationCounter = 0;
                foreach (var i in StationIDArray)
                {
                    // Disconnected stations keep their current shots; connected ones take the
                    // shots from the file.
                    if (!i.Value.StationIDConnected)
                    {
                        StationCounter += 1;
                        continue;
                    }
                    int ChannelCounter = 0;
                    // The loaded shot list replaces the station's own, so its Selected flags are
                    // what ProcessLoop reads on its next pass. Channel colours are not set here;
                    // that next pass updates them.
                    i.Value.ShotItemArray = stationidarraytemp[StationCounter].Value.ShotItemArray;


                    foreach (var j in i.Value.ShotItemArray)
                    {
                        // Copies each channel's SETTED or UNSETTED state by index, for as many
                        // channels as the loaded shot list has.
                        i.Value.ChannelButtonArray[ChannelCounter].Value = stationidarraytemp[StationCounter].Value.ChannelButtonArray[ChannelCounter].Value;
                        ChannelCounter++;
                    }
                    StationCounter += 1;
                }
            }
            catch(Exception e)
            {
                // Any failure ends up here, including a missing file, invalid JSON or a short
                // station array.
                MessageBox.Show("File read failure.\n(" + e.Message + ")", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        //ファイルを書き込む関数 
        //filePath = 書き込むファイル
        //endodingName = 文字列エンコーディング名 "utf-8"など
        //writeText = 書き込む文字列
        public static void writeFile(String filePath, String encodingName, String writeText)
        {
            // GetEncoding throws for an unknown encoding name; the caller's catch reports that.
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding(encodingName);
            // The second argument, append, is false, so an existing file is overwritten.
            using (StreamWriter sw = new StreamWriter(filePath, false, enc))
            {
                // WriteLine adds a line terminator after the text.
                sw.WriteLine(writeText);
            }
        }

        //ファイルを読み込む関数 
        //filePath = 読み込むファイル
        //endodingName = 文字列エンコーディング名 "utf-8"など
        //引数はstring型
        public static string ReadAllLine(String filePath, String encodingName)
        {
            string str;
            using (StreamReader sr = new StreamReader(filePath, System.Text.Encoding.GetEncoding(encodingName)))
            {
                // Reads the whole file into one string, which is the form the JSON deserialiser
                // expects.
                str = sr.ReadToEnd();
            }

            return str;
        }
    }
}
