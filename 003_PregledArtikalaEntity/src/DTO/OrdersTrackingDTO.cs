/*
 * Plain data holder recording an OrderNumber with its DatePrinted and an IsPrinted flag.
 */
using System;

namespace PregledArtikala.Entity.DTO;

public class OrdersTrackingDTO
{
    public int Id { get; set; }
    public int OrderNumber { get; set; }
    public DateTime DatePrinted { get; set; }
    public bool IsPrinted { get; set; }
}
