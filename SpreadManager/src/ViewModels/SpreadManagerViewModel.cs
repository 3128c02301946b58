/*
 * Holds the observable list of spread items for binding.
 */
using System.Collections.ObjectModel;
using Prism.Mvvm;

namespace SpreadManager.ViewModels
{
	public class SpreadManagerViewModel : BindableBase
	{
		public ObservableCollection<SpreadItem> spreadItems = new ObservableCollection<SpreadItem>();
	}
}
