/*
 * Adds a way to run a callback for one named property change and later detach it. Subscribe wraps
 * the callback in a PropertyChanged handler. It returns a DisposableAction whose Dispose removes
 * that handler.
 */
using System;
using System.ComponentModel;

namespace Obrinex.ApoIdent.Services
{
   public static class PropertyChangedExtensions
   {
      public static IDisposable Subscribe(this INotifyPropertyChanged source, string propertyName, Action handler)
      {
         System.ComponentModel.PropertyChangedEventHandler eventHandler = null;
         eventHandler = (s, e) =>
         {
            // A null or empty property name is also accepted, since that name signals that all
            // properties changed.
            if (e.PropertyName == propertyName || string.IsNullOrEmpty(e.PropertyName))
               handler();
         };

         source.PropertyChanged += eventHandler;

         return new DisposableAction(() => source.PropertyChanged -= eventHandler);
      }
   }

   /// <summary>
   /// Runs the given action on the first Dispose only.
   /// </summary>
   public sealed class DisposableAction(Action dispose) : IDisposable
   {
      private Action _dispose = dispose;

      public void Dispose()
      {
         _dispose?.Invoke();
         // Setting the field to null makes later Dispose calls do nothing.
         _dispose = null;
      }
   }
}
