/*
 * A bindable row model for a history report list, where selection, visibility and the strategy and
 * order identifiers raise change notifications through SetProperty. Setting IsSelected also asks
 * the owning view's parent to recompute its select-all state, so view must be assigned before
 * selection is changed.
 */
using Prism.Mvvm;
using StrategyMonitor.Views;
using System;
using System.Windows;

namespace StrategyMonitor.ViewModels
{
	public class HistoryReportItemViewModel : BindableBase
	{
		public HistoryReportItem view;

		private String _StrategyGuid = "";
		private String _OrderGuid = "";


		private bool _IsSelected;
		public bool IsSelected
		{
			get { return (_IsSelected); }
			set
			{
				SetProperty(ref _IsSelected, value);
				// Runs after every assignment, even one that leaves the value unchanged, so the
				// select-all state is always recomputed.
				view.parent.UpdateSelectAllStatus();
			}
		}

		private Visibility _IsVisible;
		public Visibility IsVisible
		{
			get { return (_IsVisible); }
			set
			{
				SetProperty(ref _IsVisible, value);
			}
		}

		public String StrategyGuid {
			get { return (_StrategyGuid); }
			set
			{
				SetProperty(ref _StrategyGuid, value);
			}
		}

		public String OrderGuid
		{
			get { return (_OrderGuid); }
			set
			{
				SetProperty(ref _OrderGuid, value);
			}
		}

	}
}
