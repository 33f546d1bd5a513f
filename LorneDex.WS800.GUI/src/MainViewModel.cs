/*
 * Empty MVVM Light view model with no state or behavior of its own.
 */
namespace LorneDex.WS800.GUI.ViewModel
{
	using GalaSoft.MvvmLight;

	public class MainViewModel : ViewModelBase
	{
		public MainViewModel()
		{

		}
	}
}
