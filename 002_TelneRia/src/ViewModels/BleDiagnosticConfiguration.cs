/*
 * Pairs a BLE-side diagnostic type and position with a unit string and a display diagnostic type;
 * LiveDiagnosticViewModel reads the unit to convert readings and the display type's name for the
 * widget title.
 */
using Telneria.Models.Api;
using Telneria.Services.Permissions;
using Xamarin.Essentials;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.ViewModels
{
	public class BleDiagnosticConfiguration {
		/// <summary>
		/// Parameter order differs from property order: the BLE type comes first and the display
		/// type last.
		/// </summary>
		public BleDiagnosticConfiguration(DiagnosticType _bleDiagnosticType, int _bleDiagnosticPosition, string _bleUnitOfMeasure, DiagnosticType _diagnosticType) {
			bleDiagnosticPosition = _bleDiagnosticPosition;
			bleDiagnosticType = _bleDiagnosticType;
			diagnosticType = _diagnosticType;
			bleUnitOfMeasure = _bleUnitOfMeasure;
		}

		public DiagnosticType bleDiagnosticType { set; get; }
		public int bleDiagnosticPosition { set; get; }
		public DiagnosticType diagnosticType { set; get; }
		public string bleUnitOfMeasure { set; get; }
	}
}
