using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolSearch.Views;
using System.Collections.ObjectModel;

namespace SymbolSearch.ViewModels
{
    /// <summary>
    /// The type-ahead search of SymbolSearchControl: the text typed in PART_SymbolTextBox is looked up
    /// page by page in the symbol info service, the results fill PART_SymbolList (PART_SymbolPageList
    /// shows the page numbers), the arrow keys move the selection and the page, and the selected symbol
    /// is shown in the box again once the search closes.
    /// </summary>
    public class SymbolSearchControlViewModel : BindableBase
    {
        private const int OnePageSymbolCount = 20;

        public ISymbolInfoService symbolInfoService = SymbolSearchModule.SymbolInfoService;

        public ObservableCollection<SymbolInfoBase> SymbolItemsSource { get; } = new ObservableCollection<SymbolInfoBase>();
        public ObservableCollection<int> PageList { get; } = new ObservableCollection<int>();

        public DelegateCommand PreviousSymbolCommand { get; }
        public DelegateCommand NextSymbolCommand { get; }
        public DelegateCommand PreviousPageCommand { get; }
        public DelegateCommand NextPageCommand { get; }

        private object _view;
        private string searchSymbol = string.Empty;
        private int currentPageIndex = 1;
        private int totalPageCount;
        private bool showingSymbol;

        public SymbolSearchControlViewModel()
        {
            PreviousSymbolCommand = new DelegateCommand(() => MoveSymbol(-1));
            NextSymbolCommand = new DelegateCommand(() => MoveSymbol(1));
            PreviousPageCommand = new DelegateCommand(() => MovePage(-1));
            NextPageCommand = new DelegateCommand(() => MovePage(1));
        }

        /// <summary>
        /// The view this model serves; setting it joins the text box and the result lists. Kept in an
        /// object field, and touched only by the small methods below, so the search itself runs without one.
        /// </summary>
        public SymbolSearchControl view
        {
            get { return (SymbolSearchControl)_view; }
            set
            {
                _view = value;
                value.PART_SymbolList.ItemsSource = SymbolItemsSource;
                value.PART_SymbolPageList.ItemsSource = PageList;
                value.PART_SymbolTextBox.TextChanged += (s, e) =>
                {
                    if (!showingSymbol)
                        SearchSymbol = value.PART_SymbolTextBox.Text;
                };
            }
        }

        private SymbolInfoBase _SelectedSymbolInfo;
        /// <summary>The chosen symbol. Choosing one closes the result list and shows the symbol in the box.</summary>
        public SymbolInfoBase SelectedSymbolInfo
        {
            get { return _SelectedSymbolInfo; }
            set
            {
                SetProperty(ref _SelectedSymbolInfo, value);
                IsOpen = false;
                ShowPreviousSymbol();
            }
        }

        private bool _IsOpen;
        public bool IsOpen
        {
            get { return _IsOpen; }
            set { SetProperty(ref _IsOpen, value); }
        }

        private bool _IsLock;
        public bool IsLock
        {
            get { return _IsLock; }
            set { SetProperty(ref _IsLock, value); }
        }

        private bool _LockBtnVisibility;
        public bool LockBtnVisibility
        {
            get { return _LockBtnVisibility; }
            set { SetProperty(ref _LockBtnVisibility, value); }
        }

        public int CurrentPageIndex
        {
            get { return currentPageIndex; }
        }

        /// <summary>The highlighted result, -1 when there is none.</summary>
        public int CurrentSymbolListIndex { get; private set; } = -1;

        /// <summary>A new text starts again at page 1; an empty text closes the list.</summary>
        public string SearchSymbol
        {
            get { return searchSymbol; }
            set
            {
                if (searchSymbol == value)
                    return;
                searchSymbol = value ?? string.Empty;
                currentPageIndex = 1;
                RaisePropertyChanged();
                DoSymbolLookup();
            }
        }

        /// <summary>Looks up the current page (the service counts pages from 0) and opens the list when it holds anything.</summary>
        public void DoSymbolLookup()
        {
            SymbolItemsSource.Clear();
            PageList.Clear();
            totalPageCount = 0;
            if (!string.IsNullOrEmpty(searchSymbol))
            {
                SymbolLookupStruct found = symbolInfoService.SymbolLookup(currentPageIndex - 1, OnePageSymbolCount, searchSymbol);
                foreach (SymbolInfoBase symbolInfo in found.SymbolList)
                    SymbolItemsSource.Add(symbolInfo);
                totalPageCount = (found.TotalCount + OnePageSymbolCount - 1) / OnePageSymbolCount;
                for (int page = 1; page <= totalPageCount; page++)
                    PageList.Add(page);
            }
            RaisePropertyChanged(nameof(CurrentPageIndex));
            IsOpen = SymbolItemsSource.Count > 0;
            CurrentSymbolListIndex = IsOpen ? 0 : -1;
            if (_view != null)
                SelectResult(IsOpen ? 0 : -1);
        }

        /// <summary>Shows the chosen symbol (or nothing) in the box without starting a search.</summary>
        public void ShowPreviousSymbol()
        {
            searchSymbol = SelectedSymbolInfo == null ? string.Empty : SelectedSymbolInfo.Symbol;
            if (_view != null)
                ShowText(searchSymbol);
        }

        private void ShowText(string text)
        {
            showingSymbol = true;
            view.PART_SymbolTextBox.Text = text;
            showingSymbol = false;
        }

        /// <summary>Up/Down: moves the highlighted result, wrapping at both ends.</summary>
        private void MoveSymbol(int step)
        {
            if (SymbolItemsSource.Count == 0)
                return;
            CurrentSymbolListIndex = (CurrentSymbolListIndex + step + SymbolItemsSource.Count) % SymbolItemsSource.Count;
            if (_view != null)
                SelectResult(CurrentSymbolListIndex);
        }

        private void SelectResult(int index)
        {
            view.PART_SymbolList.SelectedIndex = index;
            if (index >= 0)
                view.PART_SymbolList.ScrollIntoView(SymbolItemsSource[index]);
        }

        /// <summary>Left/Right: turns the page, wrapping from the last page to the first and back.</summary>
        private void MovePage(int step)
        {
            if (totalPageCount == 0)
                return;
            currentPageIndex += step;
            if (currentPageIndex > totalPageCount)
                currentPageIndex = 1;
            if (currentPageIndex < 1)
                currentPageIndex = totalPageCount;
            DoSymbolLookup();
        }
    }
}
