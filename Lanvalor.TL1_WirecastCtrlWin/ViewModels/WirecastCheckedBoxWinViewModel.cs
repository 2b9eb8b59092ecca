using System.Collections.Generic;
using System.Linq;
using Lanvalor.TL1_WirecastApi;
using Reactive.Bindings;

namespace Lanvalor.TL1_WirecastCtrlWin.ViewModels
{
    /// <summary>
    /// The shot choice of one channel of one station; arguments are "station channel", both
    /// 0-based, as the channel button's CommandParameter gives them.
    /// </summary>
    public class WirecastCheckedBoxWinViewModel : ViewModelBase
    {
        readonly WirecastStatusInfo Station;
        readonly int Channel;

        /// <summary>
        /// Wirecast's shots, each checked when this channel already holds it selected.
        /// </summary>
        public List<ShotItem> ShotData { get; }

        public WirecastCheckedBoxWinViewModel(List<ShotItem> shots, ref ReactiveProperty<WirecastStatusInfo>[] stations, ref string[] arguments)
        {
            Station = stations[int.Parse(arguments[0])].Value;
            Channel = int.Parse(arguments[1]);
            var assigned = Station.ShotItemArray[Channel];
            foreach (var shot in shots)
            {
                shot.Selected = assigned.Any(item => item.Selected && item.id == shot.id);
            }
            ShotData = shots;
        }

        /// <summary>
        /// The channel takes the shots with their choice; it is set when any shot is selected,
        /// and its tooltip names the selected shots.
        /// </summary>
        public void OnOKButtonClicked()
        {
            var channelShots = Station.ShotItemArray[Channel];
            channelShots.Clear();
            foreach (var shot in ShotData)
            {
                channelShots.Add(shot);
            }
            var selected = ShotData.Where(shot => shot.Selected).Select(shot => shot.Name).ToList();
            Station.ChannelButtonArray[Channel].Value = selected.Count > 0 ? WirecastCtrlConst.SETTED : WirecastCtrlConst.UNSETTED;
            Station.ChannelToolTipArray[Channel].Value = selected.Count > 0 ? string.Join("\n", selected) : null;
        }

        public void OnCancelButtonClicked()
        {
        }
    }
}
