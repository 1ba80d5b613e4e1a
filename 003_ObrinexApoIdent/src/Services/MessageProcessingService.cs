using System;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Reflection.Metadata;

namespace Obrinex.ApoIdent.Services
{
    public partial class MessageProcessingService : ObservableObject, IDisposable
    {
        private readonly IDisposable _subscription;

        /// <summary>
        /// Every string published from now on is passed to SendMessage. Dispose ends the
        /// forwarding.
        /// </summary>
        public MessageProcessingService(MessagePublisher publisher)
        {
            _subscription = publisher.Messages.Subscribe(OnMessageReceived);
        }

        private void OnMessageReceived(string message)
        {
            SendMessage(message);
        }

        public void Dispose()
        {
            _subscription.Dispose();
        }
    }
}
