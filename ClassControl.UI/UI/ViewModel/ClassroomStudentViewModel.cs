/*
 * Wraps one ClassroomStudent record for UI binding, passing its identity, status and name straight
 * through and adding two view-only flags. IsMe and IsInLiveKitRoom are settable state held by this
 * object. Each setter notifies only on a real change, and also notifies the computed property that
 * depends on it: DisplayName or Opacity.
 */
using ClassControl.Domain.Models.ControlList;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ClassControl.UI.ViewModel;

public class ClassroomStudentViewModel : INotifyPropertyChanged
{
    public ClassroomStudent Student { get; }
    private readonly string _meSuffix;

    public ClassroomStudentViewModel(ClassroomStudent student, string? meSuffix = null)
    {
        Student = student;
        // A null suffix becomes empty, so DisplayName then equals StudentName even when IsMe is
        // true.
        _meSuffix = meSuffix ?? string.Empty;
    }

    public Guid Id => Student.Id;

    public Guid StudentId => Student.StudentId;

    public string Status => Student.Status;

    public DateTime AddedAt => Student.AddedAt;

    public string StudentName => Student.StudentName;

    private bool _isMe = false;

    public bool IsMe
    {
        get => _isMe;
        set
        {
            if (_isMe != value)
            {
                _isMe = value;
                OnPropertyChanged(nameof(IsMe));
                // DisplayName is computed from IsMe, so bindings on it must be told to re-read it.
                OnPropertyChanged(nameof(DisplayName));
            }
        }
    }

    public string DisplayName => IsMe ? StudentName + _meSuffix : StudentName;

    private bool _isInLiveKitRoom = false;

    /// <summary>
    /// 학생이 LiveKit 방에 있는지 여부
    /// false인 경우 투명도 40%로 표시
    /// </summary>
    public bool IsInLiveKitRoom
    {
        get => _isInLiveKitRoom;
        set
        {
            if (_isInLiveKitRoom != value)
            {
                _isInLiveKitRoom = value;
                OnPropertyChanged(nameof(IsInLiveKitRoom));
                // Opacity has no setter of its own and is refreshed only through this
                // notification.
                OnPropertyChanged(nameof(Opacity));
            }
        }
    }

    /// <summary>
    /// UI에서 바인딩할 투명도
    /// false: 0.4 (40% 투명도)
    /// true: 1.0 (100% 투명도)
    /// </summary>
    public double Opacity => IsInLiveKitRoom ? 1.0 : 0.4;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
