/*
 * Plain data holder for an article row with Id, ArtikalId, decimal Cena1 and NazivArtikla
 * defaulting to "Novi artikal".
 */
namespace PregledArtikala.Entity.Models.POSSystem;

public class POSSystemArticles
{
    public int Id { get; set; }
    public string NazivArtikla { get; set; }  = "Novi artikal";
    public int ArtikalId { get; set; }
    public decimal Cena1 { get; set; }
}
