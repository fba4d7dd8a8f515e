// Stand-in for the receipt printer (not a device): writes each receipt as a text file, fitted to
// 32 characters for 58 mm paper and 48 for 80 mm, in a folder per printer name.
using System.Globalization;
using System.Text;
using PregledArtikala.Application.Interfaces.Printing;
using PregledArtikala.Entity.Models.Local;

namespace PregledArtikala.Host.Stubs
{
    public class TextReceiptPrinter(string receiptsFolder) : IReceiptPrinter
    {
        public async Task PrintAsync(string printerName, int paperWidthMm, int orderId, IEnumerable<LocalDbOrderDetails> items,
            decimal total, string headerText, string footerText, string itemsHeaderName, CancellationToken ct = default)
        {
            int width = paperWidthMm == 58 ? 32 : 48;
            var c = CultureInfo.InvariantCulture;
            var text = new StringBuilder();
            void Line(string s) => text.AppendLine(s.Length > width ? s[..width] : s);
            void Columns(string left, string right)
            {
                int room = Math.Max(0, width - right.Length - 1);
                Line((left.Length > room ? left[..room] : left.PadRight(room)) + " " + right);
            }

            Line(Center(headerText, width));
            Line($"#{orderId}  {DateTime.Now:dd.MM.yyyy HH:mm}");
            Line(new string('-', width));
            if (!string.IsNullOrEmpty(itemsHeaderName)) Line(itemsHeaderName);
            foreach (var item in items)
            {
                Columns($"{item.Kolicina} x {item.NazivArtikla} @ {item.PojedinacnaCena.ToString("N2", c)}", item.UkupnaCena.ToString("N2", c));
            }
            Line(new string('-', width));
            Columns("TOTAL", total.ToString("N2", c));
            Line(Center(footerText, width));

            var folder = Path.Combine(receiptsFolder, string.Concat(printerName.Split(Path.GetInvalidFileNameChars())));
            Directory.CreateDirectory(folder);
            await File.WriteAllTextAsync(Path.Combine(folder, $"receipt-{orderId}-{DateTime.Now:yyyyMMdd-HHmmss-fff}.txt"), text.ToString(), ct);
        }

        private static string Center(string s, int width) => (s ?? string.Empty).PadLeft((width + (s ?? string.Empty).Length) / 2);
    }
}
