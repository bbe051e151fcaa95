/*
 * Shows an options screen bound to an OptionViewModel built from the running App, with log out,
 * close and delete-all-scans actions. Deleting first counts the stored scans through ScanService
 * and stops early when there are none. Otherwise it asks for confirmation, then disables the
 * button while DeleteScans runs, and re-enables it after reporting how many scans were removed.
 */
using System;
using AttendeTrack.Services;
using AttendeTrack.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AttendeTrack.Views
{
	public partial class OptionPage : ContentPage
	{
        OptionViewModel viewModel;

		public OptionPage ()
		{
            InitializeComponent();
            // The view model is created from the current App and set as the binding context, so
            // the XAML bindings work on that instance.
            BindingContext = viewModel = new OptionViewModel(Application.Current as App);
            // Tapping the label flips the switch, so the label works as part of the switch's tap
            // target.
            lblQualifiers.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
            {
                switchQualifiers.IsToggled = !switchQualifiers.IsToggled;
            }));
        }

        void LogOut_Clicked(object sender, System.EventArgs e)
        {
            (Application.Current as App).loginPage();
        }

        async void Done_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void DeleteScans_Clicked(object sender, System.EventArgs e)
        {
            string alertTitle = "Delete Scans";
            var button = sender as Button;
            var numScans = await ScanService.CountAsync();
            if (numScans == 0)
            {
                await DisplayAlert(alertTitle, "No scan to be synced.", "Ok");
                return;
            }

            bool response = await DisplayAlert(alertTitle, "WARNING:\nThis will remove ALL scanned data from your device.\n\n Do you want to delete the scans?", "Yes", "No");
            
            if (response)
            {
                button.Text = "Deleting";
                button.IsEnabled = false;
                // This call is not awaited, so the handler returns while deletion runs;
                // DeleteScans itself restores the button's text and enabled state once the delete
                // finishes.
                DeleteScans(button);
            }
        }

        async void DeleteScans(Button button)
        {
            var deleteCount = await ScanService.DeleteAllAsync();
            await DisplayAlert("Delete Complete", deleteCount + " scans deleted", "Ok");
            button.Text = "Delete Scans";
            button.IsEnabled = true;
        }

    }
}
