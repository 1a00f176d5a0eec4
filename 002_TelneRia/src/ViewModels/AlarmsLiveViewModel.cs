/*
 * Renders live alarm data into a stack of rows. update receives an Alarms snapshot, keeps a copy
 * in BleAlarmList, and rebuilds every row of PageBuilder.AlarmListStackLayout from scratch on each
 * call. Each incoming alarm is looked up in two dictionaries supplied at construction: the alarm
 * configuration, keyed by alarm code, and the alarm types, keyed by the configured type. Only
 * alarms found in both become rows. AddAlarmListStackLayout builds one row per matched alarm, and
 * the resulting row count becomes StatusLabel.
 */
using Bluetooth.dataModel;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Pages.Equipment.Widget;
using Telneria.Styles;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Alarm = Bluetooth.dataModel.Alarm;

namespace Telneria.ViewModels
{
    public class AlarmsLiveViewModel : LiveDiagnosticViewModel
    {
        private bool _isClosed;
        private string _textDoorWidget;
        private string _titleWidget;
        private bool _isRefreshing;
        /// <summary>
        /// Holds the displayed alarm count as text; it starts at "0" to match an empty list before
        /// the first update.
        /// </summary>
        private string _statusLabel = "0";
        private bool _canLoadMore;
        private bool _hasNoAlarm;
        private bool _hasAlarm;
        private ObservableCollection<Alarm> _bleAlarmList;
        /// <summary>
        /// Maps the alarm type key stored in a configuration entry to the AlarmType attached to
        /// each built row.
        /// </summary>
        private Dictionary<string, AlarmType> alarmTypes;
        /// <summary>
        /// Maps a live alarm code to its configuration; update drops any alarm whose code is
        /// missing here.
        /// </summary>
        private Dictionary<string, Models.Api.Configuration.DiagnosticDataConfigurationAlarm> alarmConfig;
        private string _error;

        public bool IsClosed
        {
            get => this._isClosed;
            set => this.SetValue<bool>(ref this._isClosed, value, nameof(IsClosed));
        }

        public string StatusLabel
        {
            get => this._statusLabel;
            set => this.SetValue<string>(ref this._statusLabel, value, nameof(StatusLabel));
        }

        public string TextDoorWidget
        {
            get => this._textDoorWidget;
            set => this.SetValue<string>(ref this._textDoorWidget, value, nameof(TextDoorWidget));
        }

        public string TitleWidget
        {
            get => this._titleWidget;
            set => this.SetValue<string>(ref this._titleWidget, value, nameof(TitleWidget));
        }

        /// <summary>
        /// This setter, like those of CanLoadMore, HasNoAlarm, HasAlarm and Error, writes the field
        /// and raises the change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                this._isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }
        public bool CanLoadMore
        {
            get => _canLoadMore;
            set
            {
                this._canLoadMore = value;
                OnPropertyChanged("CanLoadMore");
            }
        }

        public bool HasNoAlarm
        {
            get => _hasNoAlarm;
            set
            {
                this._hasNoAlarm = value;
                OnPropertyChanged("HasNoAlarm");
            }
        }

        public bool HasAlarm
        {
            get => _hasAlarm;
            set
            {
                this._hasAlarm = value;
                OnPropertyChanged("HasAlarm");
            }
        }


        public string Error
        {
            get => _error;
            set
            {
                this._error = value;
                OnPropertyChanged("Error");
            }
        }

        public ObservableCollection<Alarm> BleAlarmList
        {
            get => this._bleAlarmList;
            set => this.SetValue<ObservableCollection<Alarm>>(ref this._bleAlarmList, value, nameof(BleAlarmList));
        }
        /// <summary>
        /// Supplies the AlarmListStackLayout that update fills. It must be assigned before update
        /// receives a non-empty list, because that branch dereferences it without a null check.
        /// </summary>
        public AlarmsLiveWidget PageBuilder { get; internal set; }

        /// <summary>
        /// The two dictionaries are stored by reference, so later changes the caller makes to them
        /// affect which alarms update accepts.
        /// </summary>
        public AlarmsLiveViewModel(Dictionary<string, AlarmType> _alarmTypes, Dictionary<string, Models.Api.Configuration.DiagnosticDataConfigurationAlarm> _alarmConfig) : base(null)
        {
            this.alarmTypes = _alarmTypes;
            this.alarmConfig = _alarmConfig;
            // Title and door text are translated once at construction, and the title is
            // upper-cased.
            this.TitleWidget = (TranslationHelper.Translate("widget_alarms_status_realtime_title")).ToUpper();
            this.TextDoorWidget = TranslationHelper.Translate("widget_alarms_pending_alarms");
            this.BleAlarmList = new ObservableCollection<Alarm>();
        }

        /// <summary>
        /// Rebuilds the list from an alarm snapshot. The stack layout is cleared first in both
        /// branches, so each call replaces the rows rather than appending to them.
        /// </summary>
        internal void update(Alarms alarms)
        {
            // BleAlarmList gets a new collection holding every received alarm, including those
            // skipped below for lack of configuration.
            BleAlarmList = new ObservableCollection<Alarm>(alarms.AlarmList);
            // On an empty list the stack layout is cleared, StatusLabel is reset to "0" and
            // HasAlarm is reset.
            if (alarms.AlarmList.Count == 0)
            {
                this.HasAlarm = this._hasAlarm = false;
                this.PageBuilder?.AlarmListStackLayout.Children.Clear();
                this.StatusLabel = "0";
            }
            else
            {
                this.PageBuilder.AlarmListStackLayout.Children.Clear();              
                // Sorting by Timestamp descending puts the newest alarm in the first row. The loop
                // then walks this ordered sequence by index, one position per received alarm.
                var result = alarms.AlarmList.OrderByDescending(x => x.Timestamp);
                for (int index = 0; index < alarms.AlarmList.Count; ++index)
                {
                    Alarm localAlarm = result.ElementAt<Alarm>(index);
                    // An alarm becomes a row only when its code has a configuration entry and that
                    // entry's alarm type is a known AlarmType. For example, three received alarms
                    // of which one has an unknown code yield two rows.
                    if (alarmConfig.ContainsKey(localAlarm.AlarmCode) && alarmTypes.ContainsKey(alarmConfig[localAlarm.AlarmCode].alarm.alarmType))
                    {
                        this.HasAlarm = this._hasAlarm = true;
                        // Both date arguments receive the same ISO 8601 form of the alarm's single
                        // Timestamp. The false, null and "0" arguments are the same for every row.
                        Models.Api.Alarm _alarm = new Models.Api.Alarm(false, null, DateUtils.ToIso8601(new DateTime?(localAlarm.Timestamp)), DateUtils.ToIso8601(new DateTime?(localAlarm.Timestamp)), "0", alarmTypes[alarmConfig[localAlarm.AlarmCode].alarm.alarmType], alarmConfig[localAlarm.AlarmCode].diagnosticType);
                        AddAlarmListStackLayout(_alarm);
                    }
                }
                // The count comes from the rows actually added, not from the received list, so in
                // the three-alarm example above StatusLabel becomes "2".
                this.StatusLabel = this.PageBuilder.AlarmListStackLayout.Children.Count.ToString() ?? "";
            }
        }

        /// <summary>
        /// Builds one row: a severity badge beside a horizontal strip of date, category, type name
        /// and description labels, with a one-unit grey separator beneath. The row is appended to
        /// the end of AlarmListStackLayout, so rows keep the order in which update adds them.
        /// </summary>
        private void AddAlarmListStackLayout(Models.Api.Alarm alarmToAdd)
        {
            var layout_date = new StackLayout()
            {
                Spacing = 2
            };
            layout_date.Padding = new Thickness(0, 2, 0, 2);

            layout_date.Orientation = StackOrientation.Horizontal;
            layout_date.Children.Add(new Label()
            {
                IsVisible = alarmToAdd.HasDateAlarm,
                Text = alarmToAdd.DateAlarm,
                FontSize=10,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)GeneralDevicesStyle.SharedInstance["ContentStyle.Gray"]
            });

            layout_date.Children.Add(new Label()
            {
                Text = alarmToAdd.type.categoryName,
                Margin=new Thickness(0,-2,0,0),
                Style = (Style)GeneralDevicesStyle.SharedInstance["ContentStyle.Gray"],
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            });

            // The type name is the only label forced to black, and its size depends on the
            // platform: 17 on iOS, 15 elsewhere.
            Label label = new Label()
            {
                Text = alarmToAdd.AlarmTypeName,
                Style = (Style)GeneralDevicesStyle.SharedInstance["ContentStyle.Gray"],
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                FontSize = Device.RuntimePlatform == "iOS" ? 17 : 15,
            };

            layout_date.Children.Add(label);

            // The description label stays in the layout but is hidden when the alarm reports no
            // description, just as the date label is hidden when there is no date.
            layout_date.Children.Add(new Label()
            {
                Text = alarmToAdd.type.description,
                Style = (Style)GeneralDevicesStyle.SharedInstance["ContentStyle.Gray"],
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                IsVisible = alarmToAdd.IsDescriptionPresent
            });

                            // The severity colour string is first run through the Xamarin colour
                            // converter; if that yields null, it is parsed as a hex string
                            // instead, and the result is cast to Color for the badge.
                            var color = new ColorTypeConverter().ConvertFrom(alarmToAdd.SeverityTextColor);
            if (color == null)
            {
                color = Color.FromHex(alarmToAdd.SeverityTextColor);
            }
            // The badge frame has no content, so it renders as a padded block of the severity
            // colour; its corner radius is 8 on iOS and 25 elsewhere.
            Frame severityBadge = new Frame()
            {
                Padding = new Thickness(8),
                HasShadow = false,
                CornerRadius = Device.RuntimePlatform == "iOS" ? 8 : 25,
                BackgroundColor = (Color)color,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            
            var layout_widget = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Children = { severityBadge, layout_date }
            };

            // Holds only a full-width BoxView one unit high, which serves as the separator under
            // the row.
            var item = new StackLayout()
            {
                Orientation= StackOrientation.Horizontal,
                Children =
                {
                    new BoxView()
                    {
                        Color = Color.WhiteSmoke,
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        HeightRequest=1
                    }
                }
            };

           var layout_view = new StackLayout()
            {
                Children = { layout_widget , item }
            };
            
            this.PageBuilder.AlarmListStackLayout.Children.Add( (View)layout_view);
        }
    }
}
