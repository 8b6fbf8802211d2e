/*
 * Event arguments carrying one UniqueJob, set by the constructor and replaceable later.
 */
using System;
using Client.Mobile.Models;

namespace Client.Mobile.Views
{
    public class NestedListItemEventArgs : EventArgs
    {
        public NestedListItemEventArgs(UniqueJob item)
        {
            Item = item;
        }

        public UniqueJob Item { get; set; }
    }
}
