using CommunityToolkit.Mvvm.ComponentModel;

namespace PregledArtikala.Application.DTOModels
{
    /// <summary>
    /// One line of the receipt built on the articles screen.
    /// </summary>
    public partial class ReceiptItem : ObservableObject
    {
        public int ArticleId { get; set; }
        public string Naziv { get; set; } = string.Empty;
        public decimal Cena { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(UkupnaCena))]
        private int _kolicina;

        public decimal UkupnaCena => Cena * Kolicina;
    }
}
