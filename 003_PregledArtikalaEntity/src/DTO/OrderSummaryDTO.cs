/*
 * Plain data holder summarizing one order: RacunId, TipRacunaID, Datum, a decimal UkupnaCena and
 * an IsPrinted flag.
 */
using System;

namespace PregledArtikala.Entity.DTO;

public class OrderSummaryDTO
{
    public int RacunId { get; set; }
    public int TipRacunaID { get; set; }
    public DateTime Datum { get; set; }
    public decimal UkupnaCena { get; set; }
    public bool IsPrinted { get; set; }
}
