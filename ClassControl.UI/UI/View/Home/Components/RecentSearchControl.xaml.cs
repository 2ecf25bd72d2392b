/*
 * Keeps a list of recent search terms, backed by the repository, in step with a set of removable
 * chips, and shows a separate set of suggestion chips. Every change to RecentSearches goes through
 * the CollectionChanged handler, which adds or removes the matching chip and then recomputes which
 * cards are visible. Public methods and chip actions write to the repository first and then change
 * the collection. Chip clicks, the clear button and the both-lists-empty state are reported to the
 * parent through events.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using Samsung.OneUI.WinUI.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ClassControl.Provider;
using ClassControl.Domain.Models;

namespace ClassControl.UI.View.Home.Components;
public sealed partial class RecentSearchControl : UserControl
{
    /// <summary>
    /// Taken from ServiceProvider when the control is built; add, remove, clear and load all go
    /// through it.
    /// </summary>
    private readonly IRepository _repository;

    /// <summary>
    /// The search terms themselves; ChipsItems is derived from it by the collection-changed
    /// handler, so code should change this collection, not the chips.
    /// </summary>
    public ObservableCollection<string> RecentSearches { get; }
    public ObservableCollection<ChipsItem> ChipsItems { get; }
    public ObservableCollection<string> SuggestedSearches { get; }
    public ObservableCollection<ChipsItem> SuggestedChipsItems { get; }

    // Events to communicate with parent window
    public event EventHandler<string>? SearchClicked;
    public event EventHandler<string>? SuggestedSearchClicked;
    public event EventHandler? ClearAllClicked;
    /// <summary>
    /// Raised by UpdateVisibility whenever both recent searches and suggestion chips are empty,
    /// which includes a first load that finds no stored searches.
    /// </summary>
    public event EventHandler? AllSearchesCleared;

    public RecentSearchControl()
    {
        InitializeComponent();

        // Initialize collections
        RecentSearches = new ObservableCollection<string>();
        ChipsItems = new ObservableCollection<ChipsItem>();
        SuggestedSearches = new ObservableCollection<string>();
        SuggestedChipsItems = new ObservableCollection<ChipsItem>();

        // Subscribed before any load so that even the first fill of RecentSearches builds chips.
        RecentSearches.CollectionChanged += RecentSearches_CollectionChanged;

        // Construction fails with InvalidOperationException when no repository is registered.
        _repository = ServiceProvider.Repository ?? throw new InvalidOperationException("Repository not available in ServiceProvider");
        // Loaded can fire again if the control is re-added to the visual tree, and each time the
        // list is reloaded from the repository.
        Loaded += RecentSearchControl_Loaded;
    }

    private void RecentSearchControl_Loaded(object sender, RoutedEventArgs e)
    {
        LoadRecentSearches();
    }

    private void RecentSearches_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // If the current thread has a dispatcher queue without access, the handling is queued onto
        // it; otherwise it runs inline on the calling thread.
        var dispatcher = DispatcherQueue.GetForCurrentThread();
        if (dispatcher != null && !dispatcher.HasThreadAccess)
        {
            dispatcher.TryEnqueue(() => HandleCollectionChange(e));
            return;
        }
        HandleCollectionChange(e);
    }

    private void HandleCollectionChange(NotifyCollectionChangedEventArgs e)
    {
        // Add and Remove update chips one term at a time; Reset, Replace and Move rebuild all
        // chips from RecentSearches.
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    foreach (string newSearch in e.NewItems)
                    {
                        AddChipForSearchTerm(newSearch);
                    }
                }
                break;

            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems != null)
                {
                    foreach (string removedSearch in e.OldItems)
                    {
                        RemoveChipForSearchTerm(removedSearch);
                    }
                }
                break;

            case NotifyCollectionChangedAction.Reset:
                UpdateChipsDisplay();
                break;

            default:
                UpdateChipsDisplay();
                break;
        }

        // Runs after every collection change, so visibility and the AllSearchesCleared event
        // follow each single add or remove.
        UpdateVisibility();
    }

    private void AddChipForSearchTerm(string searchTerm)
    {
        try
        {
            // A term that already has a chip gets no second one, so duplicates in RecentSearches
            // still show one chip.
            foreach (var item in ChipsItems)
            {
                if (item.Title == searchTerm)
                {
                    return;
                }
            }

            var chip = new ChipsItem
            {
                Title = searchTerm,
                Label = ChipsItemTemplate.Icon,
                Type = ChipsItemType.Input
            };

            // The chip's close action removes the term from the repository and the collection,
            // which in turn removes this chip through the Remove branch.
            chip.ActionRequest += (s, e) =>
            {
                RemoveSearchByTerm(searchTerm);
            };

            chip.Click += (s, e) =>
            {
                SearchClicked?.Invoke(this, searchTerm);
            };

            ChipsItems.Add(chip);
            Logger.I($"Added chip for search term: {searchTerm}");
        }
        catch (Exception ex)
        {
            Logger.E($"Error adding chip for search term '{searchTerm}': {ex.Message}");
        }
    }

    /// <summary>
    /// Only the first chip whose title matches is removed.
    /// </summary>
    private void RemoveChipForSearchTerm(string searchTerm)
    {
        try
        {
            for (int i = 0; i < ChipsItems.Count; i++)
            {
                if (ChipsItems[i].Title == searchTerm)
                {
                    ChipsItems.RemoveAt(i);
                    Logger.I($"Removed chip for search term: {searchTerm}");
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.E($"Error removing chip for search term '{searchTerm}': {ex.Message}");
        }
    }

    private void UpdateChipsDisplay()
    {
        try
        {
            // Rebuilds all chips from scratch, so old chips and their handlers are dropped.
            ChipsItems.Clear();
            foreach (var searchTerm in RecentSearches)
            {
                var searchTermCopy = searchTerm;
                var chip = new ChipsItem
                {
                    Title = searchTermCopy,
                    Label = ChipsItemTemplate.Icon,
                    Type = ChipsItemType.Input
                };

                chip.ActionRequest += (s, e) =>
                {
                    RemoveSearchByTerm(searchTermCopy);  
                };

                chip.Click += (s, e) =>
                {
                    SearchClicked?.Invoke(this, searchTermCopy); 
                };

                ChipsItems.Add(chip);
            }
            Logger.I($"Updated chips display with {RecentSearches.Count} items");
        }
        catch (Exception ex)
        {
            Logger.E($"Error updating chips display: {ex.Message}");
        }
    }

    private void RemoveSearchByTerm(string searchTerm)
    {
        try
        {
            // The repository is updated even when the term is not in RecentSearches.
            _repository.RemoveSearch(searchTerm);

            if (RecentSearches.Contains(searchTerm))
            {
                RecentSearches.Remove(searchTerm);
                Logger.I($"Removed search term: {searchTerm}");
            }
            else
            {
                Logger.W($"Search term not found in RecentSearches: {searchTerm}");
            }
        }
        catch (Exception ex)
        {
            Logger.E($"Error removing search '{searchTerm}': {ex.Message}");
        }
    }

    /// <summary>
    /// Reloading, for example with stored terms a and b: Clear raises Reset, which empties the
    /// chips and updates visibility; each Add then creates one chip, a first and then b. Any
    /// exception is logged and leaves the list as far as it got.
    /// </summary>
    public void LoadRecentSearches()
    {
        try
        {
           RecentSearches recentSearches = _repository.GetRecentSearches();

            RecentSearches.Clear();
            foreach (var searchItem in recentSearches.SearchItems)
            {
                RecentSearches.Add(searchItem);
            }

            UpdateVisibility();
            Logger.I($"Loaded {recentSearches.SearchItems.Count} recent searches from database");
        }
        catch (Exception ex)
        {
            Logger.E($"Error loading recent searches: {ex.Message}");
        }
    }

    public void AddSearch(string searchTerm)
    {
        try
        {
            // The repository is always called, while the collection only gains the term if it is
            // new, so an existing term keeps its place and its chip.
            _repository.AddSearch(searchTerm);

            if (!RecentSearches.Contains(searchTerm))
            {
                RecentSearches.Add(searchTerm);
            }

            Logger.I($"Added search term: {searchTerm}");
        }
        catch (Exception ex)
        {
            Logger.E($"Error adding search: {ex.Message}");
        }
    }

    /// <summary>
    /// Loads suggested search chips
    /// </summary>
    public void LoadSuggestedSearches(List<string> suggestions)
    {
        try
        {
            SuggestedSearches.Clear();
            SuggestedChipsItems.Clear();

            foreach (var suggestion in suggestions)
            {
                SuggestedSearches.Add(suggestion);

                var suggestionCopy = suggestion;
                var chip = new ChipsItem
                {
                    Title = suggestionCopy,
                    Type = ChipsItemType.Assist
                };

                chip.Click += (s, e) =>
                {
                    SuggestedSearchClicked?.Invoke(this, suggestionCopy);
                };

                SuggestedChipsItems.Add(chip);
            }

            bool hasSuggestions = SuggestedChipsItems.Count > 0;
            SuggestedSearchCard.Visibility = hasSuggestions ? Visibility.Visible : Visibility.Collapsed;
            // Only the suggestion card and the gap are set here, and AllSearchesCleared is not
            // raised even when everything is empty.
            CardGap.Visibility = (RecentSearches.Count > 0 && hasSuggestions) ? Visibility.Visible : Visibility.Collapsed;
        }
        catch (Exception ex)
        {
            Logger.E($"[RecentSearchControl] Error loading suggested searches: {ex.Message}");
        }
    }

    /// <summary>
    /// Reads both lists: ClearAllButton and the recent card follow recent searches only, the gap
    /// needs both lists non-empty.
    /// </summary>
    private void UpdateVisibility()
    {
        bool hasSearches = RecentSearches.Count > 0;
        bool hasSuggestions = SuggestedChipsItems.Count > 0;

        ClearAllButton.Visibility = hasSearches ? Visibility.Visible : Visibility.Collapsed;
        RecentSearchCard.Visibility = hasSearches ? Visibility.Visible : Visibility.Collapsed;
        SuggestedSearchCard.Visibility = hasSuggestions ? Visibility.Visible : Visibility.Collapsed;
        CardGap.Visibility = (hasSearches && hasSuggestions) ? Visibility.Visible : Visibility.Collapsed;

        if (!hasSearches && !hasSuggestions)
        {
            AllSearchesCleared?.Invoke(this, EventArgs.Empty);
        }

        Logger.I($"Updated visibility: hasSearches={hasSearches}, hasSuggestions={hasSuggestions}, RecentSearches.Count={RecentSearches.Count}");
    }

    private void ClearAllButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Clearing the collection raises Reset, so chips are rebuilt empty and visibility is
            // updated; with no suggestions, AllSearchesCleared fires before ClearAllClicked.
            _repository.ClearRecentSearches();
            RecentSearches.Clear();

            ClearAllClicked?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            Logger.E($"Error clearing recent searches: {ex.Message}");
        }
    }
}
