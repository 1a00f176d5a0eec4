/*
 * Builds one card for each trial-capable plan of the given service instances and activates trials
 * through the REST API. GetPlans fills PlanInfos from the instance list, and StartTrial posts an
 * activation and records the instance in a set of activated instances. StartTrial does not refresh
 * the cards, so GetPlans must run again for a card's Activated flag to reflect a new activation.
 */
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.Subscriptions;
using Telneria.ViewModels;
using Telneria.ViewModels.AssociationProcess;
using Syncfusion.DataSource.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Telneria.Pages.Settings.User.SubscriptionsTrial
{
    /// <summary>
    /// One display card. InfoText is the translated description with product name, entity name and
    /// formatted trial end date filled in.
    /// </summary>
    public class TrialPlanCardInfo
    {
        public ServiceInstance ServiceInstance { get; set; }
        public PlanOption PlanOption { get; set; }
        public bool Activated { get; set; }

        public string InfoText { get; set; }
    }

    public sealed class SubscriptionTrialViewModel : BaseViewModel
    {
        public const string Tag = nameof(SubscriptionTrialViewModel);
        public const string TAG = Tag;
        /// <summary>
        /// Static, so it is shared by every instance of this view model, and each constructor call
        /// empties it for all of them.
        /// </summary>
        private static HashSet<ServiceInstance> _activated;

        public SubscriptionTrialViewModel(List<ServiceInstance> serviceInstances, IProcess process)
        {
            _serviceInstance = serviceInstances;
            _activated = new HashSet<ServiceInstance>();
            Process = process;
            PlanInfos = new ObservableCollection<TrialPlanCardInfo>();
            // Controls show only when the owning process is an association process.
            ShouldShowControls = Process is AssociationProcessViewModel;
        }

        private readonly List<ServiceInstance> _serviceInstance;

        public IProcess Process { get; }

        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        private bool _shouldShowControls;

        public bool ShouldShowControls
        {
            get => _shouldShowControls;
            set
            {
                _shouldShowControls = value;
                OnPropertyChanged(nameof(ShouldShowControls));
            }
        }

        private ObservableCollection<TrialPlanCardInfo> _planInfos;

        public ObservableCollection<TrialPlanCardInfo> PlanInfos
        {
            get => _planInfos;

            set
            {
                _planInfos = value;
                OnPropertyChanged(nameof(PlanInfos));
            }
        }

        /// <summary>
        /// Counts the instances added by successful StartTrial calls since the last construction.
        /// </summary>
        public int ActivatedTrials => _activated.Count;

        public void GetPlans()
        {
            // Clearing the existing collection instead of replacing it keeps bindings on PlanInfos
            // attached.
            _planInfos.Clear();
            foreach (var serviceInstance in _serviceInstance)
            {
                // Instances without plan options produce no cards.
                if (serviceInstance.planOptions == null) continue;
                foreach (var serviceInstancePlanOption in serviceInstance.planOptions)
                {
                    // A trial value of null or false skips the plan, so only plans whose trial is
                    // true become cards.
                    if (!serviceInstancePlanOption.trial.HasValue) continue;
                    if (!serviceInstancePlanOption.trial.Value) continue;
                    // Activated is true when any recorded instance has the same guid as this one,
                    // so every trial plan of an activated instance shows as activated.
                    _planInfos.Add(new TrialPlanCardInfo()
                    {
                        InfoText = string.Format(
                            TranslationHelper.Translate("subscription_trial_description"),
                            serviceInstance.productName, serviceInstance.entityName,
                            DateUtils.FormatDate(serviceInstancePlanOption.endsOn.Value)),
                        ServiceInstance = serviceInstance, PlanOption = serviceInstancePlanOption,
                        Activated = _activated.FoldLeft(
                            (bool b, ServiceInstance s) => b || s.guid == serviceInstance.guid, false)
                    });
                }
            }
        }

        /// <summary>
        /// Returns false for null info or an API error. The activation request carries the plan
        /// name and the instance's guid as its single entry.
        /// </summary>
        public async Task<bool> StartTrial(TrialPlanCardInfo info)
        {
            if (info == null) return false;
            var result =
                await Services.Data.RestApi.ApiRepository.PostSubscriptionActivation(
                    info.ServiceInstance.productCode,
                    new ActivationOrCancellationRequest(info.PlanOption.name,
                            new[] {info.ServiceInstance.guid}
                        )
                );
            // Only a result with no error records the instance, so a failed call leaves
            // ActivatedTrials unchanged.
            if (result.Error == null)
            {
                _activated.Add(info.ServiceInstance);
            }
            return result.Error == null;
        }
    }
}
