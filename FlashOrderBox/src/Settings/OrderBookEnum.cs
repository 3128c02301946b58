/*
 * Lists four order-book choices, LOCAL, CONTRA, CUSTOMERS and ALL, each tagged with a Description
 * attribute that holds a string key rather than literal display text.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using TCoreAPI;

namespace FlashOrderBox.Settings
{
    public enum OrderBookEnum
    {
        [Description("FastOrderBox.k005")]
        LOCAL,

        [Description("FastOrderBox.k006")]
        CONTRA,

        [Description("FastOrderBox.k007")]
        CUSTOMERS,

        [Description("FastOrderBox.k008")]
        ALL,
    }
}
