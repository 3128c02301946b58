/*
 * Applies the same staging-then-publish scheme to position reports, keyed by ToPositionKey. Until
 * a call with isLast arrives, PositionList stays null and reports gather in the staging
 * collection; after that, adds and removals go straight to the bound list. ReportReset clears the
 * keys, unpublishes the list and starts a new staging collection.
 */
using Puzzle.Predefine.Interfaces.Services.Order;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AutoHedge
{
	public class PositionLists<T> : Prism.Mvvm.BindableBase where T : IPositionTemplate
	{
		private ObservableCollection<T> _positionListTemp = new ObservableCollection<T>();
		private Dictionary<string, T> _positionDict = new Dictionary<string, T>();
		private ObservableCollection<T> _positionList;
		public ObservableCollection<T> PositionList
		{
			get
			{
				return _positionList;
			}
			set
			{
				SetProperty(ref _positionList, value);
			}
		}

		public void ReportReset()
		{
			_positionDict.Clear();
			PositionList = null;
			// A new collection is needed because the old one may still be the instance a view
			// holds; reusing it would mix the next batch into it before publication.
			_positionListTemp = new ObservableCollection<T>();
		}

		public void Remove(T report, string reportId, bool isLast)
		{
			string dictkey = report.ToPositionKey();
			// A key that was never fed is ignored, but isLast below still publishes the list.
			if (_positionDict.ContainsKey(dictkey))
			{
				if (PositionList != null)
				{
					PositionList.Remove(_positionDict[dictkey]);
				}
				else
				{
					_positionListTemp.Remove(_positionDict[dictkey]);
				}
				_positionDict.Remove(dictkey);
			}

			if (isLast)
			{
				PositionList = _positionListTemp;
			}
		}

		public void Feed(T report, string reportId, bool isLast)
		{
			string dictkey = report.ToPositionKey();
			if (_positionDict.ContainsKey(dictkey))
			{
				// Updating in place keeps the first stored object, so a key never yields two rows.
				_positionDict[dictkey].update(report);
				if (isLast && PositionList == null)
				{
					PositionList = _positionListTemp;
				}
			}
			else
			{
				_positionDict.Add(dictkey, report);
				if (PositionList == null)
				{
					_positionListTemp.Insert(0, report);

					if (isLast)
					{
						PositionList = _positionListTemp;
					}
				}
				else
				{
					PositionList.Insert(0, report);
				}
			}
		}
	}
}
