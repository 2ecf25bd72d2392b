/*
 * Shows a class's students sixteen to a page, with an All / My team toggle that appears only when
 * groups exist. Assigning ParticipatingStudents refreshes the toggle and calls
 * RecalculatePagination, which resets TotalPages and CurrentPage; each change to those runs
 * UpdatePagination, which refreshes the pager and copies the current slice into PagedStudents.
 * Changes to Groups or HasStudents only refresh the toggle, which keeps the last choice in
 * _isMyTeamSelected and _hadGroups. Toggle and pager clicks update the control's own state and
 * then raise an event; no group filtering happens in this control.
 */
using ClassControl.Domain.Models.Classroom;
using ClassControl.UI.ViewModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ClassControl.CommonUtils.Helpers;
using Flyout = Microsoft.UI.Xaml.Controls.Flyout;


namespace ClassControl.UI.View.ClassDetail
{
    public sealed partial class ClassmatesControl : UserControl
    {
        /// <summary>
        /// Holds the user's last toggle choice, so it survives later refreshes while groups stay
        /// non-empty.
        /// </summary>
        private bool _isMyTeamSelected;
        /// <summary>
        /// Records whether the previous UpdateButtonVisibility call saw groups, so a change from
        /// none to some can be told apart from a refresh.
        /// </summary>
        private bool _hadGroups;
        /// <summary>
        /// Used both for slicing PagedStudents and for computing TotalPages, so the two always
        /// agree.
        /// </summary>
        private const int PageSize = 16;

        /// <summary>
        /// Each of these is raised only after the control has updated its own visual state or page
        /// number.
        /// </summary>
        public event EventHandler AllButtonClick;
        public event EventHandler MyTeamButtonClick;
        public event EventHandler PreviousPageClicked;
        public event EventHandler NextPageClicked;

        /// <summary>
        /// The callback runs only when a different collection is assigned; adding items to the
        /// current one does not repaginate.
        /// </summary>
        public ObservableCollection<ClassroomStudentViewModel> ParticipatingStudents
        {
            get => (ObservableCollection<ClassroomStudentViewModel>)GetValue(ParticipatingStudentsProperty);
            set => SetValue(ParticipatingStudentsProperty, value);
        }

        public static readonly DependencyProperty ParticipatingStudentsProperty =
            DependencyProperty.Register(
                nameof(ParticipatingStudents),
                typeof(ObservableCollection<ClassroomStudentViewModel>),
                typeof(ClassmatesControl),
                new PropertyMetadata(null, OnParticipatingStudentsChanged)
            );

        /// <summary>
        /// UpdatePagedStudents clears and refills this same instance rather than replacing it, so
        /// bindings see collection-change notifications.
        /// </summary>
        public ObservableCollection<ClassroomStudentViewModel> PagedStudents
        {
            get => (ObservableCollection<ClassroomStudentViewModel>)GetValue(PagedStudentsProperty);
            set => SetValue(PagedStudentsProperty, value);
        }

        public static readonly DependencyProperty PagedStudentsProperty =
            DependencyProperty.Register(
                nameof(PagedStudents),
                typeof(ObservableCollection<ClassroomStudentViewModel>),
                typeof(ClassmatesControl),
                new PropertyMetadata(new ObservableCollection<ClassroomStudentViewModel>())
            );

        /// <summary>
        /// One-based, so page 1 covers indexes 0 to 15.
        /// </summary>
        public int CurrentPage
        {
            get => (int)GetValue(CurrentPageProperty);
            set => SetValue(CurrentPageProperty, value);
        }

        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register(
                nameof(CurrentPage),
                typeof(int),
                typeof(ClassmatesControl),
                new PropertyMetadata(1, OnCurrentPageChanged)
            );
        /// <summary>
        /// The callback runs only when the value actually changes, whether from the pager buttons,
        /// RecalculatePagination or a binding.
        /// </summary>
        private static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ClassmatesControl control)
            {
                control.UpdatePagination();
            }
        }

        public int TotalPages
        {
            get => (int)GetValue(TotalPagesProperty);
            set => SetValue(TotalPagesProperty, value);
        }

        public static readonly DependencyProperty TotalPagesProperty =
            DependencyProperty.Register(
                nameof(TotalPages),
                typeof(int),
                typeof(ClassmatesControl),
                new PropertyMetadata(1, OnTotalPagesChanged)
            );

        private static void OnTotalPagesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ClassmatesControl control)
            {
                control.UpdatePagination();
            }
        }

        /// <summary>
        /// Rewritten by UpdatePagination as "current/total", for example "2/3".
        /// </summary>
        public string PageIndicatorText
        {
            get => (string)GetValue(PageIndicatorTextProperty);
            set => SetValue(PageIndicatorTextProperty, value);
        }

        public static readonly DependencyProperty PageIndicatorTextProperty =
            DependencyProperty.Register(
                nameof(PageIndicatorText),
                typeof(string),
                typeof(ClassmatesControl),
                new PropertyMetadata("1/1")
            );

        private static void OnParticipatingStudentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ClassmatesControl control)
            {
                control.UpdateButtonVisibility();
                control.RecalculatePagination();
            }
        }

        /// <summary>
        /// Only the first group's name is shown, and only assigning a new list, not editing this
        /// one, refreshes the buttons.
        /// </summary>
        public List<Group> Groups
        {
            get => (List<Group>)GetValue(GroupsProperty);
            set => SetValue(GroupsProperty, value);
        }

        public static readonly DependencyProperty GroupsProperty =
            DependencyProperty.Register(
                nameof(Groups),
                typeof(List<Group>),
                typeof(ClassmatesControl),
                new PropertyMetadata(new List<Group>(), OnGroupsChanged)
            );

        private static void OnGroupsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ClassmatesControl control)
            {
                control.UpdateButtonVisibility();
            }
        }

        public bool HasStudents
        {
            get => (bool)GetValue(HasStudentsProperty);
            set => SetValue(HasStudentsProperty, value);
        }

        public static readonly DependencyProperty HasStudentsProperty =
            DependencyProperty.Register(
                nameof(HasStudents),
                typeof(bool),
                typeof(ClassmatesControl),
                new PropertyMetadata(false, OnHasStudentsChanged)
            );

        /// <summary>
        /// UpdateButtonVisibility does not read HasStudents; a change only re-runs it.
        /// </summary>
        private static void OnHasStudentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ClassmatesControl control)
            {
                control.UpdateButtonVisibility();
            }
        }

        private void UpdateButtonVisibility()
        {
            // A null list counts the same as an empty one, which hides all three toggle elements.
            bool hasGroups = Groups != null && Groups.Count > 0;

            AllButton.Visibility = hasGroups ? Visibility.Visible : Visibility.Collapsed;
            MyTeamButton.Visibility = hasGroups ? Visibility.Visible : Visibility.Collapsed;
            ButtonContainer.Visibility = hasGroups ? Visibility.Visible : Visibility.Collapsed;

            if (hasGroups)
            {
                // The first group's name labels the button; if it is null, empty or the group
                // entry is null, the resource text is used instead.
                var defaultText = ResourceHelper.GetString("DREAM_SCLS_OPT_GROUP");
                var groupName = Groups[0]?.Name;
                // A TextBlock is used so a long group name is trimmed with an ellipsis instead of
                // overflowing the button.
                var textBlock = new TextBlock
                {
                    Text = string.IsNullOrEmpty(groupName) ? defaultText : groupName,
                    TextTrimming = TextTrimming.CharacterEllipsis

                };

                MyTeamButton.Content = textBlock;
            }
            else
            {
                MyTeamButton.Content = ResourceHelper.GetString("DREAM_SCLS_OPT_GROUP");
            }

            // When groups first appear, the toggle resets to All; when they were already present,
            // the user's previous choice is restored.
            if (hasGroups)
            {
                if (!_hadGroups)
                {
                    _isMyTeamSelected = false;
                    VisualStateManager.GoToState(AllButton, "Selected", false);
                    VisualStateManager.GoToState(MyTeamButton, "Unselected", false);
                }
                else
                {
                    if (_isMyTeamSelected)
                    {
                        VisualStateManager.GoToState(MyTeamButton, "Selected", false);
                        VisualStateManager.GoToState(AllButton, "Unselected", false);
                    }
                    else
                    {
                        VisualStateManager.GoToState(AllButton, "Selected", false);
                        VisualStateManager.GoToState(MyTeamButton, "Unselected", false);
                    }
                }
            }
            else
            {
                // Clearing this means the next time groups appear the toggle starts from All.
                _isMyTeamSelected = false;
            }

            // Must run last, since the branch above compares against the previous call's value.
            _hadGroups = hasGroups;
        }

        public ClassmatesControl()
        {
            try
            {
                // Gives each instance its own collection; without this every control would fill
                // the single default instance held in the property metadata.
                PagedStudents = new ObservableCollection<ClassroomStudentViewModel>();
                this.InitializeComponent();
                // Initial visual states are set once the control is loaded, with no transitions.
                this.Loaded += ClassmatesControl_Loaded;
            }
            catch (Exception ex)
            {
            }
        }

        private void ClassmatesControl_Loaded(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(AllButton, "Selected", false);
            VisualStateManager.GoToState(MyTeamButton, "Unselected", false);
        }

        private void AllButton_Click(object sender, RoutedEventArgs e)
        {
            _isMyTeamSelected = false;
            // Transitions are animated here for clicks, while programmatic refreshes pass false.
            VisualStateManager.GoToState(AllButton, "Selected", true);
            VisualStateManager.GoToState(MyTeamButton, "Unselected", true);

            AllButtonClick?.Invoke(this, EventArgs.Empty);
        }

        private void MyTeamButton_Click(object sender, RoutedEventArgs e)
        {
            _isMyTeamSelected = true;
            VisualStateManager.GoToState(MyTeamButton, "Selected", true);
            VisualStateManager.GoToState(AllButton, "Unselected", true);

            MyTeamButtonClick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Splits the available width into two equal columns after removing 24 units of margin; for
        /// example a width of 424 gives items 200 wide.
        /// </summary>
        private void ItemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is ItemsControl itemsControl &&
                itemsControl.ItemsPanelRoot is ItemsWrapGrid wrapGrid)
            {
                double totalMargin = 24;
                double availableWidth = e.NewSize.Width;
                double itemWidth = (availableWidth - totalMargin) / 2;
                wrapGrid.ItemWidth = itemWidth;
            }
        }

        private void PreviousPageButton_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPage > 1)
            {
                // Changing CurrentPage runs OnCurrentPageChanged, so the new slice is in place
                // before the event is raised.
                CurrentPage--;
                PreviousPageClicked?.Invoke(this, EventArgs.Empty);
            }
        }

        private void NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                NextPageClicked?.Invoke(this, EventArgs.Empty);
            }
        }

        private void UpdatePagination()
        {
            // The pager is hidden when everything fits on one page.
            PaginationBorder.Visibility = TotalPages <= 1 ? Visibility.Collapsed : Visibility.Visible;

            PageIndicatorText = $"{CurrentPage}/{TotalPages}";

            PreviousPageButton.IsEnabled = CurrentPage > 1;

            NextPageButton.IsEnabled = CurrentPage < TotalPages;

            UpdatePagedStudents();
        }

        private void UpdatePagedStudents()
        {
            // Empty or null input just empties the page, with no index arithmetic.
            if (ParticipatingStudents == null || ParticipatingStudents.Count == 0)
            {
                PagedStudents.Clear();
                return;
            }

            // For example, with 40 students on page 3 the start is 32 and the end is min(48, 40) =
            // 40, giving 8 students.
            int startIndex = (CurrentPage - 1) * PageSize;
            int endIndex = Math.Min(startIndex + PageSize, ParticipatingStudents.Count);

            PagedStudents.Clear();
            for (int i = startIndex; i < endIndex; i++)
            {
                PagedStudents.Add(ParticipatingStudents[i]);
            }
        }

        /// <summary>
        /// Public, so callers can run it after changing the list's contents in place, which fires
        /// no property callback, and it always returns to page 1.
        /// </summary>
        public void RecalculatePagination()
        {
            if (ParticipatingStudents == null || ParticipatingStudents.Count == 0)
            {
                // Setting these fires their callbacks only when the values change, so
                // UpdatePagination may run several times; the final call makes sure it runs even
                // when neither changed.
                TotalPages = 1;
                CurrentPage = 1;
            }
            else
            {
                // Rounds up so a partial last page counts, for example 33 students give 3 pages.
                TotalPages = (int)Math.Ceiling((double)ParticipatingStudents.Count / PageSize);
                CurrentPage = 1;
            }

            UpdatePagination();
        }
    }
}
