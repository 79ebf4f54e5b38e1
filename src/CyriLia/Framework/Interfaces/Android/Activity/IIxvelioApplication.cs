namespace CyriLia.Framework.Interfaces.Android.Activity
{
    /// <summary>
    /// The app's Application as modules see it: the activity in front.
    /// </summary>
    public interface IIxvelioApplication
    {
        global::Android.Support.V4.App.FragmentActivity ActiveFragment { get; }
    }
}
