/*
 * Maps a ClassControlUseCaseType to a newly built native use case, injecting the shared repository
 * and native task factory, plus the foreground app service for the lock and unlock pair. Every
 * call builds a fresh instance, so state such as a remembered app lasts only as long as the caller
 * keeps the returned object. Both public overloads go through GetUseCaseInternal and then check
 * the requested generic interface, throwing ArgumentException on a mismatch or an unmapped type.
 */
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Business.UseCase.NativeUseCase;
using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.ClassControl;
using System;


namespace ClassControl.Business.UseCase.NativeUseCase
{
    // Factory for creating native use cases based on type
    public class NativeUseCaseFactory : INativeUseCaseFactory
    {
        private readonly IRepository _repository;
        private readonly INativeTaskFactory _nativeTaskFactory;
        private readonly IForegroundAppService _foregroundAppService;

        public NativeUseCaseFactory(
            IRepository repository,
            INativeTaskFactory nativeTaskFactory,
            IForegroundAppService foregroundAppService)
        {
            // Null dependencies fail here at construction rather than later inside a use case.
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _nativeTaskFactory = nativeTaskFactory ?? throw new ArgumentNullException(nameof(nativeTaskFactory));
            _foregroundAppService = foregroundAppService ?? throw new ArgumentNullException(nameof(foregroundAppService));
        }

        /// <summary>
        /// Returns object because the mapped use cases have different types; the public overloads
        /// do the typed check.
        /// </summary>
        private object GetUseCaseInternal(ClassControlUseCaseType useCaseType)
        {
            // GET_FOCUS and AppFocusCollapsToTaskBar share WindowCommandUseCase, differing only in
            // their label and the delegate run on a window handle; the minimize delegate reports
            // success as whether the handle still names a window after SW_MINIMIZE.
            return useCaseType switch
            {
                ClassControlUseCaseType.LockScreen => new LockScreenUseCase(_repository, _nativeTaskFactory, _foregroundAppService),
                ClassControlUseCaseType.UnlockScreen => new UnlockScreenUseCase(_repository, _nativeTaskFactory, _foregroundAppService),
                ClassControlUseCaseType.OpenAppUseCase => new OpenAppUseCase(_repository, _nativeTaskFactory),
                ClassControlUseCaseType.BlockExit => new BlockExitUseCase(_repository, _nativeTaskFactory),
                ClassControlUseCaseType.AllowExit => new AllowExitUseCase(_repository, _nativeTaskFactory),
                ClassControlUseCaseType.AllowMinimizeOwnApplication => new AllowMinimizeOwnApp(_repository, _nativeTaskFactory),
                ClassControlUseCaseType.GET_FOCUS => new WindowCommandUseCase(_repository, _nativeTaskFactory, "GET_FOCUS", NativeMethods.SetForegroundWindow),
                // ShowWindow returns whether the window was visible before, not success
                ClassControlUseCaseType.AppFocusCollapsToTaskBar => new WindowCommandUseCase(_repository, _nativeTaskFactory, "AppFocusCollapsToTaskBar",
                    hWnd => { NativeMethods.ShowWindow(hWnd, NativeMethods.SW_MINIMIZE); return NativeMethods.IsWindow(hWnd); }),
                _ => throw new ArgumentException($"Unsupported use case type: {useCaseType}")
            };
        }

        public INativeUseCase<NativeUseCaseCommonInput, NativeUseCaseOutput> GetUseCase(ClassControlUseCaseType useCaseType)
        {
            var useCase = GetUseCaseInternal(useCaseType);
            // This overload fixes the common input and output pair; a use case built with other
            // generic arguments ends in the exception below.
            if (useCase is INativeUseCase<NativeUseCaseCommonInput, NativeUseCaseOutput> typedUseCase)
            {
                return typedUseCase;
            }
            throw new ArgumentException($"Invalid generic types for usecase type: {useCaseType}");
        }

        /// <summary>
        /// Lets callers request use cases whose input or output types differ from the common pair.
        /// </summary>
        public INativeUseCase<TInput, TOutput> GetUseCase<TInput, TOutput>(ClassControlUseCaseType useCaseType)
        {
            var useCase = GetUseCaseInternal(useCaseType);
            if (useCase is INativeUseCase<TInput, TOutput> typedUseCase)
            {
                return typedUseCase;
            }
            throw new ArgumentException($"Invalid generic types for use case type: {useCaseType}");
        }
    }
}
