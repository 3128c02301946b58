/*
 * Identifies one chart line by its chart name, line name and interval type.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Windows;
using M2UIControl.Enums;
using M2UIControl.Models;

namespace QuikVol.Models
{
  public class ChartLineInfo
  {
    public string ChartName { get; set; }
    public string LineName { get; set; }
    public IntervalType IntervalType { get; set; }
  }
}
