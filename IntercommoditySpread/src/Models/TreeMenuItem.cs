/*
 * A node of a bindable tree menu, with a parent link and a child collection. ChildList is not
 * created here and starts null. Only IsUnfold and IsVisible raise change notifications.
 */
using System.Collections.ObjectModel;
using Prism.Mvvm;

namespace IntercommoditySpread.Models
{
    internal class TreeMenuItem : BindableBase
    {
        /// <summary>
        /// 点击合约之后，完全打开其他的Item
        /// </summary>
        public ObservableCollection<TreeMenuItem> ChildList { get; set; }
        
        public TreeMenuItem Parent { get; set; }
        public bool IsHeader { get; set; }
        public string Content { get; set; }
        public string Value { get; set; }

        private bool _isUnfold;

        public bool IsUnfold
        {
            get => _isUnfold;
            set => SetProperty(ref _isUnfold, value);
        }

        private bool _isVisible;

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public TreeMenuItem()
        {
            // Nodes start visible. Hidden nodes must be set to false explicitly.
            IsVisible = true;
        }
    }
}
