/*
 * Connects a device connection object to a WPF view model in both directions. Connection events
 * push decoded device values into the view model on the UI thread. View-model save events turn the
 * edited values into numbered commands and send them back through the same connection. Six editing
 * flags are set when controls of an area get focus and are all cleared when a write completes;
 * while a flag is set, incoming values for that area do not overwrite what the user is changing.
 * Many branches depend on the device's InterfaceVersion, and ApplyAccessRules shows or hides tabs
 * by the logged-in user type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.Logging;
using Mivivel.Shared.Extensions;
using Mivivel.Shared.Mvvm.Models;
using Mivivel.Shared.Parser;
using Mivivel.Shared.VersionInfo;
using Mivivel.Windows.Client.Communication;

namespace Mivivel.Windows.Client.Views
{
	public partial class MainView : UserControl
	{
		/// <summary>
		/// One logger shared by all instances, named after the declaring type, which is found
		/// through reflection on the static initializer's method.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Only the connection constructor assigns this. With the parameterless constructor it
		/// stays null, so ApplyAccessRules, every save callback and every focus handler need an
		/// instance built with a connection.
		/// </summary>
		private readonly IXportConnection xportConnection;
		/// <summary>
		/// Created together with the control. It becomes the DataContext only in the connection
		/// constructor, so bindings see it only there.
		/// </summary>
		public MivivelClientMvvmViewModel ViewModel = new MivivelClientMvvmViewModel();
		/// <summary>
		/// Raised whenever the view model reports a logout click, with this view as sender and the
		/// view model's event arguments passed through unchanged.
		/// </summary>
		public EventHandler Logout;
		#region public Methods
		/// <summary>
		/// Builds the visual tree only. No DataContext is set, no events are attached and no
		/// connection is stored.
		/// </summary>
		public MainView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// InitializeComponent must run before any named control such as lbVersion, tbPulseCount or
		/// connectionActivityControl is touched. It must also run before DataContext is set, so
		/// that bindings resolve against ViewModel. All connection events are attached here, once
		/// per instance, and none are detached anywhere in this class.
		/// </summary>
		public MainView(IXportConnection xportConnection)
		{
			this.xportConnection = xportConnection;
			this.InitializeComponent();

			this.DataContext = ViewModel;
			// The date starts at the local clock and keeps that value until the first Tid event
			// replaces it with the device's time.
			ViewModel.SystemTimeData.Date = DateTime.Now;
			lbVersion.Content = CrossApplicationVersion.GetApplicationVersion();

			//Attach Viewmodel events
			Logout += (sender, args) => { };
			// The empty handler added on the line above keeps Logout non-null, so invoking it here
			// does not throw a NullReferenceException when no outside code has subscribed.
			ViewModel.OnLogoutClicked += (sender, args) => Logout(this, args);
			// Each save event maps to the command number its method name carries: temperature 100,
			// system time 101, status 102, timers 103 and 106 together, passwords 104,
			// configuration 105.
			ViewModel.OnGemÆndringerTemperaturClicked += (sender, args) => SaveChangesTemperature100Clicked();
			ViewModel.OnGemÆndringerConfigurationClicked += (sender, args) => SaveChangesConfiguration105Clicked();
			ViewModel.OnGemÆndringerStatusClicked += (sender, args) => SaveChangesStatus102Clicked();
			ViewModel.OnGemÆndringerSystemDataClicked += (sender, args) => SaveChangesSystemTime101Clicked();
			ViewModel.OnGemÆndringerTimereClicked += (sender, args) => SaveChangesTimers103106Clicked();
			ViewModel.OnGemÆndringerPasswordClicked += (sender, args) => SaveChangesPasswords104Clicked();
			// Clears all six area flags and the connection's IsEditing at once. After any
			// completed write, every area accepts device updates again, including areas whose
			// edits were not part of that write. Only fields are touched, so no Dispatcher call is
			// made.
			xportConnection.WriteComplete += (sender, args) =>
			                                 {
				                                 temperaturEditing = false;
				                                 tidEditing = false;
				                                 passwordEditing = false;
				                                 statusEditing = false;
				                                 konfigurationEditing = false;
				                                 timereEditing = false;
				                                 xportConnection.IsEditing = false;
			                                 };

			//Attach xportConnection events
			xportConnection.Ready += (sender, args) => this.Dispatcher.Invoke(() => { ViewModel.ConfigurationData.PortNumber = xportConnection.PortNumber.ToString(CultureInfo.InvariantCulture); });
			// Lights exactly one of eight indicators. Activity 0 lights act0, and 100 through 106
			// light act1 through act7, which is the value minus 99. For example, 103 turns act4
			// green and greys the other seven. Any other value leaves all colours as they were.
			// Dispatcher.Invoke runs the change on the UI thread, which owns the controls.
			xportConnection.Activity += (sender, activity) => this.Dispatcher.Invoke(() => {
			                                                                              // Fresh brushes are created on every event. Each
			                                                                              // branch assigns all eight backgrounds, so the
			                                                                              // previously lit indicator is greyed without
			                                                                              // tracking it.
			                                                                              var greyBackground = new SolidColorBrush(Colors.LightGray);
			                                                                              var onBackground = new SolidColorBrush(Colors.DarkSeaGreen);

				                                                                          if (activity == 0)
				                                                                          {
					                                                                          connectionActivityControl.act0.Background = onBackground;
					                                                                          connectionActivityControl.act1.Background = greyBackground;
					                                                                          connectionActivityControl.act2.Background = greyBackground;
					                                                                          connectionActivityControl.act3.Background = greyBackground;
					                                                                          connectionActivityControl.act4.Background = greyBackground;
					                                                                          connectionActivityControl.act5.Background = greyBackground;
					                                                                          connectionActivityControl.act6.Background = greyBackground;
					                                                                          connectionActivityControl.act7.Background = greyBackground;
				                                                                          }
				                                                                          if (activity == 100)
				                                                                          {
					                                                                          connectionActivityControl.act0.Background = greyBackground;
					                                                                          connectionActivityControl.act1.Background = onBackground;
					                                                                          connectionActivityControl.act2.Background = greyBackground;
					                                                                          connectionActivityControl.act3.Background = greyBackground;
					                                                                          connectionActivityControl.act4.Background = greyBackground;
					                                                                          connectionActivityControl.act5.Background = greyBackground;
					                                                                          connectionActivityControl.act6.Background = greyBackground;
					                                                                          connectionActivityControl.act7.Background = greyBackground;
				                                                                          }
				                                                                          if (activity == 101)
				                                                                          {
					                                                                          connectionActivityControl.act0.Background = greyBackground;
					                                                                          connectionActivityControl.act1.Background = greyBackground;
					                                                                          connectionActivityControl.act2.Background = onBackground;
					                                                                          connectionActivityControl.act3.Background = greyBackground;
					                                                                          connectionActivityControl.act4.Background = greyBackground;
					                                                                          connectionActivityControl.act5.Background = greyBackground;
					                                                                          connectionActivityControl.act6.Background = greyBackground;
					                                                                          connectionActivityControl.act7.Background = greyBackground;
				                                                                          }
				                                                                          if (activity == 102)
				                                                                          {
					                                                                          connectionActivityControl.act0.Background = greyBackground;
					                                                                          connectionActivityControl.act1.Background = greyBackground;
					                                                                          connectionActivityControl.act2.Background = greyBackground;
					                                                                          connectionActivityControl.act3.Background = onBackground;
					                                                                          connectionActivityControl.act4.Background = greyBackground;
					                                                                          connectionActivityControl.act5.Background = greyBackground;
					                                                                          connectionActivityControl.act6.Background = greyBackground;
					                                                                          connectionActivityControl.act7.Background = greyBackground;
				                                                                          }
				                                                                          if (activity == 103)
				                                                                          {
					                                                                          connectionActivityControl.act0.Background = greyBackground;
					                                                                          connectionActivityControl.act1.Background = greyBackground;
					                                                                          connectionActivityControl.act2.Background = greyBackground;
					                                                                          connectionActivityControl.act3.Background = greyBackground;
					                                                                          connectionActivityControl.act4.Background = onBackground;
					                                                                          connectionActivityControl.act5.Background = greyBackground;
					                                                                          connectionActivityControl.act6.Background = greyBackground;
					                                                                          connectionActivityControl.act7.Background = greyBackground;
				                                                                          }
				                                                                          if (activity == 104)
				                                                                          {
					                                                                          connectionActivityControl.act0.Background = greyBackground;
					                                                                          connectionActivityControl.act1.Background = greyBackground;
					                                                                          connectionActivityControl.act2.Background = greyBackground;
					                                                                          connectionActivityControl.act3.Background = greyBackground;
					                                                                          connectionActivityControl.act4.Background = greyBackground;
					                                                                          connectionActivityControl.act5.Background = onBackground;
					                                                                          connectionActivityControl.act6.Background = greyBackground;
					                                                                          connectionActivityControl.act7.Background = greyBackground;
				                                                                          }
				                                                                          if (activity == 105)
				                                                                          {
					                                                                          connectionActivityControl.act0.Background = greyBackground;
					                                                                          connectionActivityControl.act1.Background = greyBackground;
					                                                                          connectionActivityControl.act2.Background = greyBackground;
					                                                                          connectionActivityControl.act3.Background = greyBackground;
					                                                                          connectionActivityControl.act4.Background = greyBackground;
					                                                                          connectionActivityControl.act5.Background = greyBackground;
					                                                                          connectionActivityControl.act6.Background = onBackground;
					                                                                          connectionActivityControl.act7.Background = greyBackground;
				                                                                          }
				                                                                          if (activity == 106)
				                                                                          {
					                                                                          connectionActivityControl.act0.Background = greyBackground;
					                                                                          connectionActivityControl.act1.Background = greyBackground;
					                                                                          connectionActivityControl.act2.Background = greyBackground;
					                                                                          connectionActivityControl.act3.Background = greyBackground;
					                                                                          connectionActivityControl.act4.Background = greyBackground;
					                                                                          connectionActivityControl.act5.Background = greyBackground;
					                                                                          connectionActivityControl.act6.Background = greyBackground;
					                                                                          connectionActivityControl.act7.Background = onBackground;
				                                                                          }
			                                                                          });
			// Skipped entirely while the password area is being edited, so typed but unsaved
			// passwords are not replaced by the device's values.
			xportConnection.AdgangsKoder += (sender, args) => this.Dispatcher.Invoke(() =>
			                                                                         {
				                                                                         if (passwordEditing == true)
				                                                                         {
					                                                                         return;
				                                                                         }

				                                                                         // All four passwords are copied in a single pass, so
				                                                                         // the view model never holds a mix of device values
				                                                                         // and edited values for this area.
				                                                                         ViewModel.PasswordData.PasswordSysAdmin = xportConnection.PasswordSysAdmin;
				                                                                         ViewModel.PasswordData.PasswordAdmin = xportConnection.PasswordAdmin;
				                                                                         ViewModel.PasswordData.PasswordOrganist = xportConnection.PasswordOrganist;
				                                                                         ViewModel.PasswordData.PasswordGæst = xportConnection.PasswordGæst;
			                                                                         });
			// Refreshes the configuration area unless it is being edited. Numeric values become
			// strings with the invariant culture, so the text matches what byte.Parse reads back
			// in SaveChangesConfiguration105Clicked.
			xportConnection.Konfiguration += (sender, args) => this.Dispatcher.Invoke(() =>
			                                                                          {
					                                                                          if (konfigurationEditing == true)
					                                                                          {
						                                                                          return;
					                                                                          }

					                                                                          ViewModel.ConfigurationData.KirkeNavn = xportConnection.KirkeNavn;
					                                                                          ViewModel.ConfigurationData.HeatingTime = xportConnection.HeatingTime.ToString(CultureInfo.InvariantCulture);
					                                                                          ViewModel.ConfigurationData.BufferTime = xportConnection.BufferTime.ToString(CultureInfo.InvariantCulture);
					                                                                          // D2 pads each part to two digits. Major 1 and minor
					                                                                          // 5 become "01.05".
					                                                                          ViewModel.ConfigurationData.DisplayVersion = $"{xportConnection.DisplayVersionMajor:D2}.{xportConnection.DisplayVersionMinor:D2}";
					                                                                          ViewModel.ConfigurationData.ControllerType = xportConnection.ControllerType;
					                                                                          ViewModel.ConfigurationData.InterfaceVersion = $"{xportConnection.InterfaceVersion}";
					                                                                          ViewModel.ConfigurationData.ControllerVersion = $"{xportConnection.ControllerVersionMajor:D2}.{xportConnection.ControllerVersionMinor:D2}";
					                                                                          // The application version shown here comes from the
					                                                                          // client itself, not from the device.
					                                                                          ViewModel.ConfigurationData.ApplicationVersion = CrossApplicationVersion.GetShort();

								                                                              // For every InterfaceVersion other than 16, the
								                                                              // module area is filled from the configuration
								                                                              // fields. The display type is a fixed "2100", and
								                                                              // the services and sensor fields are left blank. For
								                                                              // version 16 the Modules event fills this area
								                                                              // instead.
								                                                              if (xportConnection.InterfaceVersion != 16)
								                                                              {
									                                                              ViewModel.ModuleData.ControllerType = xportConnection.ControllerType;
									                                                              ViewModel.ModuleData.ControllerVersionRevision = $"{xportConnection.ControllerVersionMajor:D2}.{xportConnection.ControllerVersionMinor:D2}";
									                                                              ViewModel.ModuleData.ControllerServices = "";
									                                                              ViewModel.ModuleData.ControllerBase = "";
									                                                              ViewModel.ModuleData.ControllerProtocolControllerXport = $"{xportConnection.InterfaceVersion}";
									                                                              ViewModel.ModuleData.DisplayType = "2100";
									                                                              ViewModel.ModuleData.DisplayVersionRevision = $"{xportConnection.DisplayVersionMajor:D2}.{xportConnection.DisplayVersionMinor:D2}";
									                                                              ViewModel.ModuleData.DisplayServices = "";
									                                                              ViewModel.ModuleData.DisplayProtocolControllerDisplay = "";
									                                                              ViewModel.ModuleData.SensorType = "";
									                                                              ViewModel.ModuleData.SensorVersionRevision = "";
									                                                              ViewModel.ModuleData.SensorServices = "";
									                                                              ViewModel.ModuleData.ClientVersion = CrossApplicationVersion.GetShort();
									                                                              // Unlike the Ready handler, this ToString passes no
									                                                              // culture, so it formats with the current culture.
									                                                              ViewModel.ModuleData.ClientPort = xportConnection.PortNumber.ToString();
								                                                              } 


					                                                                          // The buffer time field is enabled for
					                                                                          // InterfaceVersion 14 and above. This matches the
					                                                                          // save path, which parses BufferTime only from
					                                                                          // version 14.
					                                                                          ViewModel.ConfigurationData.BufferTimeEnabled = xportConnection.InterfaceVersion > 13;
					                                                                          // True here only for version 15. The version 16
					                                                                          // branch below sets it true again, so both 15 and 16
					                                                                          // end up enabled.
					                                                                          ViewModel.ConfigurationData.CanEnableExtendedPulseAndExtendedCalConfiguration = xportConnection.InterfaceVersion == 15;

					                                                                          // Versions 13 and 14 use one high and one low pulse
					                                                                          // count. Both fields are enabled and filled here.
					                                                                          if (xportConnection.InterfaceVersion == 13 || xportConnection.InterfaceVersion == 14)
					                                                                          {
						                                                                          ViewModel.ConfigurationData.PulseCountHighTimeEnabled = true;
						                                                                          ViewModel.ConfigurationData.PulseCountHighTime = xportConnection.PulseCountHigh.ToString(CultureInfo.InvariantCulture);

						                                                                          ViewModel.ConfigurationData.PulseCountLowTimeEnabled = true;
						                                                                          ViewModel.ConfigurationData.PulseCountLowTime = xportConnection.PulseCountLow.ToString(CultureInfo.InvariantCulture);
					                                                                          }

					                                                                          // Version 15 replaces the high and low pair with two
					                                                                          // low counts, a pulse length, a pulse high time and
					                                                                          // the external-calendar switch. The switch is on
					                                                                          // only when UseExternalCalendar equals 1.
					                                                                          if (xportConnection.InterfaceVersion == 15)
					                                                                          {
						                                                                          ViewModel.ConfigurationData.PulseCountLow1 = xportConnection.PulseCountLow1.ToString(CultureInfo.InvariantCulture);
						                                                                          ViewModel.ConfigurationData.PulseCountLow2 = xportConnection.PulseCountLow2.ToString(CultureInfo.InvariantCulture);
						                                                                          ViewModel.ConfigurationData.PulseLength = xportConnection.PulseLength.ToString(CultureInfo.InvariantCulture);
						                                                                          ViewModel.ConfigurationData.PulseHighTime = xportConnection.PulseHighTime.ToString(CultureInfo.InvariantCulture);
						                                                                          ViewModel.ConfigurationData.UseExtendedCalendarEnabled = xportConnection.UseExternalCalendar == 1;
					                                                                          }

					                                                                          // Version 16 adds the planovn pulse count,
					                                                                          // ventilation and the display choice on top of the
					                                                                          // version 15 fields, and enables their controls.
					                                                                          if (xportConnection.InterfaceVersion == 16)
					                                                                          {
						                                                                          ViewModel.ConfigurationData.PulseCountLow1 = xportConnection.PulseCountLow1.ToString(CultureInfo.InvariantCulture);
						                                                                          ViewModel.ConfigurationData.PulseCountLow2 = xportConnection.PulseCountLow2.ToString(CultureInfo.InvariantCulture);
						                                                                          ViewModel.ConfigurationData.PulseLength = xportConnection.PulseLength.ToString(CultureInfo.InvariantCulture);
						                                                                          ViewModel.ConfigurationData.PulseHighTime = xportConnection.PulseHighTime.ToString(CultureInfo.InvariantCulture);
						                                                                          ViewModel.ConfigurationData.CanEnableExtendedPulseAndExtendedCalConfiguration = true;
						                                                                          ViewModel.ConfigurationData.UseExtendedCalendarEnabled = xportConnection.UseExternalCalendar == 1;
						                                                                          ViewModel.ConfigurationData.CanEnableDisplayValgList = true;
						                                                                          ViewModel.ConfigurationData.CanVentilationBeEnabled = true;
						                                                                          ViewModel.ConfigurationData.CanSetPulsPlanovnCount = true;
						                                                                          ViewModel.ConfigurationData.PulseCountPlanovn = xportConnection.PulseCountPlanovn.ToString(CultureInfo.InvariantCulture);
						                                                                          // IsVentilationEnabled is read later by the
						                                                                          // Temperatur and Status handlers. Their outdoor and
						                                                                          // ventilation values therefore follow the most
						                                                                          // recent configuration event.
						                                                                          ViewModel.ConfigurationData.IsVentilationEnabled = xportConnection.VentilationEnabled == 1;
						                                                                          // Single throws InvalidOperationException when
						                                                                          // DisplaySelection matches no item in
						                                                                          // DisplayValgList, or matches more than one.
						                                                                          ViewModel.ConfigurationData.SelectedDisplayValg = ViewModel.ConfigurationData.DisplayValgList.Single(x => x.ItemValue == xportConnection.DisplaySelection);

					                                                                          }
			                                                                          });
			// Unlike the other handlers, this one has no early return. Measured values always
			// refresh, and only the thermostat set points wait for the editing flag.
			xportConnection.Temperatur += (sender, args) => this.Dispatcher.Invoke(() => {
					                                                                       // Version 15 and below use the unsigned readings.
					                                                                       // The overload of HasSensorErrorOrShowCurrentValue
					                                                                       // is chosen by the C# type of each property.
					                                                                       if (xportConnection.InterfaceVersion <= 15)
					                                                                       {
						                                                                       ViewModel.TemperatureData.AktuelPlanovne = HasSensorErrorOrShowCurrentValue(xportConnection.TemperaturPlanovne);
						                                                                       ViewModel.TemperatureData.AktuelSkib = HasSensorErrorOrShowCurrentValue(xportConnection.TemperaturSkib);
						                                                                       ViewModel.TemperatureData.AktuelKor = HasSensorErrorOrShowCurrentValue(xportConnection.TemperaturKor);
						                                                                       ViewModel.TemperatureData.AktuelOrgel = HasSensorErrorOrShowCurrentValue(xportConnection.TemperaturOrgel);
						                                                                       ViewModel.TemperatureData.AktuelVåbenhus = HasSensorErrorOrShowCurrentValue(xportConnection.TemperaturVåbenhus);
					                                                                       }
					                                                                       else
					                                                                       {
						                                                                       // Above version 15, signed readings are used, so
						                                                                       // temperatures below zero can show.
						                                                                       ViewModel.TemperatureData.AktuelPlanovne = HasSensorErrorOrShowCurrentValue(xportConnection.TemperaturPlanovneSigned);
						                                                                       ViewModel.TemperatureData.AktuelSkib = HasSensorErrorOrShowCurrentValue(xportConnection.TemperaturSkibSigned);
						                                                                       ViewModel.TemperatureData.AktuelKor = HasSensorErrorOrShowCurrentValue(xportConnection.TemperaturKorSigned);
						                                                                       ViewModel.TemperatureData.AktuelOrgel = HasSensorErrorOrShowCurrentValue(xportConnection.TemperaturOrgelSigned);
						                                                                       ViewModel.TemperatureData.AktuelVåbenhus = HasSensorErrorOrShowCurrentValue(xportConnection.TemperaturVåbenhusSigned);
						                                                                       // Outdoor temperature and humidity are shown only
						                                                                       // when the last configuration enabled ventilation.
						                                                                       // Otherwise they are set to empty strings.
						                                                                       ViewModel.TemperatureData.AktuelUde = ViewModel.ConfigurationData.IsVentilationEnabled ? HasSensorErrorOrShowCurrentValue(xportConnection.TemperaturUdeSigned) : "";
						                                                                       ViewModel.TemperatureData.RelativFugtighedUde = ViewModel.ConfigurationData.IsVentilationEnabled ? xportConnection.RelativFugtighedUde.UnsignedByteToInt().ToString(CultureInfo.InvariantCulture) : "";
					                                                                       }

					                                                                       // Set points are replaced only while the temperature
					                                                                       // area is not being edited.
					                                                                       if (temperaturEditing == false)
					                                                                       {
						                                                                       // Each set point is found by text. The device byte
						                                                                       // is formatted with "00.0" in the current culture
						                                                                       // and must equal exactly one item's ItemDisplayText,
						                                                                       // otherwise Single throws. For example, a converted
						                                                                       // value of 5.5 must match "05.5", or "05,5" under a
						                                                                       // comma-decimal culture.
						                                                                       ViewModel.TemperatureData.TermostatGrundvarme = ViewModel.TemperatureData.TermostatGrundvarmeList.Single(x => x.ItemDisplayText == FormatTemperatureByteToString(xportConnection.TermostatGrundvarme));
						                                                                       ViewModel.TemperatureData.TermostatSkib = ViewModel.TemperatureData.TermostatSkibList.Single(x => x.ItemDisplayText == FormatTemperatureByteToString(xportConnection.TermostatSkib));
						                                                                       ViewModel.TemperatureData.TermostatKor = ViewModel.TemperatureData.TermostatKorList.Single(x => x.ItemDisplayText == FormatTemperatureByteToString(xportConnection.TermostatKor));
						                                                                       ViewModel.TemperatureData.TermostatOrgel = ViewModel.TemperatureData.TermostatOrgelList.Single(x => x.ItemDisplayText == FormatTemperatureByteToString(xportConnection.TermostatOrgel));
						                                                                       ViewModel.TemperatureData.TermostatVåbenhus = ViewModel.TemperatureData.TermostatVåbenhusList.Single(x => x.ItemDisplayText == FormatTemperatureByteToString(xportConnection.TermostatVåbenhus));
					                                                                       }

					                                                                       // Indoor humidity is updated on every event,
					                                                                       // regardless of interface version or editing state.
					                                                                       ViewModel.TemperatureData.AktuelLuftFugtighed = xportConnection.Fugtighed.UnsignedByteToInt().ToString(CultureInfo.InvariantCulture);
			                                                                       });
			// Ignored while the time area is being edited, so a date or time being picked is not
			// reset.
			xportConnection.Tid += (sender, args) => this.Dispatcher.Invoke(() => {
				                                                                if (tidEditing == true)
				                                                                {
					                                                                return;
				                                                                }
				                                                                // The year field is offset: subtracting 100 and
				                                                                // adding 2000 adds 1900 net, so 110 becomes 2010.
				                                                                // The month is zero-based, so 0 becomes January.
				                                                                // Seconds are fixed at 0. DateTime throws
				                                                                // ArgumentOutOfRangeException if any field is out of
				                                                                // range.
				                                                                var time = new DateTime(xportConnection.TidÅr - 100 + 2000, xportConnection.TidMåned + 1, xportConnection.TidMånedsdag, xportConnection.TidTimer, xportConnection.TidMinutter, 0);
				                                                                ViewModel.SystemTimeData.Date = time;
				                                                                // Hour and minute are matched as two-digit text; 7
				                                                                // becomes "07". Each list must contain exactly one
				                                                                // entry with that text.
				                                                                ViewModel.SystemTimeData.TimeHour = ViewModel.SystemTimeData.TimeHourList.Single(x => x.ItemDisplayText == string.Format("{0:00}", xportConnection.TidTimer));
				                                                                ViewModel.SystemTimeData.TimeMinutes = ViewModel.SystemTimeData.TimeMinutesList.Single(x => x.ItemDisplayText == string.Format("{0:00}", xportConnection.TidMinutter));
				                                                                // Day and month names follow the current culture,
				                                                                // for example "tirsdag 05 marts ..." under a Danish
				                                                                // culture.
				                                                                ViewModel.SystemTimeData.FullDateTime = String.Format("{0:dddd dd MMMM yyyy - HH:mm}", time);
			                                                                });

			// Refreshes the status area unless it is being edited. Two separate fields feed it:
			// SystemMode gives the heating description, and StatusByte gives the individual
			// switches.
			xportConnection.Status += (sender, args) => this.Dispatcher.Invoke(() =>
			                                                                   {
					                                                                   if (statusEditing == true)
					                                                                   {
						                                                                   return;
					                                                                   }

					                                                                   // Stays empty when IsBitTrue is true for both 1 and
					                                                                   // 2, a combination no branch below covers.
					                                                                   string heatTypeDescription = "";
					                                                                   // IsBitTrue(4) adds " Aktiv" to the description, but
					                                                                   // only for the Grundvarme and Udluftning cases.
					                                                                   var grundvarmeAktivt = xportConnection.SystemMode.IsBitTrue(4);
					                                                                   // The IsBitTrue results for 0, 1 and 2 select the
					                                                                   // text. None gives "OFF", only 0 gives "Grundvarme",
					                                                                   // only 1 gives "Orgelvarme", 0 and 1 give "Varme
					                                                                   // Lav", only 2 gives "Varme Høj", and 0 and 2 give
					                                                                   // "Udluftning".
					                                                                   if (!xportConnection.SystemMode.IsBitTrue(0)
						                                                                   && !xportConnection.SystemMode.IsBitTrue(1)
						                                                                   && !xportConnection.SystemMode.IsBitTrue(2))
					                                                                   {
						                                                                   heatTypeDescription = "OFF";
					                                                                   }
					                                                                   else if (xportConnection.SystemMode.IsBitTrue(0)
						                                                                            && !xportConnection.SystemMode.IsBitTrue(1)
						                                                                            && !xportConnection.SystemMode.IsBitTrue(2))
					                                                                   {
						                                                                   heatTypeDescription = "Grundvarme";
						                                                                   if (grundvarmeAktivt)
							                                                                   heatTypeDescription += " Aktiv";
					                                                                   }
					                                                                   else if (!xportConnection.SystemMode.IsBitTrue(0)
						                                                                            && xportConnection.SystemMode.IsBitTrue(1)
						                                                                            && !xportConnection.SystemMode.IsBitTrue(2))
					                                                                   {
						                                                                   heatTypeDescription = "Orgelvarme";
					                                                                   }
					                                                                   else if (xportConnection.SystemMode.IsBitTrue(0)
						                                                                            && xportConnection.SystemMode.IsBitTrue(1)
						                                                                            && !xportConnection.SystemMode.IsBitTrue(2))
					                                                                   {
						                                                                   heatTypeDescription = "Varme Lav";
					                                                                   }
					                                                                   else if (!xportConnection.SystemMode.IsBitTrue(0)
						                                                                            && !xportConnection.SystemMode.IsBitTrue(1)
						                                                                            && xportConnection.SystemMode.IsBitTrue(2))
					                                                                   {
						                                                                   heatTypeDescription = "Varme Høj";
					                                                                   }
					                                                                   else if (xportConnection.SystemMode.IsBitTrue(0)
						                                                                            && !xportConnection.SystemMode.IsBitTrue(1)
						                                                                            && xportConnection.SystemMode.IsBitTrue(2))
					                                                                   {
						                                                                   heatTypeDescription = "Udluftning";
						                                                                   if (grundvarmeAktivt)
							                                                                   heatTypeDescription += " Aktiv";
					                                                                   }


					                                                                   // Mask 2 decides whether a plant is present, and
					                                                                   // mask 4 then picks high or low. For example,
					                                                                   // StatusByte 6 gives heatIndex 2, StatusByte 2 gives
					                                                                   // 1, and StatusByte 4 gives 0 because mask 2 is
					                                                                   // clear.
					                                                                   byte heatIndex;
					                                                                   if (IsBitSet(xportConnection.StatusByte, 1))
					                                                                   {
							//Anlæg type
						                                                                   if (IsBitSet(xportConnection.StatusByte, 2))
						                                                                   {
							//Højtryk
							                                                                   heatIndex = 2;
						                                                                   }
						                                                                   else
						                                                                   {
							//Lav tryk
							                                                                   heatIndex = 1;
						                                                                   }
					                                                                   }
					                                                                   else
					                                                                   {
							//ikke anlæg type
						                                                                   heatIndex = 0;
					                                                                   }

					                                                                   // StatusAnlægList must hold exactly one item whose
					                                                                   // ItemValue equals 0, 1 or 2, otherwise Single
					                                                                   // throws.
					                                                                   ViewModel.StatusData.StatusAnlæg = ViewModel.StatusData.StatusAnlægList.Single(x => x.ItemValue == heatIndex);

					                                                                   // Mask 64 is the organ heating switch and mask 128
					                                                                   // is the base heating switch. Each is reduced to 1
					                                                                   // or 0 to pick a list item.
					                                                                   var orgelValue = IsBitSet(xportConnection.StatusByte, 64) ? 1 : 0;
					                                                                   ViewModel.StatusData.StatusOrgelvarme = ViewModel.StatusData.StatusOrgelvarmeList.Single(x => x.ItemValue == orgelValue);

					                                                                   var grundvarmeValue = IsBitSet(xportConnection.StatusByte, 128) ? 1 : 0;
					                                                                   ViewModel.StatusData.StatusGrundvarme = ViewModel.StatusData.StatusGrundvarmeList.Single(x => x.ItemValue == grundvarmeValue);

					                                                                   // Versions above 16 leave the ventilation switch,
					                                                                   // its enabled state and the mode description
					                                                                   // unchanged. Mask 32 is the ventilation switch.
					                                                                   if (xportConnection.InterfaceVersion <= 16)
					                                                                   {
                                                                                           var udluftningValue = IsBitSet(xportConnection.StatusByte, 32) ? 1 : 0;
					                                                                       ViewModel.StatusData.StatusUdluftning = ViewModel.StatusData.StatusUdluftningList.Single(x => x.ItemValue == udluftningValue);
						                                                                   ViewModel.StatusData.IsVentilationEnabled = ViewModel.ConfigurationData.IsVentilationEnabled;
						                                                                   ViewModel.StatusData.CurrentSystemMode = heatTypeDescription;
					                                                                   }
			                                                                   });
			// Skipped while the timer area is being edited. The focus handlers and a DataGrid
			// selection set this flag.
			xportConnection.Timers += (sender, args) => this.Dispatcher.Invoke(() => {
				                                                                   if (timereEditing)
				                                                                   {
					                                                                   return;
				                                                                   }

				                                                                   // Timers are decoded in Id order. Each Id must match
				                                                                   // exactly one ViewModel.TimerItems entry, otherwise
				                                                                   // Single throws and the remaining timers are not
				                                                                   // decoded.
				                                                                   foreach (TimerData timer in GetTimerDataInNaturalOrderedList())
				                                                                   {
					                                                                   Log.DebugFormat("xportConnection.Timers: {0} {1} {2}", timer.Id, timer.Data.ToHexString(), timer.Data.Length);
					                                                                   ViewModel.TimerItems.Single(x => x.Id == timer.Id).Decode(timer.Data);
				                                                                   }

				                                                                   // Re-sorting runs once, after all timers are
				                                                                   // decoded, so the order reflects the new data.
				                                                                   ViewModel.ReOrderTimersByTime();
			                                                                   });

			// Only version 16 fills the module area from this event; other versions fill it from
			// the Konfiguration handler. No editing flag is checked because this area is never
			// saved.
			xportConnection.Modules += (sender, args) => this.Dispatcher.Invoke(() =>
			                                                                    {
					                                                                    if (xportConnection.InterfaceVersion == 16)
					                                                                    {
						                                                                    ViewModel.ModuleData.ControllerType = xportConnection.ControllerType;
						                                                                    // Version 16 reports separate version and revision
						                                                                    // fields, formatted as two two-digit parts. Version
						                                                                    // 3 and revision 12 become "03.12".
						                                                                    ViewModel.ModuleData.ControllerVersionRevision = $"{xportConnection.ControllerVersion:D2}.{xportConnection.ControllerRevision:D2}";
						                                                                    ViewModel.ModuleData.ControllerServices = xportConnection.ControllerServices.ToString();
						                                                                    ViewModel.ModuleData.ControllerBase = xportConnection.ControllerBase.ToString();
						                                                                    ViewModel.ModuleData.ControllerProtocolControllerDisplay = xportConnection.ControllerProtocolControllerDisplay.ToString();
						                                                                    ViewModel.ModuleData.ControllerProtocolControllerXport = xportConnection.ControllerProtocolControllerXport.ToString();
						                                                                    ViewModel.ModuleData.DisplayType = xportConnection.DisplayType;
						                                                                    ViewModel.ModuleData.DisplayVersionRevision = $"{xportConnection.DisplayVersion:D2}.{xportConnection.DisplayRevision:D2}";
						                                                                    ViewModel.ModuleData.DisplayServices = xportConnection.DisplayServices.ToString();
						                                                                    ViewModel.ModuleData.DisplayProtocolControllerDisplay = xportConnection.DisplayProtocolControllerDisplay.ToString();
						                                                                    ViewModel.ModuleData.SensorType = xportConnection.SensorType;
						                                                                    ViewModel.ModuleData.SensorVersionRevision = $"{xportConnection.SensorVersion:D2}.{xportConnection.SensorRevision:D2}";
						                                                                    ViewModel.ModuleData.SensorServices = xportConnection.SensorServices.ToString();
						                                                                    ViewModel.ModuleData.ClientVersion = CrossApplicationVersion.GetShort();
						                                                                    ViewModel.ModuleData.ClientPort = xportConnection.PortNumber.ToString();
					                                                                    }
			                                                                    });
			// When the pulse count text changes, the current Text of the two low-count boxes and
			// the high-time box is pushed into their binding sources. Each of the three must have
			// a Text binding, because GetBindingExpression returns null without one.
			tbPulseCount.TextChanged += (sender, args) =>
			                            {
				                            tbCountLow1.GetBindingExpression(TextBox.TextProperty).UpdateSource();
				                            tbCountLow2.GetBindingExpression(TextBox.TextProperty).UpdateSource();
				                            tbPulseHighTime.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			                            };
		}

		#endregion

		#region private Methods
		/// <summary>
		/// Limits the picker to a fixed earliest date and MvvmStaticData.MaximumTime, then selects
		/// the earliest date.
		/// </summary>
		void SetDateRange(DatePicker dp)
		{
			dp.DisplayDateStart = new DateTime(2000, 01, 01);
			dp.DisplayDateEnd = MvvmStaticData.MaximumTime;
			dp.SelectedDate = dp.DisplayDateStart;
		}

		/// <summary>
		/// Applies permissions for xportConnection.LoggedInUserType. Everything is first reset to
		/// fully visible and enabled, so calling this again after a different login starts from a
		/// clean state. Hidden tabs use Visibility.Hidden, not Collapsed, so they still take layout
		/// space.
		/// </summary>
		public void ApplyAccessRules()
		{
			// Stays false unless one of the known user types matches. An unmatched type then
			// throws at the end.
			var accessIsApplied = false;
			//Default all access allowed
			tbLogout.Visibility = System.Windows.Visibility.Visible;
			tpKonfiguration.Visibility = System.Windows.Visibility.Visible;
			tpStatus.Visibility = System.Windows.Visibility.Visible;
			tpTid.Visibility = System.Windows.Visibility.Visible;
			tpTimere.Visibility = System.Windows.Visibility.Visible;
			tpAdgangskoder.Visibility = System.Windows.Visibility.Visible;
			tpTemperaturer.Visibility = System.Windows.Visibility.Visible;
			tpModules.Visibility = System.Windows.Visibility.Visible;

			//Default enable some controls
			ViewModel.StatusData.IsOrgelvarmeEnabled = true;
			ViewModel.StatusData.IsAnlægEnabled = true;
			ViewModel.StatusData.IsGrundvarmeEnabled = true;
			ViewModel.TemperatureData.IsGrundvarmeEnabled = true;
			ViewModel.TemperatureData.IsSkibEnabled = true;
			ViewModel.TemperatureData.IsKorEnabled = true;
			ViewModel.TemperatureData.IsOrgelEnabled = true;
			ViewModel.TemperatureData.IsVåbenhusEnabled = true;

			// Godmode keeps every default. It is a separate if, so the else-if chain below still
			// runs but matches none of its names.
			if (xportConnection.LoggedInUserType == "Godmode")
			{
				accessIsApplied = true;
			}
			// Guests see only Status and Temperaturer, and every set point and status switch is
			// disabled, so they can only read.
			if (xportConnection.LoggedInUserType == "Gæst")
			{
				accessIsApplied = true;

				tbLogout.Visibility = System.Windows.Visibility.Visible;
				tpKonfiguration.Visibility = System.Windows.Visibility.Hidden;
				tpStatus.Visibility = System.Windows.Visibility.Visible;
				tpTid.Visibility = System.Windows.Visibility.Hidden;
				tpTimere.Visibility = System.Windows.Visibility.Hidden;
				tpAdgangskoder.Visibility = System.Windows.Visibility.Hidden;
				tpTemperaturer.Visibility = System.Windows.Visibility.Visible;
				tpModules.Visibility = System.Windows.Visibility.Hidden;

				ViewModel.TemperatureData.IsGrundvarmeEnabled = false;
				ViewModel.TemperatureData.IsSkibEnabled = false;
				ViewModel.TemperatureData.IsKorEnabled = false;
				ViewModel.TemperatureData.IsOrgelEnabled = false;
				ViewModel.TemperatureData.IsVåbenhusEnabled = false;

				ViewModel.StatusData.IsOrgelvarmeEnabled = false;
				ViewModel.StatusData.IsAnlægEnabled = false;
				ViewModel.StatusData.IsGrundvarmeEnabled = false;
			}
			else if (xportConnection.LoggedInUserType == "SysAdmin")
			{
				// SysAdmin keeps the full defaults: every tab visible and every control enabled.
				accessIsApplied = true;
			}
			else if (xportConnection.LoggedInUserType == "Admin")
			{
				// Admin loses the Konfiguration, Adgangskoder and Modules tabs. The assignments
				// that follow repeat the defaults, so all status and temperature controls stay
				// enabled.
				accessIsApplied = true;

				tpKonfiguration.Visibility = System.Windows.Visibility.Hidden;
				tpStatus.Visibility = System.Windows.Visibility.Visible;
				tpTid.Visibility = System.Windows.Visibility.Visible;
				tpTimere.Visibility = System.Windows.Visibility.Visible;
				tpAdgangskoder.Visibility = System.Windows.Visibility.Hidden;
				tpModules.Visibility = System.Windows.Visibility.Hidden;
				tpTemperaturer.Visibility = System.Windows.Visibility.Visible;

				ViewModel.StatusData.IsOrgelvarmeEnabled = true;
				ViewModel.StatusData.IsAnlægEnabled = true;
				ViewModel.StatusData.IsGrundvarmeEnabled = true;
				ViewModel.TemperatureData.IsGrundvarmeEnabled = true;
				ViewModel.TemperatureData.IsSkibEnabled = true;
				ViewModel.TemperatureData.IsKorEnabled = true;
				ViewModel.TemperatureData.IsOrgelEnabled = true;
				ViewModel.TemperatureData.IsVåbenhusEnabled = true;
			}
			else if (xportConnection.LoggedInUserType == "Organist")
			{
				// Organist sees the same tabs as a guest. Only the organ heating status switch
				// stays enabled; every temperature set point and the other switches are disabled.
				accessIsApplied = true;

				tbLogout.Visibility = System.Windows.Visibility.Visible;
				tpKonfiguration.Visibility = System.Windows.Visibility.Hidden;
				tpStatus.Visibility = System.Windows.Visibility.Visible;
				tpTid.Visibility = System.Windows.Visibility.Hidden;
				tpTimere.Visibility = System.Windows.Visibility.Hidden;
				tpAdgangskoder.Visibility = System.Windows.Visibility.Hidden;
				tpTemperaturer.Visibility = System.Windows.Visibility.Visible;
				tpModules.Visibility = System.Windows.Visibility.Hidden;


				ViewModel.StatusData.IsOrgelvarmeEnabled = true;
				ViewModel.StatusData.IsAnlægEnabled = false;
				ViewModel.StatusData.IsGrundvarmeEnabled = false;
				ViewModel.TemperatureData.IsGrundvarmeEnabled = false;
				ViewModel.TemperatureData.IsSkibEnabled = false;
				ViewModel.TemperatureData.IsKorEnabled = false;
				ViewModel.TemperatureData.IsOrgelEnabled = false;
				ViewModel.TemperatureData.IsVåbenhusEnabled = false;
			}

			// An unknown or empty user type throws a plain Exception whose message is the type
			// string. The tab selection below is then never reached.
			if (!accessIsApplied)
			{
				throw new Exception(xportConnection.LoggedInUserType);
			}

			// Selects the second tab, index 1, after any successful login.
			tabControl.SelectedIndex = 1;
		}
		#endregion

		#region Facade

		/// <summary>
		/// The second argument is a mask, not a bit index. For example, IsBitSet(0x46, 64) is true
		/// because 0x46 &amp; 0x40 equals 0x40. A mask with several bits is true only when all of
		/// them are set.
		/// </summary>
		private static bool IsBitSet(byte register, byte bit)
		{
			return (register & bit) == bit;
		}

		/// <summary>
		/// Packs eight bits into one byte. BitArray.CopyTo places index 0 in the least significant
		/// bit, so indexes 0 and 7 set give 0x81. Any other length throws ArgumentException.
		/// </summary>
		private static byte ConvertToByte(System.Collections.BitArray bits)
		{
			if (bits.Count != 8)
			{
				throw new ArgumentException("bits");
			}
			var bytes = new byte[1];
			bits.CopyTo(bytes, 0);
			return bytes[0];
		}

		/// <summary>
		/// The byte goes through UnsignedByteToInt, and the resulting integer is divided by 10, so
		/// readings are in tenths of a degree.
		/// </summary>
		private double ConvertToTemperature(byte b)
		{
			var value = b.UnsignedByteToInt();
			return ((double)value) / 10;
		}

		/// <summary>
		/// 0xffff is treated as a sensor error and shown as "Fejl". Any other value is shown in
		/// tenths, so 215 becomes "21.5" under an invariant-style culture.
		/// </summary>
		private string HasSensorErrorOrShowCurrentValue(ushort value)
		{
			if (value == 0xffff)
			{
				return "Fejl";
			}
			return string.Format("{0:00.0}", ConvertToTemperature(value));
		}

		/// <summary>
		/// short.MinValue, -0x8000, is the error marker for signed readings. Negative values keep
		/// their sign: -35 becomes "-03.5".
		/// </summary>
		private string HasSensorErrorOrShowCurrentValue(short value)
		{
			if (value == -0x8000)
			{
				return "Fejl";
			}
			return string.Format("{0:00.0}", ConvertToTemperature(value));
		}

		/// <summary>
		/// Uses the same "00.0" format as the thermostat list texts, so the results can be compared
		/// directly in the Temperatur handler.
		/// </summary>
		private string FormatTemperatureByteToString(byte b)
		{
			return string.Format("{0:00.0}", ConvertToTemperature(b));
		}

		/// <summary>
		/// The unsigned reading is scaled by one tenth; 215 becomes 21.5.
		/// </summary>
		private double ConvertToTemperature(ushort value)
		{
			return ((double)value) / 10;
		}

		/// <summary>
		/// Same scaling for signed readings; -35 becomes -3.5.
		/// </summary>
		private double ConvertToTemperature(short value)
		{
			return ((double)value) / 10;
		}
		#endregion

		#region CallBacks

		/// <summary>
		/// Builds command 105 from the configuration strings. byte.Parse throws FormatException for
		/// non-numeric text and OverflowException above 255. Nothing here catches these, unlike the
		/// timer save.
		/// </summary>
		private void SaveChangesConfiguration105Clicked()
		{
			// Heating time is always sent. Buffer time stays 0 for versions below 14.
			var heatingTime = byte.Parse(ViewModel.ConfigurationData.HeatingTime);
			byte bufferTime = 0;
			if (xportConnection.InterfaceVersion >= 14)
			{
				bufferTime = byte.Parse(ViewModel.ConfigurationData.BufferTime);
			}

			// The applet version comes from AppConfig and is sent with every configuration save.
			var dto = new XportCreatableValuesDto();
			dto.Kirkenavn105 = ViewModel.ConfigurationData.KirkeNavn;
			dto.HeatingTime = heatingTime;
			dto.BufferTime = bufferTime;
			dto.AppletVersionMajor = AppConfig.AppletVersionMajor;
			dto.AppletVersionMinor = AppConfig.AppletVersionMinor;

			// Versions 13 and 14 send only the high and low pulse counts.
			if (xportConnection.InterfaceVersion == 13 || xportConnection.InterfaceVersion == 14)
			{
				var pulseCountHigh = byte.Parse(ViewModel.ConfigurationData.PulseCountHighTime);
				var pulseCountLow = byte.Parse(ViewModel.ConfigurationData.PulseCountLowTime);
				dto.PulseCountHigh = pulseCountHigh;
				dto.PulseCountLow = pulseCountLow;
			}
			else if (xportConnection.InterfaceVersion == 15)
			{
				var pulseLength = byte.Parse(ViewModel.ConfigurationData.PulseLength);
				var pulseHighTime = byte.Parse(ViewModel.ConfigurationData.PulseHighTime);
				var pulseCountLow1 = byte.Parse(ViewModel.ConfigurationData.PulseCountLow1);
				var pulseCountLow2 = byte.Parse(ViewModel.ConfigurationData.PulseCountLow2);
				var useExtendedCal = (byte)(ViewModel.ConfigurationData.UseExtendedCalendarEnabled ? 1 : 0);

				dto.PulseHighTime = pulseHighTime;
				dto.PulseLength = pulseLength;
				dto.PulseCountLow1 = pulseCountLow1;
				dto.PulseCountLow2 = pulseCountLow2;
				dto.UseExternalCalendar = useExtendedCal;
			}
			else if (xportConnection.InterfaceVersion <= 16)
			{
				// This branch is reached for version 16 and for versions below 13. Versions above
				// 16 send only the base fields set above.
				var pulseLength = byte.Parse(ViewModel.ConfigurationData.PulseLength);
				var pulseHighTime = byte.Parse(ViewModel.ConfigurationData.PulseHighTime);
				var pulseCountLow1 = byte.Parse(ViewModel.ConfigurationData.PulseCountLow1);
				var pulseCountLow2 = byte.Parse(ViewModel.ConfigurationData.PulseCountLow2);
				var useExtendedCal = (byte)(ViewModel.ConfigurationData.UseExtendedCalendarEnabled ? 1 : 0);
				var pulseCountPlanovn = byte.Parse(ViewModel.ConfigurationData.PulseCountPlanovn);
				var ventilationEnabled = (byte)(ViewModel.ConfigurationData.IsVentilationEnabled ? 1 : 0);
				// ItemValue is turned into text and parsed back, so it must format as a number
				// from 0 to 255.
				var displaySelection = byte.Parse(ViewModel.ConfigurationData.SelectedDisplayValg.ItemValue.ToString());

				dto.PulseHighTime = pulseHighTime;
				dto.PulseLength = pulseLength;
				dto.PulseCountLow1 = pulseCountLow1;
				dto.PulseCountLow2 = pulseCountLow2;
				dto.UseExternalCalendar = useExtendedCal;
				dto.PulseCountPlanovn = pulseCountPlanovn;
				dto.VentilationEnabled = ventilationEnabled;
				dto.DisplaySelection = displaySelection;
			}

			// The parser builds the byte payload for command 105, and the command goes out as a
			// single-entry dictionary.
			var bytes = xportConnection.Parser.Create(105, dto);
			QueueUpdate(new Dictionary<byte, byte[]> {{105, bytes.ToArray()}});
		}

		/// <summary>
		/// Sends the timers as two commands, 103 and 106, both built from the same DTO.
		/// </summary>
		private void SaveChangesTimers103106Clicked()
		{
			var dto = new XportCreatableValuesDto();
			try
			{
				// Timers are converted in Id order, matching the order used when they were decoded
				// in the Timers handler.
				dto.TimerEntries = ViewModel.TimerItems.OrderBy(x => x.Id).ToList().ToTimerDataList();

				// Both commands go in one dictionary, so they reach Write in a single call.
				var commands = new Dictionary<byte, byte[]>()
				               {
					               {103, xportConnection.Parser.Create(103, dto)},
					               {106, xportConnection.Parser.Create(106, dto)}
				               };

				QueueUpdate(commands); //Timere..
			}
			catch (Exception e)
			{
				// Any failure while building or queuing is logged at debug level and shown in a
				// message box with the exception text, and nothing is written.
				Log.Debug(e);
				MessageBox.Show("Timerne blev ikke gemt: " + e.Message, "Fejl");
			}
		}

		/// <summary>
		/// All four passwords are sent together in command 104, taken from the view model as they
		/// stand.
		/// </summary>
		private void SaveChangesPasswords104Clicked()
		{
			var dto = new XportCreatableValuesDto
			          {
				          PasswordSysAdmin104 = ViewModel.PasswordData.PasswordSysAdmin,
				          PasswordAdmin104 = ViewModel.PasswordData.PasswordAdmin,
				          PasswordOrganist104 = ViewModel.PasswordData.PasswordOrganist,
				          PasswordGæst104 = ViewModel.PasswordData.PasswordGæst,
			          };
			QueueUpdate(new Dictionary<byte, byte[]> {{104, xportConnection.Parser.Create(104, dto)}});
		}

		/// <summary>
		/// Packs the status choices into the single byte of command 102.
		/// </summary>
		private void SaveChangesStatus102Clicked()
		{
			// A new BitArray(8) starts with every bit false, so bits 2, 3 and 4 are always sent as
			// 0.
			var bits = new System.Collections.BitArray(8);

			string anlæg = ViewModel.StatusData.StatusAnlæg.ItemDisplayText;

			// "Lav" sets bit 0, and "Høj" sets bits 0 and 1. Any other plant text leaves both
			// clear.
			if (anlæg == "Lav" || anlæg == "Høj")
			{
				bits.Set(0, true);
				if (anlæg == "Høj")
				{
					bits.Set(1, true);
				}
			}

			// Organ heating "ON" sets bit 6, base heating "ON" sets bit 7 and ventilation "ON"
			// sets bit 5. Any other text clears the bit.
			string orgelvarme = ViewModel.StatusData.StatusOrgelvarme.ItemDisplayText;
			if (orgelvarme == "ON")
			{
				bits.Set(6, true);
			}
			else
			{
				bits.Set(6, false);
			}

			string grundvarme = ViewModel.StatusData.StatusGrundvarme.ItemDisplayText;
			if (grundvarme == "ON")
			{
				bits.Set(7, true);
			}
			else
			{
				bits.Set(7, false);
			}

			string udluftning = ViewModel.StatusData.StatusUdluftning.ItemDisplayText;
			if (udluftning == "ON")
			{
				bits.Set(5, true);
			}
			else
			{
				bits.Set(5, false);
			}

			// For example, "Høj" with organ heating ON gives bits 0, 1 and 6, which is 1 + 2 + 64
			// = 67.
			var cmd = xportConnection.Parser.Create(102, new XportCreatableValuesDto {StatusByte102 = ConvertToByte(bits)});
			QueueUpdate(new Dictionary<byte, byte[]> {{102, cmd}});
		}

		/// <summary>
		/// Sends the hour and minute as their display texts, together with the selected date, as
		/// command 101.
		/// </summary>
		private void SaveChangesSystemTime101Clicked()
		{
			var cmd = xportConnection.Parser.Create(101, new XportCreatableValuesDto
			                                             {
				                                             TidMinutter101 = ViewModel.SystemTimeData.TimeMinutes.ItemDisplayText,
				                                             TidTimer101 = ViewModel.SystemTimeData.TimeHour.ItemDisplayText,
				                                             SelectedDate101 = ViewModel.SystemTimeData.Date
			                                             }
				);
			QueueUpdate(new Dictionary<byte, byte[]> {{101, cmd}});
		}

		/// <summary>
		/// Sends all five thermostat set points as their display texts in command 100.
		/// </summary>
		private void SaveChangesTemperature100Clicked()
		{
			var cmd = xportConnection.Parser.Create(100, new XportCreatableValuesDto() //Temperaturstyring 
			                                             {
				                                             TermostatSkib100 = ViewModel.TemperatureData.TermostatSkib.ItemDisplayText,
				                                             TermostatKor100 = ViewModel.TemperatureData.TermostatKor.ItemDisplayText,
				                                             TermostatOrgel100 = ViewModel.TemperatureData.TermostatOrgel.ItemDisplayText,
				                                             TermostatVåbenhus100 = ViewModel.TemperatureData.TermostatVåbenhus.ItemDisplayText,
				                                             TermostatGrundvarme100 = ViewModel.TemperatureData.TermostatGrundvarme.ItemDisplayText
			                                             }
				);
			QueueUpdate(new Dictionary<byte, byte[]> {{100, cmd}});
		}

		/// <summary>
		/// Marks the timer area as being edited. The flag stays set until a WriteComplete event
		/// clears it.
		/// </summary>
		private void TimereControlsGotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			timereEditing = true;
			xportConnection.IsEditing = true;
		}

		private void AdgangskoderControlsGotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			passwordEditing = true;
			xportConnection.IsEditing = true;
		}

		private void TidControlsGotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			tidEditing = true;
			xportConnection.IsEditing = true;
		}

		private void TemperaturControlsGotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			temperaturEditing = true;
			xportConnection.IsEditing = true;
		}

		private void KonfigurationControlsGotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			konfigurationEditing = true;
			xportConnection.IsEditing = true;
		}

		private void StatusControlsGotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			statusEditing = true;
			xportConnection.IsEditing = true;
		}


		/// <summary>
		/// One flag per area. A set flag makes that area's connection handler skip its update, and
		/// WriteComplete clears them all. Temperature is the only flag also cleared by a tab
		/// change.
		/// </summary>
		private bool temperaturEditing, tidEditing, passwordEditing, statusEditing, konfigurationEditing, timereEditing;

		/// <summary>
		/// Every save path sends its commands through this one method. The dictionary keys are the
		/// command numbers.
		/// </summary>
		private void QueueUpdate(Dictionary<byte, byte[]> commands)
		{
			xportConnection.Write(commands);
		}

		/// <summary>
		/// SelectionChanged is a routed event that also bubbles up from ComboBoxes and DataGrids
		/// inside the tabs. Checking e.Source ignores those and reacts only to tab changes.
		/// </summary>
		private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.Source is TabControl)
			{
				var tabControl = (e.Source as TabControl);
				var tabItem = tabControl.SelectedItem as TabItem;

				if (tabItem == null)
					return;
				tabItem.Focus();
				// Only the temperature flag is cleared, so set points resume updating after a tab
				// change. The other areas still wait for WriteComplete.
				temperaturEditing = false;
			}
		}

		/// <summary>
		/// Copies the local date, hour and minute into the time area, without seconds. The hour and
		/// minute lists must each hold exactly one two-digit text for the current values.
		/// </summary>
		private void SetTimeNowClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			// Only IsEditing on the connection is set here; tidEditing keeps its previous value.
			xportConnection.IsEditing = true;
			var dateTimeNow = DateTime.Now;
			ViewModel.SystemTimeData.Date = dateTimeNow.Date;
			ViewModel.SystemTimeData.TimeHour = ViewModel.SystemTimeData.TimeHourList.Single(x => x.ItemDisplayText == string.Format("{0:D2}", dateTimeNow.Hour));
			ViewModel.SystemTimeData.TimeMinutes = ViewModel.SystemTimeData.TimeMinutesList.Single(x => x.ItemDisplayText == string.Format("{0:D2}", dateTimeNow.Minute));
		}

		/// <summary>
		/// ToList takes a snapshot of the timers in Id order, so the loop that decodes them works
		/// on a fixed copy.
		/// </summary>
		private IEnumerable<TimerData> GetTimerDataInNaturalOrderedList()
		{
			return xportConnection.TimerList.OrderBy(x => x.Id).ToList();
		}

		#endregion

		/// <summary>
		/// Any newly selected timer row counts as starting to edit the timers, exactly like
		/// focusing a timer control.
		/// </summary>
		private void DataGridTimerSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0)
				this.TimereControlsGotFocus(this, e);
		}
	}
}
