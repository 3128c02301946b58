namespace WebView2WidgetWrapper.Interfaces
{
    /// <summary>
    /// A page parameter object that goes into the URL fragment as JSON (WebView2Widget.GetUrl).
    /// </summary>
    public interface IJsonSerializable
    {
        string ToJsonString();
    }
}
