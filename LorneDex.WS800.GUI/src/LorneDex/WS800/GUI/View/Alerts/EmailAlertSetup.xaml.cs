namespace LorneDex.WS800.GUI.View.Alerts
{
	using System.Windows;
	using LorneDex.WS800.GUI.ViewModel.Alerts;

	/// <summary>
	///     Interaction logic for EmailAlertSetup.xaml
	/// </summary>
	public partial class EmailAlertSetup : Window
	{
		/// <summary>
		/// The view model gets the window when it is loaded. PasswordBox.Password cannot be bound,
		/// so it is copied from EmailPassword on load and back on every change.
		/// </summary>
		public EmailAlertSetup()
		{
			this.InitializeComponent();
			this.Loaded += (s, e) => (this.DataContext as EmailAlertSetupVM)?.WindowLoaded.Execute(this);
			this.Loaded += (s, e) => this.passwordBox.Password = (this.DataContext as EmailAlertSetupVM)?.EmailPassword ?? "";
			this.passwordBox.PasswordChanged += (s, e) => { if (this.DataContext is EmailAlertSetupVM vm) vm.EmailPassword = this.passwordBox.Password; };
		}
	}
}
