/*
 * A view model for a dialog that picks one amount from a list. It keeps a selected index and
 * mirrors it into each item's Selected flag and into a display text. SearchCommand swaps the host
 * ContentView's content for a tappable list overlay. Picking an active row, or tapping the
 * overlay, puts the saved content back. ContentView and ItemsSource must be set before the command
 * runs, since ShowSelectionView reads both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GarmeRia.Device.Services;
using GarmeRia.UI.Common.ViewModels;
using Xamarin.Forms;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Billing;

public class DialogSelectAmountModel : CatiViewModelBase
{
    private string _titleText;
    private IList<DialogSelectAmountObjDisp> _itemsSource;
    /// <summary>
    /// -1 means nothing is selected, and the display text for it is the empty string.
    /// </summary>
    private int _selectedItem = -1;
    private string _selectItemText ;
    private ICommand _cancelCommand;
    private ICommand _continueCommand;
    
    public ContentView ContentView { get; set; }
    
    private readonly ICommand _searchCommand;

    
    public string TitleText
    {
        get => _titleText;
        set => SetProperty(ref _titleText, value);
    }

    public IList<DialogSelectAmountObjDisp> ItemsSource
    {
        get => _itemsSource;
        set
        {
            if (SetProperty(ref _itemsSource, value))
            {
                // The same index may name a different item in the new list, so the cached text is
                // dropped and the getter rebuilds it on its next read.
                _selectItemText = null; // prepare for reset
                NotifyWatchers(nameof(SelectedItemText));
            }
        }
    }
    
    
    public int SelectedItem
    {
        get => _selectedItem;
        set
        {
            // Kept before SetProperty overwrites the field, so the previously selected item's flag
            // can be cleared below.
            var oldValue = _selectedItem;
            
            if (SetProperty(ref _selectedItem, value))
            {
                SelectedItemText = SetSelectedItemText(value);

                // With a null list the count is 0 and no flag is touched. For example, moving from
                // 2 to 4 on a three-item list clears item 2, marks nothing and sets the text to
                // empty.
                int count = ItemsSource?.Count() ?? 0;
                
                if (oldValue >= 0 && oldValue < count)
                {
                    ItemsSource[oldValue].Selected = false;
                }

                if (value >= 0 && value < count)
                {
                    ItemsSource[value].Selected = true;
                }
            }
        }
    }

    public string SelectedItemText
    {
        get
        {
            // Null marks the cache as stale, so the text is computed lazily from the current index
            // and list.
            if (_selectItemText == null)
            {
                _selectItemText = SetSelectedItemText(SelectedItem);
            }
            
            return _selectItemText;
        }
        set => SetProperty(ref _selectItemText, value);
    }

    
    public ICommand CancelCommand
    {
        get => _cancelCommand;
        set => SetProperty(ref _cancelCommand, value);
    }

    public ICommand ContinueCommand
    {
        get => _continueCommand;
        set => SetProperty(ref _continueCommand, value);
    }
    
    private readonly IDeviceService _deviceService;

    private View _mainView;

    public DialogSelectAmountModel(IDeviceService deviceService)
    {
        _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));


        _searchCommand = new Command(() => ShowSelectionView());
    }


    public ICommand SearchCommand => _searchCommand;
    
    /// <summary>
    /// Returns the Display of the item at index. It returns the empty string when the list is null
    /// or the index is out of range, including -1.
    /// </summary>
    private string SetSelectedItemText(int index)
    {
        if (ItemsSource != null && index >= 0 && index < ItemsSource.Count())
        {
            return ItemsSource.ElementAt(index).Display;
        }
        
        return "";
    }


    
    private void ShowSelectionView()
    {
        
        // Saved so HideSelectionView can put the original content back after the overlay closes.
        _mainView = ContentView.Content;

        DataTemplate dataTemplate = new DataTemplate(() =>
        {

            return new DialogSelectAmountViewCell( (obj) =>
            {
                // Taps on inactive items are ignored, and the overlay stays open.
                if (obj.Active)
                {
                    // IndexOf finds the first matching entry, and setting SelectedItem updates the
                    // flags and the text.
                    SelectedItem = (ItemsSource.IndexOf(obj));
                    HideSelectionView();
                }
            });
        });

        // The height available inside the host's padding.
        double mainHeight = ContentView.Height - ContentView.Padding.Top - ContentView.Padding.Bottom;
        
        // 10 + 60 per row + 5, where 60 matches RowHeight. For example, 4 items give 255. If that
        // is taller than the host, it is capped at mainHeight - 5 and the list scrolls.
        double idealHeight = 10 + (60 * ItemsSource.Count() ) + 5;

        if (idealHeight > mainHeight)
        {
            idealHeight = mainHeight - 5;
        }
        
        ContentView selectionView = new ContentView()
        {
            Content = new ContentView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 5, 0, 5),
                HeightRequest = idealHeight,
                Content = new ListView
                {
                    RowHeight = 60,
                    SeparatorVisibility = SeparatorVisibility.Default,
                    SeparatorColor = Color.Gray,
                    ItemsSource = ItemsSource,
                    ItemTemplate = dataTemplate
                }}
        };

        // A tap on the overlay closes it without changing the selection.
        selectionView.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                HideSelectionView();
            })
        });
        
        // Replacing the content shows the list in place of the main view.
        ContentView.Content = selectionView;
        
    }
    
    private void HideSelectionView()
    {
        // Restores the view saved in ShowSelectionView.
        ContentView.Content = _mainView;
    }
}
