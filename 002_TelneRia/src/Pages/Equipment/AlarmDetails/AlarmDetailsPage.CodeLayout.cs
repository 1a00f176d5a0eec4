/*
 * Builds the alarm details screen in code as one vertical stack of labels, images, buttons and an
 * editor, each bound by property name to the alarm details view model. The bindings set no source,
 * so every one resolves at runtime against the BindingContext that the returned view inherits from
 * its parent. The error block and the loaded block sit side by side under the root, and bound
 * flags decide which groups of controls are shown.
 */
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.AlarmDetails
{
    public partial class AlarmDetailsPage : ContentPage
    {
		/// <summary>
		/// Each call creates a new, unattached tree. The tree shows data only once it is placed
		/// under a parent whose BindingContext supplies the bound properties.
		/// </summary>
		private View CreateAlarmDetailsLayout()
		{
			var errorView = new StackLayout();
			// IsVisibleProperty is written without a class name because the page inherits it from
			// VisualElement. It is the same bindable property that every child view has, so it can
			// be bound on a StackLayout here.
			errorView.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.Error));

			var loadedLayout = new StackLayout();
			loadedLayout.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.Loaded));

			var severityLabel = new Label();
			severityLabel.SetBinding(Label.TextColorProperty, nameof(EquipmentAlarmDetailsViewModel.SeverityTextColor));
			// A dotted path reads SeverityText through the Alarm property of the binding source,
			// rather than from a top-level view model property.
			severityLabel.SetBinding(Label.TextProperty, "Alarm.SeverityText");

			var severityCircle = new BoxView();
			severityCircle.SetBinding(BoxView.ColorProperty, nameof(EquipmentAlarmDetailsViewModel.CircleColor));

			var typeCategoryLabel = new Label();
			typeCategoryLabel.SetBinding(Label.TextProperty, nameof(EquipmentAlarmDetailsViewModel.TypeCategoryName));

			var alarmTypeLabel = new Label();
			alarmTypeLabel.SetBinding(Label.TextProperty, nameof(EquipmentAlarmDetailsViewModel.AlarmTypeName));

			var phoneDateLabel = new Label();
			phoneDateLabel.SetBinding(Label.TextProperty, nameof(EquipmentAlarmDetailsViewModel.PhoneAlarmDate));

			var locationDateLayout = new StackLayout();
			// The location date sits in its own layout so that this one flag can hide both the
			// layout and the label inside it.
			locationDateLayout.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.DifferentTimeZone));
			var locationDateLabel = new Label();
			locationDateLabel.SetBinding(Label.TextProperty, nameof(EquipmentAlarmDetailsViewModel.LocationAlarmDate));
			locationDateLayout.Children.Add(locationDateLabel);

			var closureDateLabel = new Label();
			closureDateLabel.SetBinding(Label.TextProperty, "Alarm.FormattedClosureDate");
			// A single label can carry two bindings. The text comes from the alarm, while the view
			// model's IsClosedAlarm flag decides whether the label is shown.
			closureDateLabel.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.IsClosedAlarm));

			var inWorkLayout = new StackLayout();
			inWorkLayout.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.IsInWorkAlarm));

			var typeDescriptionLabel = new Label();
			typeDescriptionLabel.SetBinding(Label.TextProperty, nameof(EquipmentAlarmDetailsViewModel.TypeDescription));

			var parametersLayout = new StackLayout();
			parametersLayout.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.IsParametersAlarmPresent));
			var parametersLabel = new Label();
			parametersLabel.SetBinding(Label.TextProperty, nameof(EquipmentAlarmDetailsViewModel.ParametersAlarmText));
			parametersLayout.Children.Add(parametersLabel);

			var geoMisplacementLayout = new StackLayout();
			geoMisplacementLayout.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.ShowGeoMisplacement));
			var geoMisplacementImage = new Image();
			geoMisplacementImage.SetBinding(Image.SourceProperty, nameof(EquipmentAlarmDetailsViewModel.GeoMisplacementImage));
			var geoMisplacementDistanceLabel = new Label();
			geoMisplacementDistanceLabel.SetBinding(Label.TextProperty, nameof(EquipmentAlarmDetailsViewModel.GeoMisplacementDistance));
			geoMisplacementLayout.Children.Add(geoMisplacementImage);
			geoMisplacementLayout.Children.Add(geoMisplacementDistanceLabel);

			var managementIndicator = new ActivityIndicator();
			managementIndicator.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.ShowAlarmMamagementActivityIndicator));
			// Visibility and spinning are bound to the same flag, so the indicator is hidden
			// whenever it is not running.
			managementIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(EquipmentAlarmDetailsViewModel.ShowAlarmMamagementActivityIndicator));

			var managementLayout = new StackLayout();
			managementLayout.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.ShowAlarmManagement));
			var actionTitleLabel = new Label();
			actionTitleLabel.SetBinding(Label.TextProperty, nameof(EquipmentAlarmDetailsViewModel.ActionTitle));
			managementLayout.Children.Add(actionTitleLabel);

			var geoManagementLayout = new StackLayout();
			geoManagementLayout.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.ShowGeoMisplacementAlarmManagement));

			var closeAlarmButton = new Button();
			closeAlarmButton.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.IsCloseAlarmVisible));
			closeAlarmButton.SetBinding(Button.CommandProperty, nameof(EquipmentAlarmDetailsViewModel.ToggleCloseAlarm));
			// The path "." binds to the binding source itself. Each command therefore receives the
			// whole context object as its parameter, not one of its properties.
			closeAlarmButton.SetBinding(Button.CommandParameterProperty, ".");

			var manageAlarmButton = new Button();
			manageAlarmButton.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.IsManageAlarmVisible));
			manageAlarmButton.SetBinding(Button.CommandProperty, nameof(EquipmentAlarmDetailsViewModel.ToggleManageAlarm));
			manageAlarmButton.SetBinding(Button.CommandParameterProperty, ".");

			var addNoteButton = new Button();
			addNoteButton.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.IsAddNoteVisible));
			addNoteButton.SetBinding(Button.CommandProperty, nameof(EquipmentAlarmDetailsViewModel.ToggleAddNote));
			addNoteButton.SetBinding(Button.CommandParameterProperty, ".");

			// StackLayout draws its children in the order they are added, so the buttons appear as
			// close, manage, then add note.
			geoManagementLayout.Children.Add(closeAlarmButton);
			geoManagementLayout.Children.Add(manageAlarmButton);
			geoManagementLayout.Children.Add(addNoteButton);

			var geoManagementDetailsLayout = new StackLayout();
			// This layout is bound to the same flag as geoManagementLayout, so the two are always
			// shown or hidden together.
			geoManagementDetailsLayout.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.ShowGeoMisplacementAlarmManagement));

			var noteEditor = new Editor();
			noteEditor.SetBinding(IsVisibleProperty, nameof(EquipmentAlarmDetailsViewModel.IsNoteEntryVisible));

			// Because the stack lays children out vertically in insertion order, this sequence
			// sets the top-to-bottom order on screen. Reordering these calls moves the controls.
			loadedLayout.Children.Add(severityLabel);
			loadedLayout.Children.Add(severityCircle);
			loadedLayout.Children.Add(typeCategoryLabel);
			loadedLayout.Children.Add(alarmTypeLabel);
			loadedLayout.Children.Add(phoneDateLabel);
			loadedLayout.Children.Add(locationDateLayout);
			loadedLayout.Children.Add(closureDateLabel);
			loadedLayout.Children.Add(inWorkLayout);
			loadedLayout.Children.Add(typeDescriptionLabel);
			loadedLayout.Children.Add(parametersLayout);
			loadedLayout.Children.Add(geoMisplacementLayout);
			loadedLayout.Children.Add(managementIndicator);
			loadedLayout.Children.Add(managementLayout);
			loadedLayout.Children.Add(geoManagementLayout);
			loadedLayout.Children.Add(geoManagementDetailsLayout);
			loadedLayout.Children.Add(noteEditor);

			// The error view goes in before the loaded content. If the Error and Loaded flags are
			// both true, both blocks are shown, with the error block on top.
			var rootLayout = new StackLayout();
			rootLayout.Children.Add(errorView);
			rootLayout.Children.Add(loadedLayout);
			return rootLayout;
		}
	}
}
