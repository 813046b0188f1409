using Android.App;
using Android.OS;
using Android.Content.PM;
namespace CalveVan.Droid
{
	/// <summary>
	/// Subclasses that call this OnCreate are fixed to portrait orientation after base creation.
	/// </summary>
	public abstract class MyActivity: Activity
	{
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RequestedOrientation = ScreenOrientation.Portrait;
        }
	}
}
