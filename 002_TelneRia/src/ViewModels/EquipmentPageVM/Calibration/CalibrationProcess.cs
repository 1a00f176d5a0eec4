/*
 * Drives the calibration flow, choosing each navigation step from the tag of the view model that
 * calls it. Next with no tag opens the introduction page modally, the introduction's tag pushes
 * the configuration page, and the configuration's tag pops the last modal.
 */
using System;
using System.Threading.Tasks;
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Pages.Equipment.Settings.Calibration;

namespace Telneria.ViewModels.EquipmentPageVM.Calibration
{
	public class CalibrationProcess : IProcess
	{
		public readonly TelemetryDeviceCore DeviceCore;
		private CalibrationConfigurationViewModel _configurationViewModel;
		private CalibrationIntroductionViewModel _introductionViewModel;

		public CalibrationProcess(TelemetryDeviceCore deviceCore) => DeviceCore = deviceCore;

		public async Task Next(string tag = null, bool animated = true)
		{
			// A null tag starts the flow, so a new introduction view model is built on each start.
			if (tag is null)
			{
				_introductionViewModel = new(this);
				await App.NavigationService.NavigateModalAsync(new CalibrationIntroductionPage(_introductionViewModel), true);
			}
			else if (tag == CalibrationIntroductionViewModel.Tag)
			{
				_configurationViewModel = new(this);
				await App.NavigationService.NavigateAsync(new CalibrationConfigurationPage(_configurationViewModel), true);
			}
			else if (tag == CalibrationConfigurationViewModel.Tag)
				await App.NavigationService.PopLastModal();
		}

		/// <summary>
		/// Tags matching neither step are ignored here, as in Next.
		/// </summary>
		public async Task Previous(string tag)
		{
			if (tag == CalibrationIntroductionViewModel.Tag)
				await App.NavigationService.PopLastModal();
			else if (tag == CalibrationConfigurationViewModel.Tag)
				await App.NavigationService.GoBack(1, true);
		}

		public async Task CloseProcess() => await App.NavigationService.PopLastModal();
	}
}
