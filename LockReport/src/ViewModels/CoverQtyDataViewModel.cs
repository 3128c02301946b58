/*
 * Row view model for the cover-quantity grid. It wraps a CoverQtyData model and exposes each field
 * as a property that writes through to the model and raises PropertyChanged only when the value
 * changes. The constructor fills the fields from its arguments and derives ProductName and Product
 * from Symbol through Util. A string indexer reads or writes any public property by name through
 * reflection. Each quantity is kept both as an int and as a display string, and the view skips its
 * limit check when the display string is "-".
 */
using LockReport.Model;
using TCoreAPI;

namespace LockReport.ViewModels
{
    public class CoverQtyDataViewModel : ViewModelBase
    {
        /// <summary>
        /// propertyName must exactly match a public property of this class. An unknown name makes
        /// GetProperty return null, so the access throws NullReferenceException. A value of the
        /// wrong type makes SetValue throw.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                return typeof(CoverQtyDataViewModel).GetProperty(propertyName).GetValue(this, null);
            }
            set
            {
                typeof(CoverQtyDataViewModel).GetProperty(propertyName).SetValue(this, value, null);
            }
        }

        /// <summary>
        /// 列介面顯示模型
        /// </summary>
        CoverQtyData m_objModel = new CoverQtyData();

        /// <summary>
        /// Every assignment goes through a property setter, so each one raises PropertyChanged
        /// during construction.
        /// </summary>
        public CoverQtyDataViewModel(string brokerAcc, string showAccount, string symbol, 
            int enableCoverQty,int enableStk, string enableCoverQtyString, string enableStkString)
        {
            BrokerAccount = brokerAcc;
            ShowAccount = showAccount;
            Symbol = symbol;
            EnableCoverQty = enableCoverQty;
            EnableStk = enableStk;
            EnableCoverQtyString = enableCoverQtyString;
            EnableStkString = enableStkString;
            // These two lines read Symbol, so Symbol must be assigned before them.
            ProductName = Util.GetSymbolName(Symbol);
            Product = Util.GetProductShowName(Symbol);
        }

        /// <summary>
        /// 列显示名称
        /// </summary>
        public string RowTitle
        {
            get
            {
                return m_objModel.RowTitle;
            }

            set
            {
                // Returning early on an equal value avoids sending a redundant change notification
                // to bound cells. Every setter below follows the same pattern.
                if (m_objModel.RowTitle == value)
                    return;
                m_objModel.RowTitle = value;
                OnPropertyChanged("RowTitle");
            }
        }

        /// <summary>
        /// 券商账号信息
        /// </summary>
        public string BrokerAccount
        {
            get
            {
                return m_objModel.BrokerAccount;
            }

            set
            {
                if (m_objModel.BrokerAccount == value)
                    return;
                m_objModel.BrokerAccount = value;
                OnPropertyChanged("BrokerAccount");
            }
        }

        /// <summary>
        /// 合约号
        /// </summary>
        public string Symbol
        {
            get
            {
                return m_objModel.Symbol;
            }

            set
            {
                if (m_objModel.Symbol == value)
                    return;
                m_objModel.Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        /// <summary>
        /// 可锁定备兑量
        /// </summary>
        public int EnableCoverQty
        {
            get
            {
                // The view refuses an unlock quantity larger than this value unless
                // EnableCoverQtyString is "-".
                return m_objModel.EnableCoverQty;
            }

            set
            {
                if (m_objModel.EnableCoverQty == value)
                    return;
                m_objModel.EnableCoverQty = value;
                OnPropertyChanged("EnableCoverQty");
            }
        }

        /// <summary>
        /// 可锁定备兑量字串
        /// </summary>
        public string EnableCoverQtyString
        {
            get
            {
                return m_objModel.EnableCoverQtyString;
            }

            set
            {
                if (m_objModel.EnableCoverQtyString == value)
                    return;
                m_objModel.EnableCoverQtyString = value;
                OnPropertyChanged("EnableCoverQtyString");
            }
        }

        /// <summary>
        /// 可锁定证券数量
        /// </summary>
        public int EnableStk
        {
            get
            {
                // The view refuses a lock quantity larger than this value unless EnableStkString
                // is "-".
                return m_objModel.EnableStk;
            }

            set
            {
                if (m_objModel.EnableStk == value)
                    return;
                m_objModel.EnableStk = value;
                OnPropertyChanged("EnableStk");
            }
        }

        /// <summary>
        /// 可锁定证券数量字串
        /// </summary>
        public string EnableStkString
        {
            get
            {
                return m_objModel.EnableStkString;
            }

            set
            {
                if (m_objModel.EnableStkString == value)
                    return;
                m_objModel.EnableStkString = value;
                OnPropertyChanged("EnableStkString");
            }
        }

        /// <summary>
        /// 账号名稱
        /// </summary>
        public string ShowAccount
        {
            get
            {
                return m_objModel.ShowAccount;
            }

            set
            {
                if (m_objModel.ShowAccount == value)
                    return;
                m_objModel.ShowAccount = value;
                OnPropertyChanged("ShowAccount");
            }
        }

        /// <summary>
        /// 合约名称
        /// </summary>
        public string ProductName
        {
            get
            {
                return m_objModel.ProductName;
            }

            set
            {
                if (m_objModel.ProductName == value)
                    return;
                m_objModel.ProductName = value;
                OnPropertyChanged("ProductName");
            }
        }

        /// <summary>
        /// 商品名
        /// </summary>
        public string Product
        {
            get
            {
                return m_objModel.Product;
            }

            set
            {
                if (m_objModel.Product == value)
                    return;
                m_objModel.Product = value;
                OnPropertyChanged("Product");
            }
        }

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // The class tag is added after the module's own prefix, giving
            // "[LockReportModule][<hash>][CoverQtyDataViewModel]msg".
            LockReportModule.WriteLog("[" + nameof(CoverQtyDataViewModel) + "]" + strMsg, bIsException);
        }
    }
}
