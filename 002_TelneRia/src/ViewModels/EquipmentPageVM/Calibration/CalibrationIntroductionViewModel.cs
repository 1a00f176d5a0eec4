/*
 * Introduction step of calibration; Next, Back and Close forward to the shared process, passing
 * Tag so it knows which step called.
 */
using System;
using System.Threading.Tasks;
using Telneria.Interfaces;

namespace Telneria.ViewModels.EquipmentPageVM.Calibration
{
	public class CalibrationIntroductionViewModel : StatedUiElement, IProcessViewModel
	{
		/// <summary>
		/// CalibrationProcess compares incoming tags with this value to route navigation from this
		/// step.
		/// </summary>
		public const string Tag = nameof(CalibrationIntroductionViewModel);
        private readonly IProcess _process;

		public CalibrationIntroductionViewModel(IProcess process) => _process = process;

        public async Task Next() => await _process.Next(Tag, true);

        public async Task Back() => await _process.Previous(Tag);

        public async Task Close() => await _process.CloseProcess();
	}
}
