/*
 * Plain data holder for one line of a locally stored order, whose UkupnaCena is set directly
 * rather than derived from Kolicina and PojedinacnaCena.
 */
using System;

namespace PregledArtikala.Entity.Models.Local;

public class LocalDbOrderDetails
{
    public string NazivArtikla { get; set; } = "Novi artikal";
    public int Kolicina { get; set; }       // int umesto decimal
    public decimal PojedinacnaCena { get; set; }
    public DateTime Datum { get; set; }    // tačno DateTime, ne string
    public int RacunId { get; set; }
    public string WaiterName { get; set; } = string.Empty;
    public string FooterText { get; set; } = string.Empty;
    public int Modifier { get; set; }
    public decimal UkupnaCena { get; set; }
}
