/*
 * Exposes the app's displayQualifiers flag for binding, writing each change straight through to
 * the app as well as to its own copy.
 */
namespace AttendeTrack.ViewModels
{
    public class OptionViewModel : BaseViewModel
    {
		
		App app;
        private bool _displayQualifiers;		

        public bool displayQualifiers
        {
            get { return _displayQualifiers; }
            set {app.displayQualifiers = value; SetProperty(ref _displayQualifiers, value); }
        }

        public OptionViewModel(App app)
        {
            this.app = app;
			_displayQualifiers = app.displayQualifiers;
        }

    }
}
