/*
 * Keeps the full list of a device's tests and a filtered copy that the view binds. FetchTests asks
 * the server for every type, keeps only the three known test types, wraps each one and sorts them
 * newest first into _allTests. It does not touch TestToShow, so ApplyFilter has to run after it
 * before the loaded tests appear. ApplyFilter rebuilds TestToShow from _allTests and updates
 * HasTests, and the chips pair each test type with its translated label.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Services.Data.RestApi;
using Xamarin.Forms;
using static Telneria.Models.Api.DeviceModels.DeviceTest;

namespace Telneria.ViewModels.EquipmentPageVM.DeviceTests
{
    /// <summary>
    /// The tests a device ran during its current installation, newest first, filtered by the
    /// chips of their types (no chip selected: all of them).
    /// </summary>
    public class DeviceTestsViewModel : StatedUiElement
    {
        /// <summary>
        /// Sorted, unfiltered tests of the last successful fetch; a failed fetch leaves the
        /// previous list in place.
        /// </summary>
        private List<DeviceTestWrapper> _allTests = new List<DeviceTestWrapper>();

        public DeviceTestsViewModel()
        {
            Chips = new ObservableCollection<TestTypeChip>
            {
                new TestTypeChip(DeviceTestType.INSTALLATION, TranslationHelper.Translate("installation_test")),
                new TestTypeChip(DeviceTestType.READING, TranslationHelper.Translate("reading_test")),
                new TestTypeChip(DeviceTestType.FLOWMETER, TranslationHelper.Translate("flowmeters_test"))
            };
        }

        /// <summary>One chip per test type.</summary>
        public ObservableCollection<TestTypeChip> Chips { get; }

        /// <summary>The chips the user selected.</summary>
        public ObservableCollection<TestTypeChip> SelectedChips { get; set; } = new ObservableCollection<TestTypeChip>();

        /// <summary>The tests that pass the filter.</summary>
        public ObservableCollection<DeviceTestWrapper> TestToShow { get; } = new ObservableCollection<DeviceTestWrapper>();

        private bool _hasTests;
        public bool HasTests
        {
            get => _hasTests;
            set => SetValue(ref _hasTests, value);
        }

        /// <summary>Loads the tests of the device; false when the call fails.</summary>
        public async Task<bool> FetchTests(string deviceGuid)
        {
            var result = await ApiRepository.GetDeviceTests(deviceGuid, DeviceTestType.ALL);
            if (result.Error != null || result.Response == null)
            {
                return false;
            }

            // A null list reads as empty and null entries are dropped. Tests whose date cannot be
            // parsed get DateTime.MinValue and so sort last.
            _allTests = (result.Response.list ?? Array.Empty<DeviceTest>())
                .Where(t => t != null && IsKnownType(t))
                .Select(t => new DeviceTestWrapper(t))
                .OrderByDescending(w => w.ExecutionDate)
                .ToList();
            return true;
        }

        /// <summary>Shows the tests of the given types; no type: all tests.</summary>
        public void ApplyFilter(IEnumerable<DeviceTestType> types)
        {
            var selected = types?.ToList() ?? new List<DeviceTestType>();
            // No selected type means no filter, so an empty or null argument shows every test.
            var shown = selected.Count == 0
                ? _allTests
                : _allTests.Where(w => selected.Contains(w.Test.GetTestType())).ToList();

            // The bound collection has only a getter, so it is cleared and refilled in place
            // rather than replaced, and the view stays bound to the same instance.
            TestToShow.Clear();
            foreach (var wrapper in shown)
            {
                TestToShow.Add(wrapper);
            }
            // HasTests follows the filtered list, so it is false when tests exist but none match
            // the chips.
            HasTests = TestToShow.Count > 0;
        }

        private static bool IsKnownType(DeviceTest test)
        {
            // Only these three server test type strings are accepted into the list; any other type
            // is skipped.
            return test.testType == "TEST_READINGS" || test.testType == "FLOWMETER_TESTS" || test.testType == "INSTALLATION_TEST";
        }
    }

    /// <summary>A filter chip: the test type and its name.</summary>
    public class TestTypeChip
    {
        public TestTypeChip(DeviceTestType type, string value)
        {
            Type = type;
            Value = value;
        }

        public DeviceTestType Type { get; }

        public string Value { get; }

        public override string ToString() => Value;
    }

    /// <summary>What a row of the tests list shows of one test.</summary>
    public class DeviceTestWrapper
    {
        public DeviceTestWrapper(DeviceTest test)
        {
            Test = test;
        }

        public DeviceTest Test { get; }

        /// <summary>
        /// Parsed on each read with the invariant culture, taking a date without a zone as local
        /// time. Text that fails to parse gives DateTime.MinValue, which Date treats as a sign to
        /// show the raw string instead.
        /// </summary>
        public DateTime ExecutionDate =>
            DateTime.TryParse(Test.executionDateFormatted, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeLocal, out var date)
                ? date
                : DateTime.MinValue;

        public string Date => ExecutionDate == DateTime.MinValue
            ? Test.executionDateFormatted
            : DateUtils.FormatDateWithTime(ExecutionDate, false, true);

        public string TestName
        {
            get
            {
                switch (Test.GetTestType())
                {
                    case DeviceTestType.INSTALLATION:
                        return TranslationHelper.Translate("installation_test");
                    case DeviceTestType.FLOWMETER:
                        return TranslationHelper.Translate("flowmeters_test");
                    // Any type other than installation or flowmeter is labelled as a reading test.
                    default:
                        return TranslationHelper.Translate("reading_test");
                }
            }
        }

        public Color IconColor => Test.passed ? Color.FromHex("#4CAF50") : Color.FromHex("#E53935");

        public string IconComment => TranslationHelper.Translate(Test.passed ? "test_passed" : "test_failed");

        public string IconSource => Test.passed ? "ic_check_circle" : "ic_error";
    }
}
