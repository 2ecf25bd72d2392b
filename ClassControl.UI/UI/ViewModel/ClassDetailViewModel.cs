/*
 * Backs a classroom detail page: it holds the current Classroom, derives bindable text and
 * Visibility values from it, and builds the student list the page shows. The constructor registers
 * five repository callbacks (room, notices, groups, students, device control) and subscribes to
 * LiveKit screen-share and participant events. The handlers for these marshal onto the UI thread,
 * patch CurrentClass in place and raise PropertyChanged for the properties that read from it.
 * SetCurrentClass is the main entry point: it applies a room, queues a sorted notice update,
 * rebuilds the student list and starts background notice and group fetches. When a class is
 * loaded, UpdateStudentDisplay ends by refreshing each student's LiveKit presence. Dispose unhooks
 * the events, removes the callbacks and invalidates any notice update still pending.
 */
using ClassControl.Common;
using ClassControl.CommonUtils.Helpers;
using ClassControl.Domain.Models.Http.Request;
using ClassControl.Domain.Models.Http.Response;
using ClassControl.Provider;
using ClassControl.UI.CommonUtils.Helpers;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ClassControl.UI.ViewModel
{
    public class ClassDetailViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Source of room, group, user and notice data; the callbacks registered against it are
        /// removed in Dispose.
        /// </summary>
        private readonly Domain.Contracts.Repository.IRepository _repository;
        private readonly DispatcherQueue _dispatcherQueue;
        /// <summary>
        /// Handle returned by AddCallback for room updates. It is assigned in the constructor,
        /// which is why it is declared non-null, and Dispose clears it after removing the callback.
        /// </summary>
        private string _callbackId = null!;
        /// <summary>
        /// Each of these ids comes from AddCallback and is kept so Dispose can remove that
        /// callback; null means it was never registered or has already been removed.
        /// </summary>
        private string? _noticeCallbackId = null;
        private string? _groupsCallbackId = null;
        private string? _studentRefreshCallbackId = null;
        private string? _deviceControlCallbackId = null;
        /// <summary>
        /// Counter shared by QueueNoticeCollectionUpdate and Dispose. Each queued notice update
        /// captures the value it incremented to, and only the update whose value is still current
        /// when it reaches the UI thread is applied.
        /// </summary>
        private int _noticeUpdateVersion = 0;

        private Domain.Models.Classroom.Classroom? _currentClass;
        public Domain.Models.Classroom.Classroom? CurrentClass
        {
            get => _currentClass;
            // The derived properties are computed getters with no backing fields, so replacing the
            // class must raise each of them or their bindings go stale. The guard compares
            // references: assigning the same instance raises nothing, which is why handlers that
            // edit CurrentClass in place raise their own notifications.
            private set
            {
                if (_currentClass != value)
                {
                    _currentClass = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(HasClass));
                    OnPropertyChanged(nameof(ClassName));
                    OnPropertyChanged(nameof(ClassDescription));
                    OnPropertyChanged(nameof(ClassSection));
                    OnPropertyChanged(nameof(InvitationLink));
                    OnPropertyChanged(nameof(OutlineText));
                    OnPropertyChanged(nameof(ClassNotice));
                    OnPropertyChanged(nameof(ClassNoticeTitle));
                    OnPropertyChanged(nameof(ClassNoticeCreatedAt));
                    OnPropertyChanged(nameof(CurrentNotices));
                    OnPropertyChanged(nameof(ParticipationCodeDisplay));
                    OnPropertyChanged(nameof(RoomId));
                    OnPropertyChanged(nameof(IsStandby));
                    OnPropertyChanged(nameof(StandbyVisibility));
                }
            }
        }

        private ObservableCollection<ClassroomStudentViewModel> _participatingStudents = null!;
        public ObservableCollection<ClassroomStudentViewModel> ParticipatingStudents
        {
            get => _participatingStudents;
            // Rebuilds assign a new collection here, which re-raises the count-based properties.
            // Insert and Remove calls on the existing collection do not pass through this setter.
            private set
            {
                if (_participatingStudents != value)
                {
                    _participatingStudents = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(HasParticipatingStudents));
                    OnPropertyChanged(nameof(StudentsCount));
                }
            }
        }

        private string? _participationCode;
        /// <summary>
        /// When set, this value takes precedence over the class's own code in
        /// ParticipationCodeDisplay.
        /// </summary>
        public string? ParticipationCode
        {
            get => _participationCode;
            private set
            {
                if (_participationCode != value)
                {
                    _participationCode = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(ParticipationCodeDisplay));
                }
            }
        }

        private string? _participationInput;
        /// <summary>
        /// Publicly settable so the page can bind the code the user types; ParticipateInClassAsync
        /// compares it with ParticipationCodeDisplay.
        /// </summary>
        public string? ParticipationInput
        {
            get => _participationInput;
            set
            {
                if (_participationInput != value)
                {
                    _participationInput = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _isParticipating;
        public bool IsParticipating
        {
            get => _isParticipating;
            // Drives two complementary button visibilities, so exactly one of Participate or Leave
            // is shown.
            private set
            {
                if (_isParticipating != value)
                {
                    _isParticipating = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(ParticipateButtonVisibility));
                    OnPropertyChanged(nameof(LeaveButtonVisibility));
                }
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(LoadingVisibility));
                }
            }
        }

        private bool _isInitPending = false;
        /// <summary>
        /// Set to true at the start of the background room fetch and back to false in its finally
        /// block. With overlapping fetches, the first one to finish clears the flag.
        /// </summary>
        public bool IsInitPending
        {
            get => _isInitPending;
            private set
            {
                if (_isInitPending != value)
                {
                    _isInitPending = value;
                    OnPropertyChanged();
                }
            }
        }
        private Domain.Models.UserInfo? _currentUser;
        private bool _isVideoConnected;
        /// <summary>
        /// Set from screen-share availability events (on the UI thread) and by the connect and
        /// disconnect commands. VideoVisibility and PlaceholderVisibility are its complements.
        /// </summary>
        public bool IsVideoConnected
        {
            get => _isVideoConnected;
            set
            {
                if (_isVideoConnected != value)
                {
                    _isVideoConnected = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(VideoVisibility));
                    OnPropertyChanged(nameof(PlaceholderVisibility));
                }
            }
        }
        public Domain.Models.UserInfo? CurrentUser
        {
            get => _currentUser;
            private set
            {
                if (_currentUser != value)
                {
                    _currentUser = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts in the all-students view.
        /// </summary>
        private bool _showAllStudents = true;

        public bool ShowAllStudents
        {
            get => _showAllStudents;
            // A real change rebuilds the student list. Setting the current value again does not
            // rebuild it.
            private set
            {
                if (_showAllStudents != value)
                {
                    _showAllStudents = value;
                    OnPropertyChanged();
                    UpdateStudentDisplay();
                }
            }
        }

        /// <summary>
        /// QueueNoticeCollectionUpdate sorts notices newest first, so once an update has been
        /// applied this is the latest notice's timestamp.
        /// </summary>
        public DateTime? ClassNoticeCreatedAt =>
            CurrentClass?.Notices?.FirstOrDefault()?.CreatedAt;


        /// <summary>
        /// Evaluated on every read and never cached, so device-control changes must raise
        /// PropertyChanged for it explicitly, as OnDeviceControlClassDataChanged does.
        /// </summary>
        public bool IsStandby => CommonHelper.EvaluateStandby(CurrentClass, _repository);
        public Visibility StandbyVisibility => CommonHelper.GetStandbyVisibility(IsStandby);

        // Required properties for binding
        public bool HasClass => CurrentClass != null;
        /// <summary>
        /// Both count-based properties tolerate a null list, since the list field is null until the
        /// first rebuild.
        /// </summary>
        public bool HasParticipatingStudents => ParticipatingStudents != null && ParticipatingStudents.Count > 0;
        public int StudentsCount => ParticipatingStudents?.Count ?? 0;

        public Visibility LoadingVisibility => IsLoading ? Visibility.Visible : Visibility.Collapsed;
        public Visibility ParticipateButtonVisibility => IsParticipating ? Visibility.Collapsed : Visibility.Visible;
        public Visibility LeaveButtonVisibility => IsParticipating ? Visibility.Visible : Visibility.Collapsed;
        public Visibility VideoVisibility => IsVideoConnected ? Visibility.Visible : Visibility.Collapsed;
        public Visibility PlaceholderVisibility => IsVideoConnected ? Visibility.Collapsed : Visibility.Visible;

        // Additional properties for class details display
        public string ClassName => CurrentClass?.Name ?? string.Empty;
        public string ClassDescription => CurrentClass?.Description ?? string.Empty;
        /// <summary>
        /// Shows the Status enum's name as section text.
        /// </summary>
        public string ClassSection => CurrentClass?.Status.ToString() ?? string.Empty;
        public string InvitationLink => CurrentClass?.InvitationLink ?? string.Empty;
        public string OutlineText => CurrentClass?.OutlineText ?? string.Empty;
        public string ClassNotice => CurrentClass?.Notices?.FirstOrDefault()?.Content ?? string.Empty;
        public string ClassNoticeTitle => CurrentClass?.Notices?.FirstOrDefault()?.Title ?? string.Empty;
        /// <summary>
        /// Fallback chain: explicit ParticipationCode, then the class's code, then the class Id as
        /// a string, else empty. For example, if both codes are null, the Guid text of the class Id
        /// is displayed and is also what the user must type to participate.
        /// </summary>
        public string ParticipationCodeDisplay => ParticipationCode ?? CurrentClass?.ParticipationCode ?? CurrentClass?.Id.ToString() ?? string.Empty;
        public string RoomId => CurrentClass?.Id.ToString() ?? string.Empty;
        public string TeacherId => CurrentClass?.CreatedBy.ToString() ?? string.Empty;
        /// <summary>
        /// Exposes the class's collection directly; notice updates replace this collection rather
        /// than editing it, so PropertyChanged is raised for it after each replacement.
        /// </summary>
        public ObservableCollection<Domain.Models.Classroom.Notice>? CurrentNotices => CurrentClass?.Notices;

        public ICommand ParticipateCommand { get; }
        public ICommand LeaveClassCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand CopyParticipationCodeCommand { get; }
        public ICommand ConnectVideoCommand { get; }
        public ICommand DisconnectVideoCommand { get; }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Normalizes identities from the participant list and LiveKit so the same student
        /// is not shown twice because one source uses lowercase and the other uppercase.
        /// </summary>
        private static string? NormalizeIdentity(string? identity)
        {
            return identity?.ToLowerInvariant();
        }

        /// <summary>
        /// Order matters: the repository and CurrentUser are set first because the student rebuild
        /// reads the user id. Callbacks and events are hooked before Initialize so changes made
        /// during loading are caught. Any exception is logged and swallowed, so properties assigned
        /// after the failing step, such as the commands, stay null.
        /// </summary>
        public ClassDetailViewModel()
        {
            try
            {
                _repository = ServiceProvider.Repository;
                CurrentUser = _repository.GetUserInfo();
                _callbackId = _repository.AddCallback("ClassDetail", Domain.Enums.RepositoryCallbackType.ArrayRoom, OnRoomDataChanged);
                _noticeCallbackId = _repository.AddCallback("ClassDetailNotices", Domain.Enums.RepositoryCallbackType.ArrayNotices, OnNoticesDataChanged);
                _groupsCallbackId = _repository.AddCallback("ClassDetailGroups", Domain.Enums.RepositoryCallbackType.ArrayGroups, OnGroupsDataChanged);
                _studentRefreshCallbackId = _repository.AddCallback("ClassDetailStudentRefresh", Domain.Enums.RepositoryCallbackType.ActiveStudentEntity, OnStudentsDataChanged);
                _deviceControlCallbackId = _repository.AddCallback("ClassDetailDeviceControl", Domain.Enums.RepositoryCallbackType.BoolDResetTimer, OnDeviceControlClassDataChanged);

                var liveKitService = ServiceProvider.LiveKitService;
                // Reads the current screen-share state synchronously so an already-available share
                // shows before any event arrives.
                IsVideoConnected = liveKitService.isScreenShareTrackAvailable();
                liveKitService.ScreenShareAvailabilityChanged += OnScreenShareAvailabilityChanged;
                liveKitService.RoomConnected += RoomConnectedHandler;
                liveKitService.ParticipantConnected += ParticipantConnectedHandler;
                liveKitService.ParticipantDisconnected += ParticipantDisconnectedHandler;

                // The async lambdas discard each command's bool result; failures are only logged
                // inside the called methods.
                ParticipateCommand = new RelayCommand(async () => await ParticipateInClassAsync());
                LeaveClassCommand = new RelayCommand(async () => await LeaveClassAsync());
                RefreshCommand = new RelayCommand(async () => await RefreshClassDetailsAsync());
                CopyParticipationCodeCommand = new RelayCommand(CopyParticipationCode);
                ConnectVideoCommand = new RelayCommand(async () => await ConnectVideoAsync());
                DisconnectVideoCommand = new RelayCommand(async () => await DisconnectVideoAsync());
                // Runs last, after every callback and command exists, because it may apply a class
                // and start background fetches.
                Initialize();
            }
            catch (Exception ex)
            {
                Logger.E("ClassDetailViewModel initialization error: " + ex.Message);
            }
        }

        private bool ShouldTimerToolBeVisible()
        {
            return CommonHelper.ShouldTimerToolBeVisible(CurrentClass, _repository);
        }

        /// <summary>
        /// The event may be raised off the UI thread, and the setter raises PropertyChanged for
        /// bound UI, so the update is dispatched.
        /// </summary>
        private void OnScreenShareAvailabilityChanged(object? sender, bool isAvailable)
        {
            Provider.ServiceProvider.DispactcherQueue.DispatchToUIThread(() =>
            {
                IsVideoConnected = isAvailable;
            });
        }

        /// <summary>
        /// Always assigns a fresh collection, built from either the active class students or the
        /// first group, with the current user sorted first.
        /// </summary>
        private void UpdateStudentDisplay()
        {
            if (CurrentClass == null)
            {
                ParticipatingStudents = new ObservableCollection<ClassroomStudentViewModel>();
                return;
            }
            // The parse result is ignored. With no user or an unparsable id, currentUserId stays
            // Guid.Empty, so no real student is marked as me.
            Guid.TryParse(CurrentUser?.User?.Id, out Guid currentUserId);

            // Determine how to display students based on the selected view
            string meSuffix = $"({ResourceHelper.GetString("IDS_SSCHOL_BODY_ME")})";
            // Each student view model receives the localized "me" label wrapped in parentheses.
            if (ShowAllStudents)
            {
                // Show all active students, current user first, then alphabetical
                var allStudents = CurrentClass.Students ?? new List<Domain.Models.ControlList.ClassroomStudent>();
                // Only students whose Status is exactly "ACTIVE" (case-sensitive) are kept.
                // OrderByDescending on IsMe puts true before false, then names sort ascending. For
                // example, Bea, Al (me) and Cy become Al, Bea, Cy.
                ParticipatingStudents = new ObservableCollection<ClassroomStudentViewModel>(
                    allStudents.Where(s => s.Status == "ACTIVE")
                        .Select(s => new ClassroomStudentViewModel(s, meSuffix) { IsMe = s.StudentId == currentUserId })
                        .OrderByDescending(s => s.IsMe)
                        .ThenBy(s => s.StudentName));
            }
            else
            {
                // Show only students in the first group
                if (CurrentClass.Groups != null && CurrentClass.Groups.Count > 0)
                {
                    // Only the first group is used. Its members are copied into ClassroomStudent
                    // objects with four fields and no status filter, then sorted the same way as
                    // the all-students list.
                    var group = CurrentClass.Groups[0];
                    if (group.Students != null && group.Students.Count > 0)
                    {
                        // Sort group students with the current user first, then alphabetical
                        var studentViewModels = group.Students
                            .Select(gs => new ClassroomStudentViewModel(
                                new Domain.Models.ControlList.ClassroomStudent
                                {
                                    Id = gs.Id,
                                    StudentId = gs.StudentId,
                                    StudentName = gs.StudentName,
                                    AddedAt = gs.AddedAt
                                },meSuffix)
                            { IsMe = gs.StudentId == currentUserId })
                            .OrderByDescending(s => s.IsMe)
                            .ThenBy(s => s.StudentName)
                            .ToList();
                        ParticipatingStudents = new ObservableCollection<ClassroomStudentViewModel>(studentViewModels);
                    }
                    else
                    {
                        ParticipatingStudents = new ObservableCollection<ClassroomStudentViewModel>();
                    }
                }
                else
                {
                    ParticipatingStudents = new ObservableCollection<ClassroomStudentViewModel>();
                }
            }

            // After building student list, update LiveKit room membership for each student
            UpdateLiveKitRoomState();
        }

        /// <summary>
        /// Queries LiveKit for connected participant identities and sets <see cref="ClassroomStudentViewModel.IsInLiveKitRoom"/>
        /// on each student accordingly.
        /// </summary>
        private void UpdateLiveKitRoomState()
        {
            // The list is still null when a LiveKit event arrives before the first rebuild.
            if (_participatingStudents == null)
                return;
            try
            {
                var rawIdentities = ServiceProvider.LiveKitService.GetConnectedParticipantIdentities();
                // Identities are lowercased and the set also ignores case, so a LiveKit identity
                // in upper case still matches the lowercase text that Guid.ToString produces for
                // StudentId.
                var connectedIdentities = new HashSet<string?>(rawIdentities.Select(id => NormalizeIdentity(id)), StringComparer.OrdinalIgnoreCase);
                foreach (var studentVm in _participatingStudents)
                {
                    // While the class is in standby, every student is marked as absent from the
                    // room, whatever LiveKit reports. IsStandby is re-evaluated for each student.
                    studentVm.IsInLiveKitRoom = connectedIdentities.Contains(NormalizeIdentity(studentVm.StudentId.ToString())) && !IsStandby;
                }
            }
            catch (Exception ex)
            {
                Logger.E("[ClassDetailViewModel] Error updating LiveKit room state: " + ex.Message);
            }
        }

        /// <summary>
        /// Participant events can arrive off the UI thread, and the presence flags are bound, so
        /// the recompute is dispatched.
        /// </summary>
        private void OnLiveKitParticipantsChanged()
        {
            ServiceProvider.DispactcherQueue.DispatchToUIThread(UpdateLiveKitRoomState);
        }

        /// <summary>
        /// Public switches for the page; the ShowAllStudents setter does the rebuild.
        /// </summary>
        public void ShowAllStudentsView()
        {
            ShowAllStudents = true;
        }

        public void ShowMyGroupView()
        {
            ShowAllStudents = false;
        }

        /// <summary>
        /// Reads only the repository's cached room and sends no request. A hit is applied directly
        /// rather than through SetCurrentClass, so no icon update, notice sort or fetch happens. It
        /// returns false when the room is missing or an exception occurs, and IsLoading is always
        /// reset in finally.
        /// </summary>
        public async Task<bool> LoadClassDetailsAsync(string classId)
        {
            try
            {
                IsLoading = true;

                var classroom = _repository.GetRoomById(classId);
                if (classroom != null)
                {
                    CurrentClass = classroom;
                    ParticipationCode = classroom.ParticipationCode;
                    UpdateStudentDisplay();
                    // The list must be rebuilt first, because participation is decided by
                    // searching it.
                    await CheckUserParticipationStatus();

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.E("Error loading class details: " + ex.Message);
                return false;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// A null room is ignored. The icon fields are written onto the passed room object itself,
        /// before it becomes CurrentClass.
        /// </summary>
        public void SetCurrentClass(Domain.Models.Classroom.Classroom room, bool fetchGroups = true)
        {
            if (room != null)
            {
                // Update icon name from ClassroomIcon if available
                if (room.ClassroomIcon != null)
                {
                    // A ClassroomIcon overrides any existing Icon. The default icon is derived
                    // from the class id only when no icon is set, so a class keeps the same
                    // default each time.
                    room.Icon = IconHelper.GetIconById(room.ClassroomIcon.IconId);
                }
                else if (string.IsNullOrEmpty(room.Icon))
                {
                    // Assign a default icon if none exists
                    room.Icon = IconHelper.GetClassIcon(room.Id.ToString());
                }
                CurrentClass = room;
                ParticipationCode = room.ParticipationCode;
                if (CurrentClass.Notices != null && CurrentClass.Notices.Count > 0)
                {
                    // Non-empty notices are re-sorted newest first in the background; an empty or
                    // null collection is left as it is.
                    QueueNoticeCollectionUpdate(CurrentClass.Id, CurrentClass.Notices);
                }
                UpdateStudentDisplay();
                // The task is not awaited; FetchNoticesAsync catches and logs its own errors.
                _ = FetchNoticesAsync(_currentClass.Id.ToString());
                // The join path passes false so that applying the refreshed room does not request
                // groups again.
                if (fetchGroups)
                {
                    // Groups are fetched only when the room arrived without any.
                    if (_currentClass.Groups == null || _currentClass.Groups.Count == 0)
                    {
                        _ = FetchGroupsAsync(_currentClass.Id.ToString());
                    }
                }
                
            }
        }

        /// <summary>
        /// Does nothing unless the repository's current state data is a Classroom. Any exception is
        /// logged and swallowed.
        /// </summary>
        public void Initialize()
        {
            try
            {
                if (ServiceProvider.Repository.GetCurrentStateData() is Domain.Models.Classroom.Classroom classroom)
                {
                    SetCurrentClass(classroom);
                    // Starts only after SetCurrentClass, because the fetch dereferences the
                    // current class id. It is async void, so it runs on without being awaited.
                    FetchClassDetailData();

                    Logger.I("[ClassDetailViewModel] Initialize: Skipping LiveKit — will connect only if AUTO_JOIN token exists");
                    BringWindowToTop();
                }
            }
            catch (Exception ex)
            {
                Logger.E("Error initializing ClassDetailViewModel: " + ex.Message);
            }
        }

        /// <summary>
        /// Leaves the window alone if it is already in the foreground. Otherwise it requests the
        /// foreground and then shows the window. Failures are logged only.
        /// </summary>
        private static void BringWindowToTop()
        {
            try
            {
                var window = MainWindow.Current;
                if (window != null)
                {
                    IntPtr hWnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
                    if (Common.WindowPolicies.NativeMethods.GetForegroundWindow() == hWnd)
                    {
                        Logger.I("[ClassDetailViewModel] Window already in foreground, skipping");
                        return;
                    }
                    Common.WindowPolicies.NativeMethods.SetForegroundWindow(hWnd);
                    Common.WindowPolicies.NativeMethods.ShowWindow(hWnd, Common.WindowPolicies.NativeMethods.SW_SHOW);
                    Logger.I("[ClassDetailViewModel] Window brought to top");
                }
            }
            catch (Exception ex)
            {
                Logger.E("[ClassDetailViewModel] Failed to bring window to top: " + ex.Message);
            }
        }
        /// <summary>
        /// Sends a join request with the class id and participation code, and asks the server to
        /// skip room data when students are already loaded. On success it re-reads the room from
        /// the repository and applies it without fetching groups. Because it is async void, all
        /// errors are caught here.
        /// </summary>
        private async void FetchLiveKitUrl()
        {
            try
            {
                IsInitPending = true;
                var task = ServiceProvider.HttpUseCaseFactory.GetHttpUseCase(Domain.Enums.Http.HttpUseCaseType.JoinClass);
                var req = new JoinClassUseCaseRequest();
                req.ClassroomId = _currentClass.Id.ToString();
                req.code = _currentClass.ParticipationCode.ToString();
                if (_currentClass.Students.Count > 0)
                {
                    req.fetchRoomData = false;
                }
                task.SetDataObject(req);
                var result = await task.Execute();
                if (result.IsSuccess)
                {
                    var updatedRoom = _repository.GetRoomById(_currentClass.Id.ToString());
                    SetCurrentClass(updatedRoom, false);
                }
            }
            catch (Exception ex)
            {
                Logger.E("Error in fetch Classromm Data " + ex.Message);
            }
            finally
            {
                IsInitPending = false;
            }
        }
        /// <summary>
        /// Requests the room by id, and on any non-null result applies the repository's copy
        /// through SetCurrentClass. That call fetches notices again, and groups when none are
        /// present. Errors are logged, and IsInitPending is reset in finally.
        /// </summary>
        private async void FetchClassDetailData()
        {
            try
            {
                IsInitPending = true;
                Logger.I("[ClassDetailViewModel] FetchClassDetailData: Fetching room data");
                // Fetch room data
                var roomCall = ServiceProvider.HttpTaskFactory.GetHttpTask(global::ClassControl.Domain.Enums.Http.HttpTaskType.GetRoomById);
                roomCall.SetBodyObject(new GetRoomByIdTaskRequest { ClassroomId = _currentClass.Id.ToString() });
                var roomResult = await roomCall.Execute();
                if (roomResult != null)
                {
                    var updatedRoom = _repository.GetRoomById(_currentClass.Id.ToString());
                    if (updatedRoom != null)
                    {
                        SetCurrentClass(updatedRoom);
                        Logger.I("[ClassDetailViewModel] FetchClassDetailData: Room data updated");
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                Logger.E("[ClassDetailViewModel] FetchClassDetailData error: " + ex.Message);
                return;
            }
            finally
            {
                IsInitPending = false;
            }
        }

        /// <summary>
        /// Contains no await, so it completes synchronously. It only checks that a room id exists
        /// and then marks the video as connected.
        /// </summary>
        public async Task<bool> ConnectVideoAsync()
        {
            try
            {
                if (string.IsNullOrEmpty(RoomId))
                {
                    Logger.W("Cannot connect to video: RoomId is empty");
                    return false;
                }


                Logger.D($"Connecting to LiveKit video for room: {Logger.MaskId(RoomId)}");
                IsVideoConnected = true;

                return true;
            }
            catch (Exception ex)
            {
                Logger.E($"Error connecting to video: {ex.Message}");
                IsVideoConnected = false;
                return false;
            }
        }

        /// <summary>
        /// Like the connect command, this completes synchronously and only clears the connected
        /// flag.
        /// </summary>
        public async Task<bool> DisconnectVideoAsync()
        {
            try
            {
                Logger.W("Disconnecting from LiveKit video");
                IsVideoConnected = false;

                return true;
            }
            catch (Exception ex)
            {
                Logger.E($"Error disconnecting from video: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Synchronous despite returning Task. It leaves IsParticipating unchanged when there is no
        /// user or student list yet.
        /// </summary>
        private Task CheckUserParticipationStatus()
        {
            try
            {
                if (CurrentUser?.User != null && ParticipatingStudents != null)
                {
                    string? normalizedUserId = NormalizeIdentity(CurrentUser.User.Id);
                    // Both sides are lowercased because user ids and Guid.ToString text can differ
                    // in case.
                    IsParticipating = ParticipatingStudents.Any(s => NormalizeIdentity(s.StudentId.ToString()) == normalizedUserId);
                }
            }
            catch (Exception ex)
            {
                Logger.E("Error checking participation status: " + ex.Message);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The checks run in order: a class must be loaded, input must be present, and the input
        /// must equal ParticipationCodeDisplay exactly. For example, input "ab12" against the code
        /// "AB12" is rejected. The finally block resets IsLoading even on the early rejection. A
        /// user who is already listed gets true with no change.
        /// </summary>
        public async Task<bool> ParticipateInClassAsync()
        {
            try
            {
                if (CurrentClass == null)
                {
                    Logger.W("Cannot participate: No current class");
                    return false;
                }

                if (string.IsNullOrEmpty(ParticipationInput))
                {
                    Logger.W("Cannot participate: No participation input");
                    return false;
                }

                IsLoading = true;

                if (ParticipationInput != ParticipationCodeDisplay)
                {
                    Logger.I("Cannot participate: Invalid participation code");
                    return false;
                }

                if (CurrentUser?.User != null)
                {
                    string? normalizedUserId = NormalizeIdentity(CurrentUser.User.Id);
                    var existingStudent = ParticipatingStudents.FirstOrDefault(s => NormalizeIdentity(s.StudentId.ToString()) == normalizedUserId);

                    if (existingStudent == null)
                    {
                        var meSuffix = $"({ResourceHelper.GetString("IDS_SSCHOL_BODY_ME") })";
                        // The user is added locally only. Guid.Parse throws on a non-GUID user id,
                        // and the outer catch then returns false.
                        var newStudent = new ClassroomStudentViewModel(new Domain.Models.ControlList.ClassroomStudent
                        {
                            Id = Guid.NewGuid(),
                            StudentId = Guid.Parse(CurrentUser.User.Id),
                            AddedAt = DateTime.Now,
                            StudentName = CurrentUser.User.GetName()
                        },meSuffix)
                        { IsMe = true };

                        // Inserted at index 0 to match the rebuild ordering that puts the current
                        // user first. The collection is edited in place, so the count-based
                        // properties are not re-raised.
                        ParticipatingStudents.Insert(0, newStudent);
                        IsParticipating = true;
                        Logger.D($"User {CurrentUser.User.GetName()} joined the class");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.E($"Error participating in class: {ex.Message}");
                return false;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Mirrors the participate path: it removes the user from the local list only and returns
        /// true even when the user was not listed.
        /// </summary>
        public Task<bool> LeaveClassAsync()
        {
            try
            {
                if (CurrentClass == null)
                {
                    Logger.I("Cannot leave class: No current class");
                    return Task.FromResult(false);
                }

                IsLoading = true;

                if (CurrentUser?.User != null && ParticipatingStudents != null)
                {
                    string? normalizedUserId = NormalizeIdentity(CurrentUser.User.Id);
                    var existingStudent = ParticipatingStudents.FirstOrDefault(s => NormalizeIdentity(s.StudentId.ToString()) == normalizedUserId);

                    if (existingStudent != null)
                    {
                        ParticipatingStudents.Remove(existingStudent);
                        IsParticipating = false;
                        Logger.I($"User {CurrentUser.User.GetName()} left the class");
                    }
                }

                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Logger.E($"Error leaving class: {ex.Message}");
                return Task.FromResult(false);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Reloads from the repository cache only; a class with an empty id is not reloaded.
        /// </summary>
        public async Task<bool> RefreshClassDetailsAsync()
        {
            if (CurrentClass != null && CurrentClass.Id != Guid.Empty)
            {
                return await LoadClassDetailsAsync(CurrentClass!.Id.ToString());
            }

            return false;
        }

        /// <summary>
        /// Does nothing when there is no code to show. The log records a masked form of the copied
        /// code.
        /// </summary>
        private void CopyParticipationCode()
        {
            try
            {
                if (!string.IsNullOrEmpty(ParticipationCodeDisplay))
                {
                    var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage();
                    dataPackage.SetText(ParticipationCodeDisplay);
                    Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);
                    Logger.I($"Participation code copied to clipboard: {Logger.MaskId(ParticipationCodeDisplay)}");
                }
            }
            catch (Exception ex)
            {
                Logger.E($"Error copying participation code: {ex.Message}");
            }
        }

        /// <summary>
        /// Applies only to the current class, matched by its id string. A NewValue that is not a
        /// Notice array, including null, becomes an empty array, which clears the notices.
        /// </summary>
        private void OnNoticesDataChanged(Domain.Models.DataChangedEventArgs<object> e)
        {
            if (CurrentClass != null && CurrentClass.Id != Guid.Empty && e.Key == CurrentClass!.Id.ToString())
            {
                var notices = e.NewValue as Domain.Models.Classroom.Notice[] ?? Array.Empty<Domain.Models.Classroom.Notice>();
                QueueNoticeCollectionUpdate(CurrentClass!.Id, notices);
            }
        }

        /// <summary>
        /// The version is incremented atomically, and the notices are snapshotted on the calling
        /// thread so later changes to the source do not affect the sort.
        /// </summary>
        private void QueueNoticeCollectionUpdate(Guid classroomId, IEnumerable<Domain.Models.Classroom.Notice> notices)
        {
            int updateVersion = Interlocked.Increment(ref _noticeUpdateVersion);
            var snapshot = notices?.ToArray() ?? Array.Empty<Domain.Models.Classroom.Notice>();

            // The sort runs on the thread pool, and only the final assignment is dispatched to the
            // UI thread.
            Task.Run(() =>
            {
                var replacement = new ObservableCollection<Domain.Models.Classroom.Notice>(
                    snapshot.OrderByDescending(notice => notice.CreatedAt));

                ServiceProvider.DispactcherQueue.DispatchToUIThread(() =>
                {
                    // The update is dropped if the class changed or a newer update was queued. For
                    // example, if updates 5 and 6 are queued and 5 finishes last, it sees the
                    // version 6 and is discarded.
                    if (CurrentClass?.Id != classroomId ||
                        updateVersion != Volatile.Read(ref _noticeUpdateVersion))
                    {
                        return;
                    }

                    CurrentClass.Notices = replacement;
                    OnPropertyChanged(nameof(CurrentNotices));
                    OnPropertyChanged(nameof(ClassNotice));
                    OnPropertyChanged(nameof(ClassNoticeTitle));
                    OnPropertyChanged(nameof(ClassNoticeCreatedAt));
                    Logger.I($"Class notice updated (contentLength={ClassNotice?.Length ?? 0})");
                });
            });
        }

        private void OnGroupsDataChanged(Domain.Models.DataChangedEventArgs<object> e)
        {
            if (CurrentClass != null && CurrentClass.Id != Guid.Empty && e.Key == CurrentClass!.Id.ToString())
            {
                ServiceProvider.DispactcherQueue.DispatchToUIThread(() =>
                {
                    // Update groups from repository
                    var groups = _repository!.GetGroupsForClassroom(CurrentClass.Id.ToString());
                    // The groups are replaced with the repository's current list, or an empty list
                    // when it returns null.
                    CurrentClass.Groups = groups?.ToList() ?? new List<Domain.Models.Classroom.Group>();

                    // Refresh UI
                    if (CurrentClass.Groups == null || CurrentClass.Groups.Count == 0)
                    {
                        // No groups, switch to all students view
                        ShowAllStudents = true;
                    }
                    else
                    {
                        // Groups available, rebuild the student list
                        UpdateStudentDisplay();
                    }
                    // Raised explicitly because Groups was changed in place and the CurrentClass
                    // setter would not fire.
                    OnPropertyChanged(nameof(CurrentClass));
                    Logger.I($"[ClassDetailViewModel] Groups data changed, updated groups count: {groups?.Length ?? 0}");
                });
            }
        }

        private void OnStudentsDataChanged(Domain.Models.DataChangedEventArgs<object> e)
        {
            // Applies only to the current class. The room is reloaded on the UI thread and only
            // its students are copied, with null becoming an empty list.
            if (CurrentClass != null && CurrentClass.Id != Guid.Empty && e.Key == CurrentClass!.Id.ToString())
            {
                ServiceProvider.DispactcherQueue.DispatchToUIThread(() =>
                {
                    var updatedClassroom = _repository.GetRoomById(CurrentClass!.Id.ToString());
                    if (updatedClassroom != null)
                    {
                        CurrentClass!.Students = updatedClassroom.Students ?? new List<Domain.Models.ControlList.ClassroomStudent>();

                        UpdateStudentDisplay();
                        OnPropertyChanged(nameof(HasParticipatingStudents));
                        OnPropertyChanged(nameof(StudentsCount));
                    }
                });
            }
        }

        /// <summary>
        /// The Id comparison is lifted, so it is also true when no class is loaded, and
        /// notifications are still raised in that case.
        /// </summary>
        private void OnDeviceControlClassDataChanged(Domain.Models.DataChangedEventArgs<object> e)
        {
            // Re-evaluate standby when device control state changes
            if (CurrentClass?.Id != Guid.Empty)
            {
                // Standby is computed on read, so raising PropertyChanged is enough for bindings
                // to re-evaluate it.
                ServiceProvider.DispactcherQueue.DispatchToUIThread(() =>
                {
                    OnPropertyChanged(nameof(IsStandby));
                    OnPropertyChanged(nameof(StandbyVisibility));
                });
            }
        }

        /// <summary>
        /// Reacts only to Update changes for the current class. The repository is read on the
        /// callback's thread, and its fields are then copied onto the existing CurrentClass
        /// instance on the UI thread. Because that instance is never replaced, each dependent
        /// property is raised here by hand.
        /// </summary>
        private void OnRoomDataChanged(Domain.Models.DataChangedEventArgs<object> e)
        {
            if (CurrentClass != null && CurrentClass.Id != Guid.Empty && e.Key == CurrentClass!.Id.ToString())
            {
                if (e.ChangeType == Domain.Enums.DataChangeType.Update)
                {
                    var updatedRoom = _repository.GetRoomById(CurrentClass!.Id.ToString());
                    if (updatedRoom != null)
                    {
                        ServiceProvider.DispactcherQueue.DispatchToUIThread(() =>
                        {
                            // Update class details
                            CurrentClass!.Name = updatedRoom.Name;
                            CurrentClass!.Description = updatedRoom.Description;
                            CurrentClass!.Status = updatedRoom.Status;
                            CurrentClass!.OutlineText = updatedRoom.OutlineText;


                            // Update icon information
                            if (updatedRoom.ClassroomIcon != null)
                            {
                                // A new ClassroomIcon replaces both the icon record and the
                                // derived Icon. Without one, a missing Icon gets the id-based
                                // default.
                                CurrentClass!.ClassroomIcon = updatedRoom.ClassroomIcon;
                                CurrentClass!.Icon = IconHelper.GetIconById(updatedRoom.ClassroomIcon.IconId);
                            }
                            else if (string.IsNullOrEmpty(CurrentClass.Icon))
                            {
                                CurrentClass.Icon = IconHelper.GetClassIcon(CurrentClass.Id.ToString());
                            }

                            // Update students
                            if (updatedRoom.Students != null)
                            {
                                // Students, groups and session are copied only when non-null, so a
                                // null in the update keeps the old value.
                                CurrentClass!.Students = updatedRoom.Students;
                                UpdateStudentDisplay();
                            }

                            // Update groups
                            if (updatedRoom.Groups != null)
                            {
                                CurrentClass!.Groups = updatedRoom.Groups;
                                OnPropertyChanged(nameof(CurrentClass));
                            }

                            // Update session and duration
                            if (updatedRoom.Session != null)
                            {
                                CurrentClass!.Session = updatedRoom.Session;
                                OnPropertyChanged(nameof(CurrentClass));
                            }
                            // The duration is copied unconditionally, unlike the nullable members
                            // above.
                            CurrentClass!.ClassDurationMinutes = updatedRoom.ClassDurationMinutes;
                            OnPropertyChanged(nameof(CurrentClass));

                            // Update notices
                            OnPropertyChanged(nameof(CurrentNotices));
                            // The notices themselves are not copied here; only their notifications
                            // are raised.
                            OnPropertyChanged(nameof(ClassNotice));
                            OnPropertyChanged(nameof(ClassNoticeTitle));
                            OnPropertyChanged(nameof(ClassNoticeCreatedAt));

                            // Update display properties
                            OnPropertyChanged(nameof(ClassName));
                            OnPropertyChanged(nameof(ClassDescription));
                            OnPropertyChanged(nameof(ClassSection));
                            OnPropertyChanged(nameof(OutlineText));
                            OnPropertyChanged(nameof(HasParticipatingStudents));
                            OnPropertyChanged(nameof(StudentsCount));
                            OnPropertyChanged(nameof(IsStandby));
                            OnPropertyChanged(nameof(StandbyVisibility));
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions thrown by subscribers are logged and swallowed, so a failing binding does not
        /// escape into repository callbacks or dispatched lambdas.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception ex)
            {
                Logger.E($"Exception in Detail View {ex}");
            }
        }

        /// <summary>
        /// The version is incremented first, so any notice update already queued fails its version
        /// check and is discarded. Each callback id is cleared after removal, so a second Dispose
        /// skips the callbacks.
        /// </summary>
        public void Dispose()
        {
            Interlocked.Increment(ref _noticeUpdateVersion);

            var liveKitService = ServiceProvider.LiveKitService;
            if (liveKitService != null)
            {
                liveKitService.ScreenShareAvailabilityChanged -= OnScreenShareAvailabilityChanged;
                liveKitService.RoomConnected -= RoomConnectedHandler;
                liveKitService.ParticipantConnected -= ParticipantConnectedHandler;
                liveKitService.ParticipantDisconnected -= ParticipantDisconnectedHandler;
            }

            if (!string.IsNullOrEmpty(_callbackId))
            {
                _repository?.RemoveCallback(_callbackId);
                _callbackId = null!;
            }
            if (!string.IsNullOrEmpty(_noticeCallbackId))
            {
                _repository?.RemoveCallback(_noticeCallbackId!);
                _noticeCallbackId = null;
            }
            if (!string.IsNullOrEmpty(_groupsCallbackId))
            {
                _repository?.RemoveCallback(_groupsCallbackId!);
                _groupsCallbackId = null;
            }
            if (!string.IsNullOrEmpty(_studentRefreshCallbackId))
            {
                _repository?.RemoveCallback(_studentRefreshCallbackId!);
                _studentRefreshCallbackId = null;
            }
            if (!string.IsNullOrEmpty(_deviceControlCallbackId))
            {
                _repository?.RemoveCallback(_deviceControlCallbackId!);
                _deviceControlCallbackId = null;
            }
        }

        /// <summary>
        /// All three handlers ignore their payload and recompute presence from the service's
        /// current participant list.
        /// </summary>
        private void RoomConnectedHandler(object? sender, HashSet<string> e) => OnLiveKitParticipantsChanged();

        private void ParticipantConnectedHandler(object? sender, string e) => OnLiveKitParticipantsChanged();

        private void ParticipantDisconnectedHandler(object? sender, string e) => OnLiveKitParticipantsChanged();

        /// <summary>
        /// After the request, the groups are read from the repository regardless of the response.
        /// They are applied to whichever CurrentClass is loaded when the dispatched lambda runs,
        /// and the student list is rebuilt.
        /// </summary>
        public async Task FetchGroupsAsync(string classroomId)
        {
            try {
                if (!string.IsNullOrEmpty(classroomId))
                {
                    var task = ServiceProvider.HttpTaskFactory.GetHttpTask(global::ClassControl.Domain.Enums.Http.HttpTaskType.GetGroupsByClassroomId);
                    task.SetBodyObject(new GetGroupsByClassroomIdTaskRequest { ClassroomId = classroomId });
                    var response = await task.Execute();
                    Logger.I($"FetchGroupsAsync - Response: {response}");
                    var groups = _repository!.GetGroupsForClassroom(classroomId);
                    // Update the ViewModel's CurrentClass.Groups on the UI thread
                    if (CurrentClass != null)
                    {
                        ServiceProvider.DispactcherQueue.DispatchToUIThread(() =>
                        {
                            CurrentClass.Groups = groups?.ToList() ?? new List<Domain.Models.Classroom.Group>();
                            
                            // Refresh student display after groups are loaded
                            UpdateStudentDisplay();
                            Logger.I($"FetchGroupsAsync - Updated groups, count: {groups?.Length ?? 0}");
                        });
                        
                    }
                }
                else
                {
                    Logger.E("Classroom ID is null or empty, skipping FetchGroupsAsync");
                }
            }
            catch (Exception ex)
            {
                Logger.E("Error executing FetchGroupsAsync: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the notices use case for the room id and only logs the response. An empty id is
        /// logged and skipped, and errors are caught so fire-and-forget callers never see them.
        /// </summary>
        public async Task FetchNoticesAsync(string roomId)
        {
            try
            {
                if (!string.IsNullOrEmpty(roomId))
                {
                    var task = ServiceProvider.HttpUseCaseFactory.GetHttpUseCase(Domain.Enums.Http.HttpUseCaseType.GetClassNotices);
                    task.SetDataObject(roomId);
                    var response = await task.Execute();
                    Logger.I($"Response For Notices: {response}");
                }
                else
                {
                    Logger.E("Room ID is null or empty, skipping NoticesTask execution");
                }
            }
            catch (Exception ex)
            {
                Logger.E("Error executing NoticesTask: " + ex.Message);
            }
        }
    }
}
