/*
 * Holds the bindable display state for a station entry and sixteen channels. For the station it
 * keeps a connection flag, an enable flag and a colour. For each channel it keeps a colour brush,
 * button text, tooltip text and a collection of ShotItem objects. The constructor first creates
 * each per-channel ReactiveProperty, then gathers those same instances into index-ordered arrays,
 * so channel n can be reached as element n-1 instead of by naming its CHn property. Because the
 * arrays and the named properties share instances, a value written through either route reaches
 * any binding on the other.
 */
using Lanvalor.TL1_WirecastApi;
using Reactive.Bindings;
using System.Windows.Media;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace Lanvalor.TL1_WirecastCtrlWin.ViewModels
{
    /// <summary>
    /// The class has no members beyond its constructor and properties. All later updates therefore
    /// come through the Value of the reactive properties, through changes to the collections, or
    /// through the public setters replacing whole objects.
    /// </summary>
    public class WirecastStatusInfo
    {
        /// <summary>
        /// Sizes only ShotItemArray. The colour, button and tooltip arrays are fixed at sixteen
        /// entries by their literal lists, so changing this number alone would leave ShotItemArray
        /// a different length from the other three arrays.
        /// </summary>
        static int ChannelCounts=16;

        /**コンストラクタ
        * ※プロパティの初期値を設定
        */
        public WirecastStatusInfo()
        {
            //初期値
            StationIDConnected = false;
            // Every property built with this mode combines two behaviours. DistinctUntilChanged
            // means assigning the value it already holds (for example the shared Brushes.White
            // instance again) raises no notification. RaiseLatestValueOnSubscribe means a
            // subscriber that attaches later still receives the current value immediately.
            StationID_Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            // Starts false, so the station reads as not enabled until Value is set to true. Unlike
            // StationIDConnected, which is a plain bool assigned just above, this one notifies its
            // subscribers when it changes.
            StationEnable = new ReactiveProperty<bool>(false, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            // CH1Color through CH16Color all start with the same white brush. They differ only in
            // their position in ChannelColorArray, from CH1Color at index 0 to CH16Color at index
            // 15.
            CH1Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH2Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH3Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH4Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH5Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH6Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH7Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH8Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH9Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH10Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH11Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH12Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH13Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH14Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH15Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH16Color = new ReactiveProperty<Brush>(Brushes.White, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            // All sixteen button texts start at WirecastCtrlConst.UNSETTED. Because of
            // DistinctUntilChanged, writing UNSETTED back to a channel that still shows it raises
            // nothing.
            CH1ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH2ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH3ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH4ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH5ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH6ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH7ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH8ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH9ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH10ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH11ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH12ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH13ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH14ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH15ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            CH16ButtonContent = new ReactiveProperty<string>(WirecastCtrlConst.UNSETTED, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            // The tooltip properties get no initial value and no explicit mode. Their Value
            // therefore starts as null, the default for string, unlike the button texts; code that
            // reads a tooltip before one has been set must allow for null.
            CH1ToolTipContent = new ReactiveProperty<string>();
            CH2ToolTipContent = new ReactiveProperty<string>();
            CH3ToolTipContent = new ReactiveProperty<string>();
            CH4ToolTipContent = new ReactiveProperty<string>();
            CH5ToolTipContent = new ReactiveProperty<string>();
            CH6ToolTipContent = new ReactiveProperty<string>();
            CH7ToolTipContent = new ReactiveProperty<string>();
            CH8ToolTipContent = new ReactiveProperty<string>();
            CH9ToolTipContent = new ReactiveProperty<string>();
            CH10ToolTipContent = new ReactiveProperty<string>();
            CH11ToolTipContent = new ReactiveProperty<string>();
            CH12ToolTipContent = new ReactiveProperty<string>();
            CH13ToolTipContent = new ReactiveProperty<string>();
            CH14ToolTipContent = new ReactiveProperty<string>();
            CH15ToolTipContent = new ReactiveProperty<string>();
            CH16ToolTipContent = new ReactiveProperty<string>();

            //Picture用のReactiveCollection
            ShotItemArray = new ReactiveCollection<ShotItem>[ChannelCounts];
            // Builds a separate empty collection for each channel. After construction no element
            // of ShotItemArray is null, and adding an item to channel 3's collection (index 2)
            // leaves the other channels' collections untouched.
            for(int i = 0; i < ChannelCounts; i++)
            {
                ShotItemArray[i] = new ReactiveCollection<ShotItem>();
            }

            //処理高速化のため各プロパティをArray化
            ChannelColorArray = new ReactiveProperty<Brush>[]{
                CH1Color, CH2Color, CH3Color, CH4Color, CH5Color, CH6Color, CH7Color, CH8Color,
                CH9Color, CH10Color, CH11Color, CH12Color, CH13Color, CH14Color, CH15Color, CH16Color
            };
            // The order of each literal list defines the channel-to-index mapping.
            // CH9ButtonContent sits at index 8, matching CH9Color at ChannelColorArray[8] and
            // CH9ToolTipContent at ChannelToolTipArray[8], so a single index selects all three
            // values of one channel.
            ChannelButtonArray = new ReactiveProperty<string>[]{
                CH1ButtonContent, CH2ButtonContent, CH3ButtonContent, CH4ButtonContent, CH5ButtonContent, CH6ButtonContent, CH7ButtonContent, CH8ButtonContent,
                CH9ButtonContent, CH10ButtonContent, CH11ButtonContent, CH12ButtonContent, CH13ButtonContent, CH14ButtonContent, CH15ButtonContent, CH16ButtonContent
            };
            // Holds the same tooltip objects as CH1ToolTipContent through CH16ToolTipContent, so
            // setting ChannelToolTipArray[15].Value to a string makes that same string appear in
            // CH16ToolTipContent.Value.
            ChannelToolTipArray = new ReactiveProperty<string>[]{
                CH1ToolTipContent, CH2ToolTipContent, CH3ToolTipContent, CH4ToolTipContent, CH5ToolTipContent, CH6ToolTipContent, CH7ToolTipContent, CH8ToolTipContent,
                CH9ToolTipContent, CH10ToolTipContent, CH11ToolTipContent, CH12ToolTipContent, CH13ToolTipContent, CH14ToolTipContent, CH15ToolTipContent, CH16ToolTipContent
            };
        }

        #region プロパティ定義
        // Station-ID経由の接続状態　
        public bool StationIDConnected { get; set; }
        // Station-ID/チャンネル状態
        public ReactiveProperty<bool> StationEnable { get; set; }
        /// <summary>
        /// Uses the same reactive mode as the channel colours and also starts white. It is kept
        /// apart from ChannelColorArray, so a loop over the sixteen channel colours never changes
        /// the station colour.
        /// </summary>
        public ReactiveProperty<Brush> StationID_Color { get; set; }
        /// <summary>
        /// The array captures its references once, in the constructor. If a CHnColor property is
        /// later replaced through its setter, the array keeps pointing at the earlier instance and
        /// the two routes stop sharing updates; the same holds for the button and tooltip arrays.
        /// </summary>
        public ReactiveProperty<Brush>[] ChannelColorArray { get; set; }
        public ReactiveProperty<Brush> CH1Color { get; set; }
        public ReactiveProperty<Brush> CH2Color { get; set; }
        public ReactiveProperty<Brush> CH3Color { get; set; }
        public ReactiveProperty<Brush> CH4Color { get; set; }
        public ReactiveProperty<Brush> CH5Color { get; set; }
        public ReactiveProperty<Brush> CH6Color { get; set; }
        public ReactiveProperty<Brush> CH7Color { get; set; }
        public ReactiveProperty<Brush> CH8Color { get; set; }
        public ReactiveProperty<Brush> CH9Color { get; set; }
        public ReactiveProperty<Brush> CH10Color { get; set; }
        public ReactiveProperty<Brush> CH11Color { get; set; }
        public ReactiveProperty<Brush> CH12Color { get; set; }
        public ReactiveProperty<Brush> CH13Color { get; set; }
        public ReactiveProperty<Brush> CH14Color { get; set; }
        public ReactiveProperty<Brush> CH15Color { get; set; }
        public ReactiveProperty<Brush> CH16Color { get; set; }
        /// <summary>
        /// Indexed from zero like the other arrays, so channel n's items are in ShotItemArray[n -
        /// 1]. Its length comes from ChannelCounts rather than from a literal list.
        /// ReactiveCollection raises collection-change notifications when items are added or
        /// removed.
        /// </summary>
        public ReactiveCollection<ShotItem>[] ShotItemArray { get; set; }

        // チャンネル状態ボタン
        public ReactiveProperty<string>[] ChannelButtonArray { get; set; }
        /// <summary>
        /// A binding to CH1ButtonContent.Value and a write to ChannelButtonArray[0].Value act on
        /// one object, so the named property and the array slot always agree while neither has been
        /// replaced.
        /// </summary>
        public ReactiveProperty<string> CH1ButtonContent { get; set; }
        public ReactiveProperty<string> CH2ButtonContent { get; set; }
        public ReactiveProperty<string> CH3ButtonContent { get; set; }
        public ReactiveProperty<string> CH4ButtonContent { get; set; }
        public ReactiveProperty<string> CH5ButtonContent { get; set; }
        public ReactiveProperty<string> CH6ButtonContent { get; set; }
        public ReactiveProperty<string> CH7ButtonContent { get; set; }
        public ReactiveProperty<string> CH8ButtonContent { get; set; }
        public ReactiveProperty<string> CH9ButtonContent { get; set; }
        public ReactiveProperty<string> CH10ButtonContent { get; set; }
        public ReactiveProperty<string> CH11ButtonContent { get; set; }
        public ReactiveProperty<string> CH12ButtonContent { get; set; }
        public ReactiveProperty<string> CH13ButtonContent { get; set; }
        public ReactiveProperty<string> CH14ButtonContent { get; set; }
        public ReactiveProperty<string> CH15ButtonContent { get; set; }
        public ReactiveProperty<string> CH16ButtonContent { get; set; }

        /// <summary>
        /// Indexed like ChannelButtonArray. Since every tooltip starts as null, clearing a tooltip
        /// back to null on a channel that was never set raises no change there.
        /// </summary>
        public ReactiveProperty<string>[] ChannelToolTipArray { get; set; }
        public ReactiveProperty<string> CH1ToolTipContent { get; set; }
        public ReactiveProperty<string> CH2ToolTipContent { get; set; }
        public ReactiveProperty<string> CH3ToolTipContent { get; set; }
        public ReactiveProperty<string> CH4ToolTipContent { get; set; }
        public ReactiveProperty<string> CH5ToolTipContent { get; set; }
        public ReactiveProperty<string> CH6ToolTipContent { get; set; }
        public ReactiveProperty<string> CH7ToolTipContent { get; set; }
        public ReactiveProperty<string> CH8ToolTipContent { get; set; }
        public ReactiveProperty<string> CH9ToolTipContent { get; set; }
        public ReactiveProperty<string> CH10ToolTipContent { get; set; }
        public ReactiveProperty<string> CH11ToolTipContent { get; set; }
        public ReactiveProperty<string> CH12ToolTipContent { get; set; }
        public ReactiveProperty<string> CH13ToolTipContent { get; set; }
        public ReactiveProperty<string> CH14ToolTipContent { get; set; }
        public ReactiveProperty<string> CH15ToolTipContent { get; set; }
        public ReactiveProperty<string> CH16ToolTipContent { get; set; }
        #endregion

    }
}
