/*
 * Saves the entered key to the app and attempts a login; known refusal replies or connection
 * errors show an alert and re-enable the button. On success it loads qualifiers and the event,
 * then replaces itself with the home screen.
 */
using System;
using AttendeTrack.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AttendeTrack.Views
{
    public partial class Login : ContentPage
    {

        LoginViewModel viewModel;

		
        public Login()
        {
            InitializeComponent();

            Title = "Log into Attend-eTrack";

            BindingContext = viewModel = new LoginViewModel((App)Application.Current);
        }

        void Handle_Clicked(object sender, System.EventArgs e)
		{

            Button button = (Button)sender;
            // Disabled against repeated taps; every failure path below turns it back on.
            button.IsEnabled = false;
            // Copied before login because AppLoginAsync sends app.licenseKey.
            viewModel.updateLicenseKey();
            login(button);
		}

        async void login(Button button)
        {
            // Perform login with priviLinService
            var app = (App)Application.Current;

            string authToken;
            try
            {
                authToken = await app.priviLinService.AppLoginAsync();
            }
            catch (Exception e)
            {
                Console.Write(e);
                await DisplayAlert("Unable to connect to server", "The was an issue trying to connect to the server.", "Ok");
                button.IsEnabled = true;
                return;
            }

            // The server answers some refusals with a plain word in place of a token.
            if (authToken.Equals("AppNotEnabled"))
            {
                await DisplayAlert("Invalid License Key", "The license key entered is invalid.", "Ok");
                button.IsEnabled = true;
                return;
            }

            if (authToken.Equals("ToManyDevices"))
            {
                await DisplayAlert("To many devices", "You have exceeded the number of devices that can log in with this key.", "Ok");
                button.IsEnabled = true;
                return;
            }

            // Load event info

            try
            {
                // Awaited, so its errors reach the catch below.
                await app.priviLinService.LoadQualifiers();

                var tradeshowEvent = await app.priviLinService.loadEventInfoAsync();

                // Pushing first and then removing this page leaves the home screen with no login
                // page beneath it.
                await Navigation.PushAsync(new HomeScreen(tradeshowEvent));
                Navigation.RemovePage(this);
            }
            catch
            {
                // A failure while loading qualifiers, loading the event or navigating all lands
                // here with the same message.
                await DisplayAlert("Unable to connect to server", "Unable to load your event. Please log in again.", "Ok");
                button.IsEnabled = true;
            }
        }
    }
}
