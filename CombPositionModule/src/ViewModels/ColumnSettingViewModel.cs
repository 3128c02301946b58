/*
 * Holds one column's display name and checked state for a column-setting list, storing both in a
 * ColumnSettingData model that the properties read and write directly. Each setter raises a change
 * notification, by property name, only when the new value differs from the stored one.
 */
using CombPositionModule.Models;
using CombPositionModule.Views;
using I4Framework;
using CommonServiceLocator;
using Prism.Events;
using Prism.Regions;
using System.Data.OleDb;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Xsl;
using TCoreAPI;
using System.Security.Cryptography;
using System.Timers;

namespace CombPositionModule.ViewModels
{
    class ColumnSettingViewModel:ViewModelBase
    {
        private ColumnSettingData m_objModel = new ColumnSettingData();

        /// <summary>
        /// Writes straight to the model, so construction raises no change notifications.
        /// </summary>
        public ColumnSettingViewModel(string name, bool check)
        {
            m_objModel.Name = name;
            m_objModel.Check = check;
        }
        public string Name
        {
            get { return m_objModel.Name; }
            set
            {
                // Returning early on an equal value keeps bindings from getting redundant
                // notifications.
                if (m_objModel.Name == value)
                {
                    return;
                }
                m_objModel.Name = value;
                this.OnPropertyChanged("Name");
            }
        }

        public bool Check
        {
            get { return m_objModel.Check; }
            set
            {
                if (m_objModel.Check == value)
                {
                    return;
                }

                m_objModel.Check = value;
                this.OnPropertyChanged("Check");
            }
        }
    }
}
