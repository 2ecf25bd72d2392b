using Microsoft.UI.Xaml.Resources;

namespace ClassControl.CommonUtils.Helpers;

/// <summary>
/// XAML의 {CustomResource KEY} 값을 RESW 문자열에서 찾아 줍니다.
/// </summary>
public class XamlResourceLoader : CustomXamlResourceLoader
{
    protected override object GetResource(string resourceId, string objectType, string propertyName, string propertyType)
    {
        return ResourceHelper.GetString(resourceId) ?? resourceId;
    }
}
