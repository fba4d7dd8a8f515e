/*
 * Loads the full article list once into a private cache, then fills the bound Artikli collection
 * from it, filtered by name whenever SearchText changes. The filtered result is handed to the UI
 * synchronization context captured in the constructor, so collection changes run there. A separate
 * receipt collection is built by add, remove and clear commands. Each of these commands
 * recalculates ReceiptTotal as the sum of the line totals.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using PregledArtikala.Application.Repositories.MainDb;
using PregledArtikala.Application.DTOModels;
using PregledArtikala.Application.ViewModels.Base;
using PregledArtikala.Entity.DTO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PregledArtikala.Application.ViewModels;

public partial class ItemsScreenViewModel : ViewModelBase
{
    private readonly ILocalArticlesQueriesRepository _articlesRepository;
    private readonly ILogger<ItemsScreenViewModel> _logger;
    /// <summary>
    /// Captured at construction. If the view model is created where no context is set, this is
    /// null, and FilterArticles never updates Artikli.
    /// </summary>
    private readonly SynchronizationContext? _uiContext;

    /// <summary>
    /// Unfiltered cache that FilterArticles reads. It is replaced as a whole on each load rather
    /// than mutated.
    /// </summary>
    private List<ArticleSummaryDTO> _allArticles = new();

    public ItemsScreenViewModel(
        ILocalArticlesQueriesRepository articlesRepository,
        ILogger<ItemsScreenViewModel> logger)
    {
        _articlesRepository = articlesRepository;
        _logger = logger;
        _uiContext = SynchronizationContext.Current;

        // Started without awaiting. LoadArtikliAsync catches and logs its own exceptions, so
        // failures only show up in the log.
        _ = LoadArtikliAsync();
    }

    // === PARTIAL ON CHANGED ===
    partial void OnSearchTextChanged(string value)
    {
        // Hook generated from the [ObservableProperty] field _searchText, called on every change
        // of SearchText.
        FilterArticles(value);
    }

    private void FilterArticles(string? query)
    {
        // A blank or whitespace query yields the cached list itself. Any other query yields a new
        // list of articles whose Naziv contains it, ignoring case, so "mlek" matches "Mleko".
        var filtered = string.IsNullOrWhiteSpace(query)
            ? _allArticles
            : _allArticles
                .Where(a => a.Naziv.Contains(query, StringComparison.OrdinalIgnoreCase))
                .ToList();

        // Clearing and refilling happen inside one posted callback, so the UI thread sees both
        // steps together.
        _uiContext?.Post(_ =>
        {
            Artikli.Clear();
            foreach (var g in filtered)
                Artikli.Add(g);
        }, null);
    }



    // === UI item lista ===
    public ObservableCollection<ArticleSummaryDTO> Artikli { get; } = new();

    // ---------------------------------------------------------
    // LOAD ARTICLES
    // ---------------------------------------------------------
    [RelayCommand]
    public async Task LoadArtikliAsync()
    {
        try
        {
            IsBusy = true;

            await Task.Delay(400);

            // Samo jedan DB hit
            var items = await _articlesRepository.GetAllArticlesAsync(CancellationToken.None);

            // Kompletan _allArticles bez podele
            _allArticles = await Task.Run(() => items.ToList());

            // Fill UI jednom (bez slow copy)
            FilterArticles(SearchText);

            await Task.Delay(300);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[ARTICLES] Failed to load articles");
        }
        finally
        {
            // Cleared on success and failure alike, so the busy state cannot remain set after an
            // exception.
            IsBusy = false;
        }
    }

    // ---------------------------------------------------------
    // DODAVANJE ARTIKLA NA RAČUN
    // ---------------------------------------------------------
    public ObservableCollection<ReceiptItem> ReceiptItems { get; } = new();

    [RelayCommand]
    private void AddToReceipt(ArticleSummaryDTO article)
    {
        if (article == null) return;

        // Lines are keyed by ArticleId, so adding the same article twice raises its quantity to 2
        // instead of adding a second line.
        var existing = ReceiptItems.FirstOrDefault(x => x.ArticleId == article.ArticleId);

        if (existing != null)
        {
            existing.Kolicina++;
        }
        else
        {
            ReceiptItems.Add(new ReceiptItem
            {
                ArticleId = article.ArticleId,
                Naziv = article.Naziv,
                Cena = article.Cena,
                Kolicina = 1
            });
        }

        CalculateTotal();
    }


    [RelayCommand]
    private void RemoveFromReceipt(ReceiptItem item)
    {
        if (item == null) return;

        // A line with quantity 3 drops to 2. A line with quantity 1 is removed entirely.
        if (item.Kolicina > 1)
            item.Kolicina--;
        else
            ReceiptItems.Remove(item);

        CalculateTotal();
    }


    [RelayCommand]
    private void ClearReceipt()
    {
        ReceiptItems.Clear();

        CalculateTotal();
    }

    [ObservableProperty]
    private decimal receiptTotal;

    private void CalculateTotal()
    {
        // The total is rebuilt from every line's UkupnaCena, not adjusted incrementally, so it
        // matches ReceiptItems after any change made through these commands.
        ReceiptTotal = ReceiptItems.Sum(x => x.UkupnaCena);
    }


    // ---------------------------------------------------------
    // DISPOSE
    // ---------------------------------------------------------
    public override void Dispose()
    {
        base.Dispose();
    }

    [ObservableProperty]
    private string _searchText = string.Empty;
}
