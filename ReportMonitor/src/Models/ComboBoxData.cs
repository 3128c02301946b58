/*
 * Pairs a combo box item's display text with a separate tag string.
 */
using ReportMonitor.ViewModels;
using System;
using Predefine;

namespace ReportMonitor.Models
{
    public class ComboBoxData
    {
        public string ComboBoxItem;
        public string Tag;
    }
}
