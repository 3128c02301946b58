using VolCurveManager.Enums;
using VolCurveManager.Models;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// A settlement or user row of one expiry in the product grid. The user row is made with the
    /// widget's UniKey and is the editable one (its values are what Save stores).
    /// </summary>
    public class ProductDataViewModel : ProductBaseViewModel<ProductData>
    {
        public ProductDataViewModel()
        {
        }

        public ProductDataViewModel(int iUniKey)
        {
            UniKey = iUniKey;
            IsEditable = true;
        }

        public int UniKey { get; }

        public bool IsHeader
        {
            get => m_objModel.IsHeader;
            set { m_objModel.IsHeader = value; RaisePropertyChanged(); }
        }

        public bool IsShow
        {
            get => m_objModel.IsShow;
            set { m_objModel.IsShow = value; RaisePropertyChanged(); }
        }

        public bool IsEditable
        {
            get => m_objModel.IsEditable;
            set { m_objModel.IsEditable = value; RaisePropertyChanged(); }
        }

        public bool IsEdit
        {
            get => m_objModel.IsEdit;
            set { m_objModel.IsEdit = value; RaisePropertyChanged(); }
        }

        public bool IsSelected
        {
            get => m_objModel.IsSelected;
            set { m_objModel.IsSelected = value; RaisePropertyChanged(); }
        }

        public ChangedType QuoteChangedType
        {
            get => m_objModel.QuoteChangedType;
            set { m_objModel.QuoteChangedType = value; RaisePropertyChanged(); }
        }
    }
}
