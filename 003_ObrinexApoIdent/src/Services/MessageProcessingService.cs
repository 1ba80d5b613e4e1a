/*
 * Forwards every string pushed through MessagePublisher to the default WeakReferenceMessenger as a
 * ValueChangedMessage, and also lets other code send values of any type the same way. The
 * subscription is made in the constructor and ends on Dispose.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Reflection.Metadata;

namespace Obrinex.ApoIdent.Services
{
    public partial class MessageProcessingService : ObservableObject, IDisposable
    {
        private readonly IDisposable _subscription;

        public MessageProcessingService(MessagePublisher publisher)
        {
            // Delivery starts here; until Dispose runs, each Publish call reaches
            // OnMessageReceived.
            _subscription = publisher.Messages.Subscribe(OnMessageReceived);
        }

        private void OnMessageReceived(string message)
        {
            // T is inferred as string here, so only recipients registered for
            // ValueChangedMessage<string> receive published messages.
            SendMessage(message);
        }

        /// <summary>
        /// Sends value as ValueChangedMessage&lt;T&gt; on the default messenger, to every recipient
        /// registered for that message type.
        /// </summary>
        public void SendMessage<T>(T value)
        {
            WeakReferenceMessenger.Default.Send(new ValueChangedMessage<T>(value));
        }

        public void Dispose()
        {
            // After this, published strings no longer reach the messenger.
            _subscription.Dispose();
        }
    }
}
