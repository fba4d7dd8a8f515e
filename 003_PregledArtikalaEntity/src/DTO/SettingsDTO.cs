/*
 * Plain data holder for print settings: PrinterName, an integer PaperWidthMm, and header, footer
 * and items-header texts that default to empty.
 */
namespace PregledArtikala.Entity.DTO;

public class SettingsDTO
{
    public int Id { get; set; }
    public string PrinterName { get; set; } = string.Empty;
    public int PaperWidthMm { get; set; }
    public string FooterText { get; set; } = string.Empty;
    public string HeaderText { get; set; } = string.Empty;
    public string ItemsHeaderName { get; set; } = string.Empty;
}
