/*
 * Plain data holder for an article's Naziv, ArticleId, decimal Cena and LastSyncTime.
 */
using System;

namespace PregledArtikala.Entity.DTO;

public class ArticleSummaryDTO
{
    public string Naziv { get; set; }  = string.Empty;
    public int ArticleId { get; set; }
    public decimal Cena { get; set; }
    public DateTime LastSyncTime { get; set; }
}
