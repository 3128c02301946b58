/*
 * Code-behind for a filter panel that forwards button clicks to the parent portfolio view. The
 * parent must be supplied through SetParentView first; until then every open handler does nothing.
 * The view model is read from DataContext once, in the constructor. It is disposed when the
 * control unloads and is no longer inside any window.
 */
using PositionAnalyzerPortfolio.DataStruct;
using PositionAnalyzerPortfolio.Model;
using PositionAnalyzerPortfolio.ViewModels;
using Puzzle.Predefine.Domains;
using System.Windows;
using System.Windows.Controls;

namespace PositionAnalyzerPortfolio.Views
{
	/// <summary>
	/// PositionsFilterView.xaml 的互動邏輯
	/// </summary>
	public partial class PositionsFilterView : UserControl
	{
		private readonly PositionsFilterViewModel? _viewModel;
		private PositionAnalyzerPortfolioView? _parentView;

		public PositionsFilterView()
		{
			InitializeComponent();
			// If DataContext is assigned after construction, this field stays null.
			_viewModel = this.DataContext as PositionsFilterViewModel;
		}

		public void SetParentView(PositionAnalyzerPortfolioView parentView)
		{
			_parentView = parentView;
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// 檢查是否已不在任何 Window 中
			if (Window.GetWindow(this) == null)
			{
				// 執行清理工作
				_viewModel?.Dispose();
			}
		}

		private void Open_ProductSelector(object sender, RoutedEventArgs e)
		{
			_parentView?.ShowProductSelector();
		}

		private void Open_OptionsMatrix2(object sender, RoutedEventArgs e)
		{
			_parentView?.OpenOptionMatrix();
		}


		private void Open_OptionsMatrix(object sender, RoutedEventArgs e)
		{
			if (_parentView == null)
				return;
			// A click from a VolShocksFiltersModel row opens the matrix for that row's symbol and
			// its second parameter. Any other sender falls back to the first class type entry and
			// its HOT value. If that list is empty, nothing opens.
			if (sender is FrameworkElement element)//由VolShocksFiltersModel跳轉
			{
				if (element.DataContext is VolShocksFiltersModel model)
				{
					var info = _viewModel!.GetSymbolParameter(model);
					_parentView.OpenOptionMatrix(info.Item1, info.Item2);//sender跳轉
					return;
				}
			}
			if (_viewModel!.ClassTypeInfoList.Count > 0)
				_parentView.OpenOptionMatrix(_viewModel.ClassTypeInfoList[0], _viewModel.ClassTypeInfoList[0].HOT);
		}
	}
}
