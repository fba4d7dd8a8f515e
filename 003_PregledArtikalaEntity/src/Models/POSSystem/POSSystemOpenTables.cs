/*
 * Plain data holder for one open table: TableID, Region, TableName, a decimal TableTotal, the
 * waiter's id and name, and GroupCount.
 */
namespace PregledArtikala.Entity.Models.POSSystem;

public class POSSystemOpenTables
{
    public int TableID { get; set; }
    public string Region { get; set; } = string.Empty;
    public string TableName { get; set; } = string.Empty;
    public decimal TableTotal { get; set; }
    public int WaiterId { get; set; }
    public string WaiterName { get; set; } = string.Empty;
    public int GroupCount { get; set; }
}
