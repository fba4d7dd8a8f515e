/*
 * Plain data holder for a user row with Id, UserID, Username, Password and an integer Level.
 */
namespace PregledArtikala.Entity.Models.POSSystem;

public class POSSystemWaiters
{
    public int Id { get; set; }
    public int UserID { get; set; }
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public int Level { get; set; }
}
