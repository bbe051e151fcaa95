/*
 * Edits the license key for the login page: it starts from app.licenseKey and is copied back only
 * when updateLicenseKey is called, so typing alone changes nothing.
 */
namespace AttendeTrack.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {

        private string _authKey;


        public string authKey
        {
            get { return _authKey; }
            set { SetProperty(ref _authKey, value); }
        }

        public string deviceId
        {
            get { return app.deviceId; }
        }


        App app;

        public LoginViewModel(App app)
        {
            this.app = app;
            _authKey = app.licenseKey;
        }

        public void updateLicenseKey()
        {
            app.licenseKey = authKey;
        }
    }
}
