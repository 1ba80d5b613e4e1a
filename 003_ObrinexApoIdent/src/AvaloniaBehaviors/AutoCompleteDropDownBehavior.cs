/*
 * Connects an AutoCompleteBox's drop-down state to a bindable attached property. Setting IsEnabled
 * to true adds a TemplateApplied handler to the box, and setting it to false removes it. Once a
 * template is applied, the handler finds the template's popup and copies each change of its IsOpen
 * value into IsDropDownOpen. Because IsDropDownOpen binds OneWayToSource, a bound view-model
 * property follows the drop-down's real open state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;

namespace Obrinex.ApoIdent.AvaloniaBehaviors
{
   public static class AutoCompleteDropDownBehavior
   {
      /// <summary>
      /// Turns the behavior on or off for a box, with default false. It binds OneWay, so only the
      /// view model drives it.
      /// </summary>
      public static readonly AttachedProperty<bool> IsEnabledProperty =
          AvaloniaProperty.RegisterAttached<AutoCompleteBox, bool>(
              "IsEnabled",
              typeof(AutoCompleteDropDownBehavior),
              false,
              false,
              BindingMode.OneWay);

      /// <summary>
      /// Reports whether the drop-down is open. It binds OneWayToSource, so values written here by
      /// the popup handler flow out to the bound source.
      /// </summary>
      public static readonly AttachedProperty<bool> IsDropDownOpenProperty =
          AvaloniaProperty.RegisterAttached<AutoCompleteBox, bool>(
              "IsDropDownOpen",
              typeof(AutoCompleteDropDownBehavior),
              false,
              false,
              BindingMode.OneWayToSource);

      public static void SetIsEnabled(AutoCompleteBox element, bool value)
      {
         element.SetValue(IsEnabledProperty, value);
      }

      public static bool GetIsEnabled(AutoCompleteBox element)
      {
         return element.GetValue(IsEnabledProperty);
      }

      public static bool GetIsDropDownOpen(AutoCompleteBox element)
      {
         return element.GetValue(IsDropDownOpenProperty);
      }

      public static void SetIsDropDownOpen(AutoCompleteBox element, bool value)
      {
         element.SetValue(IsDropDownOpenProperty, value);
      }

      static AutoCompleteDropDownBehavior()
      {
         // Runs whenever IsEnabled changes on any AutoCompleteBox.
         IsEnabledProperty.Changed.AddClassHandler<AutoCompleteBox>((acb, args) =>
         {
            bool newValue = (bool)args.NewValue;
            if (newValue)
            {
               acb.TemplateApplied += OnTemplateApplied;
            }
            else
            {
               acb.TemplateApplied -= OnTemplateApplied;
            }
         });
      }

      /// <summary>
      /// Called on each template application of an enabled box. It exits quietly if the sender is
      /// not an AutoCompleteBox or the template has no popup named PART_Popup.
      /// </summary>
      private static void OnTemplateApplied(
         object sender,
         TemplateAppliedEventArgs event_args)
      {
         if (sender is not AutoCompleteBox auto_complete_box)
            return;

         var popup = event_args.NameScope.Find<Popup>("PART_Popup");

         if (popup == null)
            return;

         // The lambda captures the box, so each popup reports to its own box, and only IsOpen
         // changes are forwarded.
         popup.PropertyChanged += (_, args) =>
         {
            if (args.Property == Popup.IsOpenProperty)
            {
               SetIsDropDownOpen(auto_complete_box, (bool)args.NewValue);
            }
         };
      }
   }
}
