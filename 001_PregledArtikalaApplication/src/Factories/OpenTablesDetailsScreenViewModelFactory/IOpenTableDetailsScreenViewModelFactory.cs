/*
 * Contract for building the details view model of one open table, identified by its id, its name
 * and its waiter's id.
 */
using PregledArtikala.Application.ViewModels;

namespace PregledArtikala.Application.Factories.OpenTablesDetailsScreenViewModelFactory
{
    public interface IOpenTableDetailsScreenViewModelFactory
    {
        OpenTablesDetailsScreenViewModel CreateOpenTablesDetailsScreenViewModel(int tableId, string tableName, int tableWaiterId);
    }
}
