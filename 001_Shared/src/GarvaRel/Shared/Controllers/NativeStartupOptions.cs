namespace GarvaRel.Shared.Controllers
{
    // What the host app was started or resumed with: a tapped e-mail verification link or a tapped notification.
    public class NativeStartupOptions
    {
        public bool EmailClicked { get; set; }
        public bool NotificationClicked { get; set; }
    }
}
