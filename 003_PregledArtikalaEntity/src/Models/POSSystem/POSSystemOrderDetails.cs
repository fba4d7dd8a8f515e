/*
 * Plain data holder for one order line linking ArtikalId to RacunId, with decimal Kolicina and
 * Cena and a StornoUserID.
 */
namespace PregledArtikala.Entity.Models.POSSystem;

public class POSSystemOrderDetails
{
    public int Id { get; set; }
    public int StavkaId { get; set; }
    public int ArtikalId { get; set; }
    public decimal Kolicina { get; set; }
    public decimal Cena { get; set; }
    public int RacunId { get; set; }
    public int StornoUserID { get; set; }
    
}
