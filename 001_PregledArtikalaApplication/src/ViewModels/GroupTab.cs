/*
 * Wraps the detail rows belonging to one group number so they can be shown as a tab, copying them
 * into an observable collection and exposing a total over the rows whose Stornirano is 0.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PregledArtikala.Entity.Models.POSSystem;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PregledArtikala.Application.ViewModels
{
    public class GroupTab : ObservableObject
    {
        public int Grupa { get; }
        public string Header { get; }

        public ObservableCollection<POSSystemOpenTableItemsDetail> Items { get; }

        /// <summary>
        /// Computed on each read and not raised as a change notification here; for example, rows
        /// (Kolicina 2, Cena 3.50, Stornirano 0) and (1, 10, Stornirano 1) give 7.00.
        /// </summary>
        public decimal GroupTotal =>
            Items
                .Where(i => i.Stornirano == 0)
                .Sum(i => i.Kolicina * i.Cena);

        public GroupTab(int grupa, IEnumerable<POSSystemOpenTableItemsDetail> items)
        {
            Grupa = grupa;
            Header = $"Group {grupa}";
            Items = new ObservableCollection<POSSystemOpenTableItemsDetail>(items);
        }
    }
}
