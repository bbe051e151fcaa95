/*
 * Home page for one trade show event. It builds a view model from the event, binds the page to it,
 * refreshes the scan count whenever the page appears, and sends button taps to scanning, syncing
 * or options. A sync disables its button, awaits the app's priviLinService, reports the result,
 * then restores the button even when the sync fails.
 */
using System;
using Xamarin.Forms;
using AttendeTrack.Models;
using AttendeTrack.ViewModels;

namespace AttendeTrack.Views
{
	public partial class HomeScreen : ContentPage
	{
        private HomeScreenViewModel viewModel;

		public HomeScreen(TradeShowEvent tradeShowEvent)
		{
			// The same instance is kept in the field, so the handlers and OnAppearing act on the
			// object the page binds to.
			BindingContext = viewModel = new HomeScreenViewModel(tradeShowEvent);

			InitializeComponent();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.UpdateScanCount();
            // Options_Clicked clears this flag before opening OptionPage, so coming back to this
            // page turns it on again.
            viewModel.optionEnabled = true;
        }

        void Scan_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ScanScreen(viewModel.isSession));
        }

        void Sync_Clicked(object sender, EventArgs e)
        {
			Button button = sender as Button;

			// With no scans, the user gets an alert and the button is left as it was.
			if (viewModel.scans == 0)
			{
				DisplayAlert("Scan Sync", "No scan to be synced.", "Ok");
				return;
			}

			button.Text = "SYNCING";
            button.IsEnabled = false;

			// syncScans is async void, so this handler returns at once and the button stays
			// disabled until the sync finishes.
			syncScans(button);
        }

        async void syncScans(Button button)
        {
            try
            {
                App app = Application.Current as App;
                int scans = await app.priviLinService.syncScansAsync();

                await DisplayAlert("Sync Complete", "" + scans + " scans synced with tracking-server.example", "Ok");
                viewModel.UpdateScanCount();
            }
            catch (Exception error)
            {
                Console.WriteLine(error);
                await DisplayAlert("Sync Issue", "Unable to sync scans. Try again later.", "Ok");
            }

            // This runs after both the success path and the catch path.
            button.IsEnabled = true;
            button.Text = "SYNC";
		}

        void Options_Clicked(object sender, EventArgs e)
        {
            viewModel.optionEnabled = false;
            Navigation.PushAsync(new OptionPage());
        }
    }
}
