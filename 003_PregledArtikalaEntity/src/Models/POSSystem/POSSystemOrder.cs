/*
 * Plain data holder for an order header: Id, RacunId, BrojRacuna, Datum, UserId with Username,
 * TipRacunaID and a decimal StornoPorudzbine.
 */
using System;

namespace PregledArtikala.Entity.Models.POSSystem;

public class POSSystemOrder
{
    public int Id { get; set; }
    public int RacunId { get; set; }
    public DateTime Datum { get; set; }
    public int BrojRacuna { get; set; }
    public int UserId { get; set; }
    public int TipRacunaID { get; set; }
    public decimal StornoPorudzbine { get; set; }
    public string Username { get; set; } = string.Empty;
}
