/*
 * Supplies the choice lists for the smile popup: option types, price types with localized labels
 * and expiry dates. The update methods run synchronously on the UI thread through the dispatcher
 * and ignore any exception.
 */
using OptionSkew.Enums;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;

namespace OptionSkew.ViewModels
{
    public class SmilePopupViewModel
    {
        public ObservableCollection<KeyValuePair<string,OptionType>> OptionTypeList {get;}

        public ObservableCollection<KeyValuePair<string, PriceType>> PriceTypeList { get; }

        public ObservableCollection<string> ExpiryDateList { get; }

        public SmilePopupViewModel()
        {
            ExpiryDateList = new ObservableCollection<string>();

            // UpdateOptionTypeText depends on this order, with Call at index 1 and Put at index 2.
            OptionTypeList = new ObservableCollection<KeyValuePair<string, OptionType>>()
            {
                new KeyValuePair<string, OptionType>("OTM",OptionType.OTM),
                new KeyValuePair<string, OptionType>("Call",OptionType.Call),
                new KeyValuePair<string, OptionType>("Put",OptionType.Put)
            };
            // Price labels are localized once at construction; later language changes do not
            // update them.
            string label_Mid = OptionSkewModule.m_objLanguageSupport.GetString("OptionSkew.PriceType.Mid");
            string label_Bid = OptionSkewModule.m_objLanguageSupport.GetString("OptionSkew.PriceType.Bid");
            string label_Ask = OptionSkewModule.m_objLanguageSupport.GetString("OptionSkew.PriceType.Ask");

            PriceTypeList = new ObservableCollection<KeyValuePair<string, PriceType>>()
            {
                new KeyValuePair<string, PriceType>(label_Mid, PriceType.Mid),
                new KeyValuePair<string, PriceType>(label_Bid,PriceType.Bid),
                new KeyValuePair<string, PriceType>(label_Ask,PriceType.Ask)
            };
        }
        public void UpdateOptionTypeText(string call,string put)
        {
            // Invoke blocks the caller until the UI thread has applied the change. A collection
            // bound to the UI must be changed on that thread.
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    try
                    {
                        // Entries are replaced rather than edited because KeyValuePair is
                        // immutable. Replacing an item raises a replace notification for bound
                        // views.
                        OptionTypeList[1] = new KeyValuePair<string, OptionType>(call, OptionType.Call);
                        OptionTypeList[2] = new KeyValuePair<string, OptionType>(put, OptionType.Put);
                    }
                    catch
                    {
                    }
                })
            );
        }
        public void SetExpiryDateList(List<string> dates)
        {
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    try
                    {
                        // Clearing before adding makes the list mirror the given dates exactly,
                        // with no stale entries.
                        ExpiryDateList.Clear();
                        ExpiryDateList.AddRange(dates);
                    }
                    catch
                    {
                    }
                })
            );
        }
    }
}
