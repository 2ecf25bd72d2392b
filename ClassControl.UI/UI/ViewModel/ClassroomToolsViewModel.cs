/*
 * Tracks one classroom, chosen by ClassroomId, and exposes IsStandby for the tools UI. Setting
 * ClassroomId reloads the classroom from the repository. Two repository callbacks registered at
 * construction keep it current: a classroom-data change for the same key reloads the classroom,
 * and a device-control change only re-raises IsStandby, which reads the device-control data live
 * on every get. Both callbacks marshal their work to the UI thread through the dispatcher. Dispose
 * unregisters both callbacks and is guarded, so repeated calls do nothing.
 */
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.Classroom;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Provider;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ClassControl.UI.ViewModel;

public class ClassroomToolsViewModel : INotifyPropertyChanged, IDisposable
{
    private readonly IRepository _repository;
    private string? _callbackId = null;
    private string? _deviceControlCallbackId = null;

    private Classroom? _currentClass = null;

    public Classroom? CurrentClass => _currentClass;

    public event PropertyChangedEventHandler? PropertyChanged;

    private string? _classroomId = null;

    public string? ClassroomId
    {
        get => _classroomId;
        // Only a changed value triggers the reload, so assigning the same id again does not
        // re-query the repository.
        set { if (_classroomId != value) { _classroomId = value; OnPropertyChanged(); UpdateClassData(); } }
    }

    /// <summary>
    /// Computed on every read, not stored. It is false only when the class is loaded, InProgress,
    /// and its Id string equals the device-control classId. For example, an in-progress class with
    /// a different id, or missing device-control data (null classId), gives true.
    /// </summary>
    public bool IsStandby
    {
        get
        {
            if (_currentClass == null)
            {
                return true;
            }

            if (_currentClass.Status != ClassroomStatus.InProgress)
            {
                return true;
            }

            var controlClassData = _repository.GetDeviceControlClassData();

            var controlClassClassId = controlClassData?.classId;
            var currentClassId = _currentClass.Id.ToString();
            return currentClassId != controlClassClassId;
        }
    }

    private bool _isDisposed = false;

    public ClassroomToolsViewModel()
    {
        try
        {
            _repository = ServiceProvider.Repository;

            // Repository 콜백 초기화
            InitializeRepositoryCallback();
        }
        catch (Exception ex)
        {
            Logger.E($"[ClassroomToolsViewModel] Initialization error: {ex.Message}");
        }
    }

    private void InitializeRepositoryCallback()
    {
        try
        {
            // 콜백 등록
            _callbackId = _repository.AddCallback("ClassroomToolsViewModel",
                RepositoryCallbackType.ClassroomData,
                OnClassroomDataChanged);
            _deviceControlCallbackId = _repository.AddCallback("ClassroomToolsViewModel_DeviceControl",
                RepositoryCallbackType.DeviceControlClassData,
                OnDeviceControlClassDataChanged);

            Logger.I($"[ClassroomToolsViewModel] Repository callback initialized");
        }
        catch (Exception ex)
        {
            Logger.E($"[ClassroomToolsViewModel] Failed to initialize repository callback: {ex.Message}");
        }
    }

    private void OnDeviceControlClassDataChanged(DataChangedEventArgs<object> e)
    {
        // With no classroom chosen, the cached class is null and IsStandby is already true, so
        // there is nothing to refresh.
        if (string.IsNullOrEmpty(ClassroomId)) return;

        ServiceProvider.DispactcherQueue.DispatchToUIThread(() =>
        {
            OnPropertyChanged(nameof(IsStandby));
        });
    }

    private void OnClassroomDataChanged(DataChangedEventArgs<object> e)
    {
        if (string.IsNullOrEmpty(ClassroomId)) return;

        // Changes to other classrooms arrive through this same callback type; only the entry keyed
        // by the current ClassroomId matters.
        if (e.Key != ClassroomId) return;

        ServiceProvider.DispactcherQueue.DispatchToUIThread(() =>
        {
            UpdateClassData();
        });
    }

    private void UpdateClassData()
    {
        try
        {
            // Clearing the id also drops the cached class, which makes IsStandby true.
            if (string.IsNullOrEmpty(ClassroomId))
            {
                _currentClass = null;
            }
            else
            {
                // Repository를 통해 최신 클래스 데이터 조회
                _currentClass = _repository.GetRoomById(ClassroomId);
            }

            // IsStandby 프로퍼티가 변경되었음을 알림
            OnPropertyChanged(nameof(IsStandby));

            // Reading IsStandby here queries the device-control data once more, only for the log
            // line.
            Logger.D($"[ClassroomToolsViewModel] Updated class data for {Logger.MaskId(ClassroomId)}, Status: {_currentClass?.Status}, IsStandby: {IsStandby}");
        }
        catch (Exception ex)
        {
            Logger.E($"[ClassroomToolsViewModel] Error updating class data: {ex.Message}");
        }
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Repository 콜백 정리
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;

        // Ids are set to null after removal, so each registration is removed at most once.
        if (!string.IsNullOrEmpty(_callbackId))
        {
            _repository.RemoveCallback(_callbackId);
            _callbackId = null;
        }

        if (!string.IsNullOrEmpty(_deviceControlCallbackId))
        {
            _repository.RemoveCallback(_deviceControlCallbackId);
            _deviceControlCallbackId = null;
        }

        Logger.I($"[ClassroomToolsViewModel] Disposed");
    }
}
