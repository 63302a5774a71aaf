/*
 * A templated control that shows a searchable, paged list of contacts taken from ItemSource. Each
 * change to SearchText runs OnTyping at once. After a 500 ms delay that restarts on every change,
 * it filters ItemSource by name, job title or email into FilterContacts. A new FilterContacts
 * moves CurrentPage to 1. Every CurrentPage change rebuilds DisplayItems as one page slice,
 * refreshes the Prev/Next commands and, when the token setting allows, fetches each shown
 * contact's photo. OnApplyTemplate wires the template's list and search box to selection, paging
 * and the on-screen keyboard.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GarreNex.AzureAPI;
using GarreNex.AzureAPI.Graph;
using GarreNex.AzureAPI.Identity;
using GarreNex.Models;
using GarreNex.Models.AzureApi;
using GarreNex.Store;
using GarreNex.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI;

namespace GarreNex.ViewComponents;

[ObservableObject]
public sealed partial class DirLookup : Control
{
    /// <summary>
    /// Must be set before a non-null ItemSource is assigned, because the ItemSource change handler
    /// resolves SettingStore and AppIdentity from it.
    /// </summary>
    public IServiceProvider ServiceProvider
    {
        get { return (IServiceProvider)GetValue(ServiceProviderProperty); }
        set { SetValue(ServiceProviderProperty, value); }
    }
    /// <summary>
    /// Holds only the contacts of the current page; bindingCurrentPage replaces it with a new
    /// collection on each page change.
    /// </summary>
    public ObservableCollection<VideoContact>? DisplayItems
    {
        get { return (ObservableCollection<VideoContact>?)GetValue(DisplayItemsProperty); }
        set { SetValue(DisplayItemsProperty, value); }
    }
    /// <summary>
    /// Page size used both for slicing in bindingCurrentPage and for the page count in
    /// canClickNext; defaults to 10.
    /// </summary>
    public int ItemPerPage
    {
        get { return (int)GetValue(ItemPerPageProperty); }
        set { SetValue(ItemPerPageProperty, value); }
    }
    /// <summary>
    /// One-based page number where 0 means no page is shown; it defaults to 0, and each change runs
    /// OnPageChanging to rebuild DisplayItems.
    /// </summary>
    public int CurrentPage
    {
        get { return (int)GetValue(CurrentPageProperty); }
        set { SetValue(CurrentPageProperty, value); }
    }
    public static readonly DependencyProperty ServiceProviderProperty = DependencyProperty.Register(nameof(ServiceProvider), typeof(IServiceProvider), typeof(DirLookup), new PropertyMetadata(null));
    public static readonly DependencyProperty DisplayItemsProperty = DependencyProperty.Register(nameof(DisplayItems), typeof(ObservableCollection<VideoContact>), typeof(DirLookup), new PropertyMetadata(null));
    public static readonly DependencyProperty ItemPerPageProperty = DependencyProperty.Register(nameof(ItemPerPage), typeof(int), typeof(DirLookup), new PropertyMetadata(10));
    public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register(nameof(CurrentPage), typeof(int), typeof(DirLookup), new PropertyMetadata(0, OnPageChanging));
    /// <summary>
    /// Set true when ItemSource arrives under any token type other than
    /// When_Communication_Service_Identity, and only then are contact photos fetched; nothing in
    /// this class sets it back to false.
    /// </summary>
    private bool isSetPhotoIcon = false;
    /// <summary>
    /// Resolved together with isSetPhotoIcon; its CurrentAppToken is passed with every photo
    /// request.
    /// </summary>
    private AppIdentity? _appIdentity;
    /// <summary>
    /// The pending delayed search; it is replaced on each SearchText change so only the latest text
    /// gets searched.
    /// </summary>
    private CancellableTask? _searchTask;

    /// <summary>
    /// only handle the filtercontacts when change
    /// </summary>
    private static void OnPageChanging(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Dependency-property callbacks fire only when the value actually changes, which is why
        // searchContact sets the page to 0 before the new filter sets it to 1.
        if(d is DirLookup dirLookup && e.NewValue is int curPage)
        {
            bindingCurrentPage(dirLookup, curPage);
        }
    }

    /// <summary>
    /// Builds the shown page from FilterContacts with one-based pages: page 3 with ItemPerPage 10
    /// skips 20 contacts and takes up to 10, so a 25-contact filter shows 5 there.
    /// </summary>
    private static void bindingCurrentPage(DirLookup dirLookup, int currentPage) 
    {
        // The loading indicator is cleared on every page change, including the reset to 0 from
        // searchContact, before either early return.
        dirLookup.IsShowLoading = false;
        if (currentPage <= 0) return;

        // Nothing can be paged until a search has produced FilterContacts.
        if (dirLookup.FilterContacts == null) return;

        dirLookup.DisplayItems?.Clear();
        var displayItems = dirLookup.FilterContacts.Skip((currentPage - 1) * dirLookup.ItemPerPage).Take(dirLookup.ItemPerPage);

        //prepare for calling prev & next command
        dirLookup.DisplayItems = new ObservableCollection<VideoContact>(displayItems);
        // The commands are created in OnApplyTemplate and may still be null here; re-querying them
        // lets Prev/Next enable or disable for the new page.
        dirLookup.PrevCommand?.NotifyCanExecuteChanged();
        dirLookup.NextCommand?.NotifyCanExecuteChanged();

        //run in the background
        dirLookup.DisplayItems.AsParallel().ForAll(async vid =>
        {
            // ForAll runs this async lambda per contact on parallel threads and returns once each
            // reaches its first await, so the focus step below does not wait for photos. Every
            // contact gets an abbreviation, and photos are fetched only when enabled.
            vid.Abbr = FnHelpers.getAbbreviation(vid.displayName);
            if (dirLookup.isSetPhotoIcon)
            {
                // Each photo is fetched by the contact's userId with the app token; a null result
                // leaves the contact's Image unchanged.
                var image = await GraphApiHelper.getPhotoUser(dirLookup._appIdentity.CurrentAppToken, vid.userId);
                if (image != null)
                {
                    // The bitmap conversion and the Image assignment go through invokeIfNecessary
                    // because this lambda runs on parallel worker threads.
                    FnHelpers.invokeIfNecessary(async () =>
                    {
                        vid.Image = await FnHelpers.convertToBitmap(image);
                    });
                }
            }
        });

        // Focus returns to the search box only on page 1, which follows each new search, so
        // Prev/Next paging does not pull focus back and reopen the keyboard through GotFocus.
        if (currentPage == 1) dirLookup.searchTb?.Focus(FocusState.Programmatic);
    }

    public RelayCommand PrevCommand
    {
        get { return (RelayCommand)GetValue(PrevCommandProperty); }
        set { SetValue(PrevCommandProperty, value); }
    }
    public RelayCommand NextCommand
    {
        get { return (RelayCommand)GetValue(NextCommandProperty); }
        set { SetValue(NextCommandProperty, value); }
    }
    public RelayCommand CloseCommand
    {
        get { return (RelayCommand)GetValue(CloseCommandProperty); }
        set { SetValue(CloseCommandProperty, value); }
    }
    public RelayCommand<string> OnTyping
    {
        get { return (RelayCommand<string>)GetValue(OnTypingProperty); }
        set { SetValue(OnTypingProperty, value); }
    }
    public string? SearchText
    {
        get { return (string?)GetValue(SearchTextProperty); }
        set { SetValue(SearchTextProperty, value); }
    }
    public static readonly DependencyProperty PrevCommandProperty = DependencyProperty.Register(nameof(PrevCommand), typeof(RelayCommand), typeof(DirLookup), new PropertyMetadata(null));
    public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register(nameof(NextCommand), typeof(RelayCommand), typeof(DirLookup), new PropertyMetadata(null));
    public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(nameof(CloseCommand), typeof(RelayCommand), typeof(DirLookup), new PropertyMetadata(null));
    public static readonly DependencyProperty OnTypingProperty = DependencyProperty.Register(nameof(OnTyping), typeof(RelayCommand<string>), typeof(DirLookup), new PropertyMetadata(null));
    public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(nameof(SearchText), typeof(string), typeof(DirLookup), new PropertyMetadata(null, OnSearchTextChanged));
    /// <summary>
    /// Each non-null text change runs OnTyping immediately and then restarts the delayed search; a
    /// null value matches neither pattern and does nothing.
    /// </summary>
    private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DirLookup dirLookup && e.NewValue is string search)
        {
            dirLookup.OnTyping?.Execute(search);
            if (search != null)
                _= dirLookup.setupSearchTask();
        }
    }
    private async Task setupSearchTask()
    {
        //just need to run after 0.5 second, then execute the command, if the typing change then re run this task
        cancelExistingTask();
        // Cancelling the previous task first keeps only the last search during fast typing: typing
        // "a" then "b" within 500 ms cancels the "a" task and schedules one for "ab".
        _searchTask = new CancellableTask(searchContact, "searchingDir");
        await _searchTask.runTaskAsync(TimeSpan.FromMilliseconds(500));
    }
    /// <summary>
    /// Keeps contacts whose display name, job title or email contains the text, ignoring case; job
    /// title is checked only when it is non-empty, and the token is not consulted here.
    /// </summary>
    private async Task searchContact(CancellationToken token)
    {
        if (ItemSource == null) return;
        // SearchText is read once so the whole filter uses one value.
        var searchst = SearchText;
        var filtContact = ItemSource.Where(vid => vid.displayName.Contains(searchst, StringComparison.InvariantCultureIgnoreCase)
        || (string.IsNullOrEmpty(vid.jobTitle)==false && vid.jobTitle.Contains(searchst, StringComparison.InvariantCultureIgnoreCase))
        || vid.email.Contains(searchst, StringComparison.InvariantCultureIgnoreCase));

        // Setting the page to 0 first makes the later move to 1 a real change, so OnPageChanging
        // runs even when the user was already on page 1. The new List also runs the lazy filter
        // once, here.
        CurrentPage = 0;
        FilterContacts = new List<VideoContact>(filtContact);
    }
    private void cancelExistingTask()
    {
        if (_searchTask != null)
        {
            _searchTask.Cancel();
            _searchTask = null;
        }
    }

    /// <summary>
    /// The generated FilterContacts property has a change hook that sets CurrentPage to 1, which
    /// pages the new results.
    /// </summary>
    [ObservableProperty]
    private IEnumerable<VideoContact>? _filterContacts;

    partial void OnFilterContactsChanged(IEnumerable<VideoContact>? value)
    {
        //after get new filter contact set the CurrentPage to 1
        CurrentPage=1;
    }

    public RelayCommand<VideoContact> ContactSelectionChanged
    {
        get { return (RelayCommand<VideoContact>)GetValue(ContactSelectionChangedProperty); }
        set { SetValue(ContactSelectionChangedProperty, value); }
    }
    public bool IsShowLoading
    {
        get { return (bool)GetValue(IsShowLoadingProperty); }
        set { SetValue(IsShowLoadingProperty, value); }
    }
    public string? SearchTextboxHint
    {
        get { return (string?)GetValue(SearchTextboxHintProperty); }
        set { SetValue(SearchTextboxHintProperty, value); }
    }
    public string? Header
    {
        get { return (string?)GetValue(HeaderProperty); }
        set { SetValue(HeaderProperty, value); }
    }
    public IEnumerable<VideoContact>? ItemSource
    {
        get { return (IEnumerable<VideoContact>?)GetValue(ItemSourceProperty); }
        set { SetValue(ItemSourceProperty, value); }
    }
    public static readonly DependencyProperty ContactSelectionChangedProperty = DependencyProperty.Register(nameof(ContactSelectionChanged), typeof(RelayCommand<VideoContact>), typeof(DirLookup), new PropertyMetadata(null));
    public static readonly DependencyProperty IsShowLoadingProperty = DependencyProperty.Register(nameof(IsShowLoading), typeof(bool), typeof(DirLookup), new PropertyMetadata(false));
    public static readonly DependencyProperty SearchTextboxHintProperty = DependencyProperty.Register(nameof(SearchTextboxHint), typeof(string), typeof(DirLookup), new PropertyMetadata(null));
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(DirLookup), new PropertyMetadata(null));
    public static readonly DependencyProperty ItemSourceProperty = DependencyProperty.Register(nameof(ItemSource), typeof(IEnumerable<VideoContact>), typeof(DirLookup), new PropertyMetadata(null, OnItemsSourcePropertyChanged));
    /// <summary>
    /// Runs when a non-null ItemSource is assigned. It chooses from the token setting whether
    /// photos will be fetched, empties the shown page and turns on the loading indicator, which
    /// stays on until the next CurrentPage change.
    /// </summary>
    private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DirLookup dirLookup && e.NewValue is IEnumerable<VideoContact> NewValue)
        {
            // GetRequiredService throws if SettingStore is not registered, whereas GetService
            // below yields null for a missing AppIdentity.
            var settingStore = dirLookup.ServiceProvider.GetRequiredService<SettingStore>();
            var settingEnum = settingStore.AppSettings.AzureAppTokenTypeEnum;
            if (settingEnum != AzureAppTokenTypeEnum.When_Communication_Service_Identity)
            {
                dirLookup.isSetPhotoIcon = true;
                dirLookup._appIdentity = dirLookup.ServiceProvider.GetService<AppIdentity>();
            }
            
            dirLookup.DisplayItems?.Clear();
            dirLookup.IsShowLoading = true;
        }
    }
    public DirLookup()
    {
        this.DefaultStyleKey = typeof(DirLookup);
    }
    private ListView? dirListView = null;
    private TextBox? searchTb = null;
    /// <summary>
    /// Looks up the template parts "DirLV" and "searchTb" by name; they are used without null
    /// checks, so the template must supply a ListView and a TextBox under those names.
    /// </summary>
    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        this.dirListView = GetTemplateChild("DirLV") as ListView;
        this.searchTb = GetTemplateChild("searchTb") as TextBox;
        // Focusing the search box shows the on-screen keyboard, and leaving it closes the
        // keyboard.
        searchTb.GotFocus += (s,e)=> OnScreenKeyboard.Instance.Show();
        searchTb.LostFocus += (s,e)=> OnScreenKeyboard.Instance.Close();

        dirListView.SelectionChanged += (s, e) =>
        {
            // Selecting a contact runs ContactSelectionChanged with it and closes the keyboard; a
            // cleared selection, with no VideoContact, is ignored.
            if(dirListView.SelectedItem is VideoContact vid)
            {
                ContactSelectionChanged?.Execute(vid);
                OnScreenKeyboard.Instance.Close();
            }
        };

        //this is kind of hackish way to set the event when trigger only to the scrollviewer
        dirListView.Loaded += DirListView_Loaded;

        // The paging commands exist only after the template is applied; bindingCurrentPage
        // re-queries their CanExecute predicates.
        PrevCommand = new RelayCommand(OnClickPrevCommand, canClickPrev);
        NextCommand = new RelayCommand(OnClickNextCommand, canClickNext);
    }
    /// <summary>
    /// Waits for the list to load because its inner ScrollViewer only exists in the list's visual
    /// tree by then; only the first one found is wired, and nothing is wired if none is found.
    /// </summary>
    private void DirListView_Loaded(object sender, RoutedEventArgs e)
    {
        //the trick is search the scrollview then register the event
        var scrollviews = FnHelpers.FindDescendants<ScrollViewer>(dirListView);
        if (scrollviews != null && scrollviews.Count > 0)
        {
            var scrollV = scrollviews[0];
            // Pointer presses, touch manipulation, the mouse wheel, taps and scrolling all move
            // focus to the list, which takes it away from the search box so its LostFocus handler
            // closes the keyboard.
            scrollV.PointerPressed += listTapTrigger;
            scrollV.ManipulationStarted += listTapTrigger;
            scrollV.PointerWheelChanged += listTapTrigger;
            scrollV.Tapped += listTapTrigger;
            scrollV.ViewChanged += ScrollViewer_ViewChanged;
        }
    }
    /// <summary>
    /// ViewChanged has its own argument type, so it forwards to listTapTrigger with null args.
    /// </summary>
    private void ScrollViewer_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
    {
        listTapTrigger(sender, null);
    }

    private void listTapTrigger(object sender, RoutedEventArgs? e)
    {
        this.dirListView.Focus(FocusState.Programmatic);
    }


    [RelayCommand]
    public void OnClickPrevCommand()
    {
        // The CurrentPage change triggers OnPageChanging, which rebuilds the page; canClickPrev
        // stops the command from going below page 1.
        CurrentPage--;
    }
    [RelayCommand]
    public void OnClickNextCommand()
    {
        CurrentPage++;
    }
    private bool canClickPrev()
    {
        return CurrentPage > 1;
    }
    /// <summary>
    /// Next stays enabled while the page is below total divided by perPage as a fraction. For 25
    /// contacts at 10 per page the value is 2.5, so pages 1 and 2 allow Next and page 3 is last; 20
    /// contacts give 2.0, so page 2 is last. A null FilterContacts disables it.
    /// </summary>
    private bool canClickNext()
    {
        if (FilterContacts == null) return false;
        var perPage = ItemPerPage;
        var totalListContact = FilterContacts.Count();
        double remain = (double)totalListContact / perPage;

        return CurrentPage < remain;
    }
}
