/*
 * Shows and hides a busy indicator, and a progress indicator with a tip and integer progress
 * updates.
 */
namespace MelviRix.Monitor
{
    public interface IBusyIndicator
    {
        void ShowBusyIndicator();
        void HideBusyIndicator();

        void ShowProgressIndicator(string tip);
        void HideProgressIndicator();
        void UpdateProgressIndicator(int progress, string tip = "");
    }
}
