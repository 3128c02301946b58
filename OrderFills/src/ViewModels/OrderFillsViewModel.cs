/*
 * View model with no state; its empty Dispose runs when the view is disposed.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using System;
using System.Windows;

namespace OrderFills.ViewModels
{
    public class OrderFillsViewModel : BindableBase, IDisposable
    {
        public void Dispose()
        {

        }
    }
}
