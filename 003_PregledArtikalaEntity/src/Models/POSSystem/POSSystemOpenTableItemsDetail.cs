/*
 * Describes one item on an open table, with decimal Kolicina and Cena plus Stornirano, Grupa,
 * modifier and reference fields, and adds two read-only computed properties.
 */
using System;

namespace PregledArtikala.Entity.Models.POSSystem;

public class POSSystemOpenTableItemsDetail
{

    public int StavkaId { get; set; }
    public int ArtikalID { get; set; }
    public int PorudzbinaID { get; set; }
    public DateTime DatumNarudzbine { get; set; }
    public decimal Kolicina { get; set; }
    public decimal Cena { get; set; }
    public int Stornirano { get; set; }
    public int Grupa { get; set; }
    public int Modifier { get; set; }
    public string ModifikatorSlobodan { get; set; } = string.Empty;
    public int? RazdvajanjeStavkaReferenceID { get; set; }
    public string NazivArtikla { get; set; } = string.Empty;
    public string WaiterName { get; set; } = string.Empty;
    /// <summary>
    /// Returns ModifikatorSlobodan when it holds any non-whitespace text, otherwise NazivArtikla,
    /// so null, empty or all-space text counts as absent.
    /// </summary>
    public string ModifikatorPrikaz
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(ModifikatorSlobodan))
                return ModifikatorSlobodan;
            return NazivArtikla;
        }
    }
    /// <summary>
    /// Recomputed on every read and never stored, for example 1.5 × 240.00 gives 360.000.
    /// </summary>
    public decimal UkupnaCena => Kolicina * Cena; //Na klijentu
}
