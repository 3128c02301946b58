namespace Order
{
    /// <summary>The loading animation of the report pages (their XAML names it in namespace Order): the shared GIF image.</summary>
    public class GifImage : CommonControl.GifImage
    {
    }
}
