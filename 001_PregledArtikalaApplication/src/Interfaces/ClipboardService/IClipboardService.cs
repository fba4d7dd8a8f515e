/*
 * Abstraction that lets callers put a text string onto the clipboard.
 */
namespace PregledArtikala.Application.Interfaces.ClipboardService
{
    public interface IClipboardService
    {
        void SetText(string text);
    }
}
