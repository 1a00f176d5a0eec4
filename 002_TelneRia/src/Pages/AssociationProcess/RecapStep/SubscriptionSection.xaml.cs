/*
 * Shows one subscription plan: its title and, when the plan has an end date, a translated "until"
 * line and an expiry warning, both built from the same formatted date. The constructor fills these
 * properties, then makes the view its own binding context and loads the XAML. Each setter raises a
 * property change so bound elements refresh.
 */
using System.Reactive.Linq;
using Telneria.Helpers;
using Telneria.Models.Api.Subscriptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.RecapStep
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubscriptionSection : ContentView
	{
		Plan _activePlan;
		string _endDate;
		string _expiredWarn;
		string _name;
		public SubscriptionSection(Plan plan)
		{

			ActivePlan = plan;

			Name = ActivePlan.planDefinition.title;
			// Without an end date, EndDate and ExpiredWarn stay null.
			if (plan.endDate.HasValue)
            {
				var endDate = DateUtils.FormatDate(ActivePlan.endDate.Value);
				EndDate = string.Format(TranslationHelper.Translate("generic_until"), endDate);
				ExpiredWarn = string.Format(TranslationHelper.Translate("subscription_expired_warn"), endDate);
            }

			// This is set before InitializeComponent, so the XAML bindings read the values already
			// filled in.
			BindingContext = this;
			InitializeComponent();
		}

		public Plan ActivePlan { 
			get => _activePlan; 
			private set
            {
				_activePlan = value;
				OnPropertyChanged();
            } 
		}

		public string EndDate {
			get => _endDate;
			set
			{
				_endDate = value;
				OnPropertyChanged();
			}
		}

		public string Name
		{
			get => _name;
			set
			{
				_name = value;
				OnPropertyChanged();
			}
		}

		public string ExpiredWarn
		{
			get => _expiredWarn;
			set
			{
				_expiredWarn = value;
				OnPropertyChanged();
			}
		}

	}
}
