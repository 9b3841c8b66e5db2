using ToastNotifications;
using ToastNotifications.Core;

namespace FenraTro
{
    public class ToastViewModel
    {
        private readonly Notifier _notifier = new Notifier();

        public void ShowInformation(string message, MessageOptions options) => _notifier.ShowInformation(message, options);
    }
}
