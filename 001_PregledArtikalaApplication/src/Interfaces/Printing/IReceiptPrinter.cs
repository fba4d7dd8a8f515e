/*
 * Contract for printing an order receipt from a printer name, a paper width in millimetres, the
 * order id, local order lines, a total, and header, footer and items-heading texts, with
 * cancellation.
 */
using PregledArtikala.Entity.Models.Local;

namespace PregledArtikala.Application.Interfaces.Printing
{
    public interface IReceiptPrinter
    {
        Task PrintAsync(
            string printerName,
            int paperWidthMm,
            int orderId,
            IEnumerable<LocalDbOrderDetails> items,
            decimal total,
            string headerText,
            string footerText,
            string itemsHeaderName,
            CancellationToken ct = default
        );
    }
}
