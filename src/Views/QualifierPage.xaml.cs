/*
 * Lets the user mark qualifiers and add notes for one scanned barcode before it is saved. On each
 * appearance it loads the scan for the current license key and barcode. It then builds a grid row
 * for each qualifier, sorted by description, and pre-toggles a switch when the scan already holds
 * that qualifier code. Toggling a switch only adds or removes ScanQualifier entries on the
 * in-memory scan. Complete writes the scan and replaces this page with a ScanScreen.
 */
using System;
using System.Collections.Generic;
using AttendeTrack.Models;
using AttendeTrack.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AttendeTrack.Views
{
	public partial class QualifierPage : ContentPage
	{
        List<Qualifier> qualifiers;
        /// <summary>
        /// Passed on to the next ScanScreen so scanning continues in the same mode.
        /// </summary>
        bool isSessionScanning;
        string barcode;
        Scan scan;

		public QualifierPage (string barcode)
		{
            InitializeComponent();
            isSessionScanning = false;
            this.barcode = barcode;
		}

        public QualifierPage(string barcode, bool isSession) : this(barcode) 
        {
            isSessionScanning = isSession;
        }

        protected async override void OnAppearing()
        {
            var app = (Application.Current as App);

            // Reloaded on every appearance, so the rows below reflect whatever GetScanAsync
            // returns at that moment.
            scan = await ScanService.GetScanAsync(app.licenseKey, barcode);

            if (scan.notes != null)
            {
                notes.Text = scan.notes;
            }

            // Clearing first stops rows from being added twice when the page appears again.
            qualifierGrid.Children.Clear();

            qualifiers = await QualifierService.ReadAllAsync();

            qualifiers.Sort((x,y) => string.Compare(x.description, y.description));

            if (qualifiers != null)
            {
                for (int i = 0; i < qualifiers.Count; i++)
                {
                    var qualifier = qualifiers[i];
                    var scanQualifier = scan.scanQualifiers.Find(v => v.qualifierCode == qualifier.code);
                    bool isOn = scanQualifier != null;
                    var label = new Label
                    {
                        Text = qualifier.description,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Start,
                        Style = (Style)app.Resources["simpleLabel"]
                    };

                    var mySwitch = new Switch {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(10, 5),
                        IsToggled = isOn
                    };
                    
                    // The switch goes in column 0 and the label in column 1. Row i matches the
                    // qualifier's position in the sorted list.
                    qualifierGrid.Children.Add(label, 1, i);
                    qualifierGrid.Children.Add(mySwitch, 0, i);

                    label.GestureRecognizers.Add(new TapGestureRecognizer((view) => { 
                        mySwitch.IsToggled = !mySwitch.IsToggled;
                    }));
                    
                    // The handler captures this iteration's qualifier, so each switch edits only
                    // its own code. RemoveAll drops every entry with that code, including
                    // duplicates.
                    mySwitch.Toggled += (sender, e) =>
                    {
                        if (mySwitch.IsToggled)
                        {
                            // turned on
                            scan.scanQualifiers.Add(new ScanQualifier(app.licenseKey, scan.barcode, qualifier.code));
                        }
                        else
                        {
                            // turned off
                            scan.scanQualifiers.RemoveAll(v => v.qualifierCode == qualifier.code);
                        }
                    };
                }
            }

            base.OnAppearing();
        }

        async void Complete_Clicked(object sender, System.EventArgs e)
        {
            // Returns when the scan has not been loaded yet, for example after a tap before
            // OnAppearing has finished.
            if (scan == null)
            {
                return;
            }

            scan.notes = scan.notes?.Trim();

            await ScanService.WriteAsync(scan);

            await Navigation.PushAsync(new ScanScreen(isSessionScanning, scan.barcode));
            // The new ScanScreen is pushed first and this page is removed after, so Back from the
            // scanner skips this page.
            Navigation.RemovePage(this);
        }

        void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            scan.notes = notes.Text;

            // Caps notes at 255 characters. For example, 300 typed characters become the first
            // 255, and writing them back to the editor discards the rest.
            scan.notes = scan.notes.Substring(0, Math.Min(scan.notes.Length, 255));

            notes.Text = scan.notes;
        }
    }
}
