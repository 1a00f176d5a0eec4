/*
 * Lets the user choose how a location movement continues and hands that choice back to the shared
 * MovementProcessViewModel. Each choice sets ShouldMoveAll and then calls the process's Next with
 * Tag, or with SkipTag for Skip. The process can then read ShouldMoveAll once this step reports
 * in. ExitProcess closes the whole process instead of advancing it.
 */
using System;
using Telneria.Interfaces;
using Telneria.Services.Data.RestApi;
using System.Threading.Tasks;
using Telneria.Models.Api.DeviceModels;
using Xamarin.Forms;

namespace Telneria.ViewModels.LocationMovementProcess
{
    public class MovementOptionsViewModel : StatedUiElement
    {
        public const string Tag = "LocationMovementOptionsViewModel";
        public const string SkipTag = "LocationMovementOptionsViewModelSkip";
        private readonly MovementProcessViewModel _process;

        public MovementOptionsViewModel(MovementProcessViewModel process)
        {
            _process = process;
        }

        public bool ShouldMoveAll { get; private set; }
        public bool ShareDevice { get; set; }

        public void MoveAll()
        {
            ShouldMoveAll = true;
            _process.Next(Tag);
        }

        public async void ExitProcess()
        {
            await _process.CloseProcess();
        }

        /// <summary>
        /// Returns true only when the target equipment has a telemetry installation and the device
        /// lookup succeeds with more than one installation. A missing installation or an API error
        /// both give false.
        /// </summary>
        public async Task<bool> CheckWhetherShareDeviceWithOthers()
        {
            if (_process.TargetEquipment.telemetryDeviceInstallation == null)
                return false;
            var response = await ApiRepository.GetDeviceByGuid(_process.TargetEquipment.telemetryDeviceInstallation.device.guid);
            return response.Error == null && response.Response.DeviceInstallations.Count > 1;
        }

        public void MoveOnly()
        {
            ShouldMoveAll = false;
            _process.Next(Tag);
        }

        public async void Skip()
        {
            ShouldMoveAll = true;
            await _process.Next(SkipTag);
        }
    }
}
