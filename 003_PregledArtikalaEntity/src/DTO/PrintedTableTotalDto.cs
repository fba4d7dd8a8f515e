/*
 * Plain data holder pairing a WaiterName and LastPrinted time with order counts and decimal totals
 * for today and yesterday.
 */
using System;

namespace PregledArtikala.Entity.DTO;

public class PrintedTableTotalDto
{
    public DateTime LastPrinted { get; set; }
    public string WaiterName { get; set; } = string.Empty;
    public int TodayOrdersCount { get; set; }
    public decimal TodayTotalAmount { get; set; }
    public int YesterdayOrdersCount { get; set; }
    public decimal YesterdayTotalAmount { get; set; }
}
