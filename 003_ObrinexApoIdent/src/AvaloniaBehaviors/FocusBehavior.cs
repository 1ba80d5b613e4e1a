/*
 * Moves keyboard focus to the attached control when a bound IsFocused value becomes true. When the
 * behavior is attached, it starts watching IsFocused. Each true value queues a focus request, and
 * false values do nothing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Threading;
using Avalonia.Xaml.Interactivity;
using System;

namespace Obrinex.ApoIdent.AvaloniaBehaviors
{
   /// <summary>
   /// Requests focus when an attached <see cref="Control"/> has its IsFocused property
   /// set to <em>true</em>.
   /// </summary>
   public class FocusBehavior : Behavior<Control>
   {
      /// <summary>Defines the <see cref="IsFocused"/> property.</summary>
      public static readonly StyledProperty<bool> IsFocusedProperty =
          AvaloniaProperty.Register<FocusBehavior, bool>(nameof(IsFocused), false, false, BindingMode.OneWay);

      public bool IsFocused
      {
         get => GetValue(IsFocusedProperty);
         set => SetValue(IsFocusedProperty, value);
      }

      protected override void OnAttached()
      {
         base.OnAttached();

         // GetObservable also emits the current value at once, so a value that is already true
         // focuses the control on attach.
         this.GetObservable(IsFocusedProperty).Subscribe(SetFocus);
      }

      private void SetFocus(bool value)
      {
         if (value && AssociatedObject != null)
         {
            // Background priority runs Focus after higher-priority dispatcher work queued before
            // it.
            Dispatcher.UIThread.InvokeAsync(() => AssociatedObject.Focus(), DispatcherPriority.Background);
         }
      }
   }
}
