/*
 * Pushes each published string straight to the current subscribers of Messages; a subscriber added
 * later gets no earlier messages.
 */
using System;
using System.Reactive.Subjects;

namespace Obrinex.ApoIdent.Services
{
    public class MessagePublisher
    {
        private readonly Subject<string> _subject = new();

        public IObservable<string> Messages => _subject;

        public void Publish(string message)
        {
            _subject.OnNext(message);
        }
    }
}
