/*
 * Holds hedge-pool reports for data binding, keyed by each report's pool key so that a repeated
 * report updates the stored object instead of adding a second row. Reports of a batch collect in a
 * staging collection, which becomes HedgePoolList when the call marked isLast arrives; afterwards
 * HedgePoolList is that same instance and takes changes directly.
 */
using Puzzle.Predefine.Interfaces.Services.Order;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AutoHedge
{
	public class HedgePoolLists<T> : Prism.Mvvm.BindableBase where T : IHedgePoolTemplate
	{
		private ObservableCollection<T> _hedgePoolListTemp = new ObservableCollection<T>();
		private Dictionary<string, T> _hedgePoolDict = new Dictionary<string, T>();
		private ObservableCollection<T> _hedgePoolList;
		public ObservableCollection<T> HedgePoolList
		{
			get
			{
				return _hedgePoolList;
			}
			set
			{
				SetProperty(ref _hedgePoolList, value);
			}
		}

		public void ReportReset()
		{
			_hedgePoolDict.Clear();
			HedgePoolList = null;
			_hedgePoolListTemp = new ObservableCollection<T>();
		}

		public void Remove(T report, string reportId, bool isLast)
		{
			string dictkey = report.ToPoolKey();
			if (_hedgePoolDict.ContainsKey(dictkey))
			{
				if (HedgePoolList != null)
				{
					HedgePoolList.Remove(_hedgePoolDict[dictkey]);
				}
				else
				{
					_hedgePoolListTemp.Remove(_hedgePoolDict[dictkey]);
				}
				_hedgePoolDict.Remove(dictkey);
			}

			if (isLast)
			{
				// Once published, HedgePoolList already is the staging instance, so this
				// assignment raises no change notice; before that, it lets a batch that ends in a
				// removal still be published.
				HedgePoolList = _hedgePoolListTemp;
			}
		}

		public void Feed(T hp, string hpID, bool isLast)
		{
			string dictkey = hp.ToPoolKey();
			if (_hedgePoolDict.ContainsKey(dictkey))
			{
				// The stored object copies the new report's values and stays in the list, so
				// bindings on that row remain attached; the passed object itself is not kept.
				_hedgePoolDict[dictkey].update(hp);
				if (isLast && HedgePoolList == null)
				{
					HedgePoolList = _hedgePoolListTemp;
				}
			}
			else
			{
				_hedgePoolDict.Add(dictkey, hp);
				if (HedgePoolList == null)
				{
					// New reports go to the top of the list.
					_hedgePoolListTemp.Insert(0, hp);

					if (isLast)
					{
						HedgePoolList = _hedgePoolListTemp;
					}
				}
				else
				{
					HedgePoolList.Insert(0, hp);
				}
			}
		}
	}
}
