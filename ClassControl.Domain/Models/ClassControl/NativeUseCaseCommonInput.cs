/*
 * Input for native use cases, holding an optional string payload and a window handle. The
 * constructors set one, both or neither of them, and an unset handle stays nint.Zero.
 */
namespace ClassControl.Domain.Models.ClassControl
{
    public class NativeUseCaseCommonInput
    {
        public nint WindowHandle { get; set; } = nint.Zero;
        public string? data { get; set; }

        public NativeUseCaseCommonInput(string stringData)
        {
            data = stringData;
        }

        public NativeUseCaseCommonInput(nint windowHandle)
        {
            WindowHandle = windowHandle;
        }

        public NativeUseCaseCommonInput(string stringData, nint windowHandle)
        {
            data = stringData;
            WindowHandle = windowHandle;
        }

        public NativeUseCaseCommonInput(){}
    }
}
