using System;
using System.Windows.Input;

namespace ClassControl.UI.ViewModel;

/// <summary>
/// 중계 명령 클래스
/// </summary>
public class RelayCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool>? _canExecute;

    /// <summary>
    /// RelayCommand 생성자
    /// </summary>
    /// <param name="execute">실행할 액션</param>
    /// <param name="canExecute">실행 가능 여부를 확인하는 함수</param>
    public RelayCommand(Action execute, Func<bool>? canExecute = null)
    {
        // A null action fails at construction rather than at first Execute.
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    /// <summary>
    /// 실행 상태 변경 이벤트
    /// </summary>
    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// 실행 가능 여부 확인
    /// </summary>
    /// <param name="parameter">매개변수</param>
    /// <returns>실행 가능 여부</returns>
    public bool CanExecute(object? parameter)
    {
        // With no predicate given, the command can always execute.
        return _canExecute?.Invoke() ?? true;
    }

    /// <summary>
    /// 명령 실행
    /// </summary>
    /// <param name="parameter">매개변수</param>
    public void Execute(object? parameter)
    {
        // CanExecute is not checked here, so a direct caller can run the action even when the
        // predicate is false.
        _execute();
    }
}
