// Stand-in for the AndHUD library (no NuGet package here): the HUD shows on the device's screen print.
using Android.Content;

namespace AndroidHUD
{
    public enum MaskType
    {
        None = 1,
        Clear,
        Black
    }

    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        public void Show(Context context, string status, int progress, MaskType maskType) => Device.SetHud(status);

        public void Dismiss(Context context) => Device.SetHud(null);
    }
}
