/*
 * Polls the server every five seconds for the tests of the device chosen in the device step, and
 * marks this step successful once the latest installation test has passed. StartListening
 * subscribes OnNewTests to the polling stream. OnNewTests works out which end of the returned list
 * is newest by comparing the first and last execution dates. Next, Back and Close each stop
 * polling through Dispose before handing control back to the process view model. ShouldAppear
 * decides from a firmware guid whether the step is used at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Services.Data.RestApi;


namespace Telneria.ViewModels.AssociationProcess
{
    public class TestStepViewModel : StatedUiElement, IDisposable
    {
        public const string Tag = "TestStepViewModel";
        /// <summary>
        /// Interval between polls; the first fetch fires at once because the timer's due time is
        /// zero.
        /// </summary>
        private const int PollingMillis = 5000;


        // list of guids of HW subentos that use this new logic
        private static readonly List<string> AllowedGuid = new List<string>()
        {
            "ed394964-a2cc-11e7-bbc8-525400c5f801",
            "ed394c98-a2cc-11e7-bbc8-525400c5f801",
            "ed3958dc-a2cc-11e7-bbc8-525400c5f801",
            "ed395e22-a2cc-11e7-bbc8-525400c5f801",
            "ed395526-a2cc-11e7-bbc8-525400c5f801",
            "ed394b94-a2cc-11e7-bbc8-525400c5f801",
            "ed3968cc-a2cc-11e7-bbc8-525400c5f801",
            "ed3965b6-a2cc-11e7-bbc8-525400c5f801",
            "ed396886-a2cc-11e7-bbc8-525400c5f801",
            "ed3953b4-a2cc-11e7-bbc8-525400c5f801",
            "ed394c02-a2cc-11e7-bbc8-525400c5f801"
        };


        private readonly AssociationProcessViewModel _process;
        /// <summary>
        /// Null until StartListening runs; Dispose checks for null, so it can run before listening
        /// starts.
        /// </summary>
        private IDisposable _observer;
        private string _passedTestDate;


        public TestStepViewModel(AssociationProcessViewModel process)
        {
            _process = process;
        }

        public string PassedTestDate
        {
            get => _passedTestDate;
            set
            {
                _passedTestDate = value;
                OnPropertyChanged(nameof(PassedTestDate));
            }
        }

        private async Task<DeviceTest[]> FetchTests()
        {
            // An empty guid is sent when no device is selected, and a null Response yields null,
            // which OnNewTests ignores.
            return (await ApiRepository.GetDeviceTests(_process.DeviceStepViewModel?.Device.Core.guid ?? string.Empty,
                DeviceTest.DeviceTestType.ALL)).Response?.list;
        }

        private IObservable<DeviceTest[]> ServerStream()
        {
            // Each tick starts one asynchronous fetch; Retry resubscribes after any error, so a
            // failed request does not end the polling.
            return Observable
                .Timer(TimeSpan.Zero, TimeSpan.FromMilliseconds(PollingMillis))
                .SelectMany(s => Observable.FromAsync(FetchTests))
                .Retry()
                .Repeat();
        }

        public void StartListening()
        {
            _observer = ServerStream().Subscribe(OnNewTests);
        }

        private void OnNewTests(DeviceTest[] data)
        {
            if (data == null || !data.Any()) return;
            var installationTests = data.Where(test =>
                test.GetTestType() == DeviceTest.DeviceTestType.INSTALLATION);
            // The comparison uses all tests to detect ordering. For example, dates [10:00, 09:00]
            // mean newest-first, so the first installation test is taken; otherwise the last one
            // is.
            var finalTestAttempt =
                DateUtils.ParseZoned(data[0].executionDateFormatted) >
                DateUtils.ParseZoned(data[data.Length - 1].executionDateFormatted)
                    ? installationTests.FirstOrDefault()
                    : installationTests.LastOrDefault();

            // A failed latest attempt leaves the step as it is, even if an earlier attempt passed,
            // and polling goes on.
            if (finalTestAttempt == null || !finalTestAttempt.passed) return;
            PassedTestDate = DateUtils.FormatDateWithTime(
                DateUtils.ParseZoned(finalTestAttempt.executionDateFormatted), false, true);
            SetSuccess();
        }

        public async void Next()
        {
            // Polling stops before navigation so that later fetches cannot update a step that has
            // been left.
            Dispose();
            await _process.Next(Tag, true);
        }

        public async void Back()
        {
            Dispose();
            await _process.Previous(Tag);
        }

        public async void Close()
        {
            Dispose();
            await _process.CloseProcess();
        }

        public void Dispose()
        {
            _observer?.Dispose();
        }

        public static bool ShouldAppear(string firmwareGuid)
        {
            return AllowedGuid.Contains(firmwareGuid);
        }
    }
}
