/*
 * Shows a modal prompt with a picture asking the user to apply a reference, and turns any answer
 * other than Ok into an exception. The public Run picks the text for the animation state and
 * builds the dialog into the static Dialog property. The private Run shows it, disposes it and
 * clears the property again, so Dialog is non-null only while the prompt is up.
 */
using Gtk;

using Obrinex.GuiExtensions.Dialog;
using Obrinex.GtkExtensions.IconHelper;
using Obrinex.Unix;
using System;

namespace Obrinex.GtkExtensions.Widgets {

    /// <summary>
    /// A simple dialog for asking to remind the measurement.
    ///
    /// This file is formatted with Artistic Style 3.4. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public static class FinderReferenceDialog {

        public static void Run ( Window parent, AnimationState state, int button_height = -1  ) {

            string text = String.Empty;
            switch ( state ) {
                case AnimationState.ReadyForBlackReference:
                    text = Catalog.GetString ( "\n\n\nPlease apply the Black Reference." );
                    break;
                case AnimationState.ReadyForWhiteReference:
                    text = Catalog.GetString ( "\n\n\nPlease apply the White Reference." );
                    break;
                case AnimationState.ReadyForWhiteInsertReference:
                    text = Catalog.GetString ( "\n\n\nPlease apply the Sample Insert White Reference." );
                    break;
                default:
                    // Only the three reference states are accepted; any other state throws before
                    // a dialog is created.
                    throw new System.Exception ( Catalog.GetString ( "FinderMessageDialog: Invalid reference type." ) );
            }

            Dialog = new MessageDialog( parent, DialogFlags.Modal, MessageType.Other, ButtonsType.None, text );

            Dialog.Image = IconHelper.IconHelper.GetImage( state, 150, 150 );
            Dialog.Image.Show();
            Dialog.WindowPosition = WindowPosition.CenterOnParent;
            Dialog.AddButton ( Stock.Cancel, ResponseType.Cancel )           ;
            // Ok gets the focus, so a plain Return press activates it.
            Dialog.AddButton ( Stock.Ok, ResponseType.Ok ).HasFocus = true;

            if ( parent != null && parent.IconList != null && parent.IconList.Length > 0 ) {
                Dialog.IconList = parent.IconList;
            }

            // A height of zero or less keeps the default button height.
            if ( button_height > 0 ) {
                foreach ( var widget in Dialog.ActionArea.Children ) {
                    if ( widget is Button ) {
                        widget.HeightRequest = button_height;
                    }
                }
            }

            // The shared handler marks a Return key as handled when it ends a fast key sequence
            // from a scanner, so such input does not activate the focused Ok button.
            Dialog.KeyPressEvent += KeyPressEvaluation.OnKeyOrScanPressed;
            Run();
        }

        private static void Run() {

            var response = ( ResponseType )Dialog.Run();
            Dialog.Dispose();
            Dialog                      = null;

            // None, which a Gtk dialog run returns when the dialog is destroyed without a
            // response, also counts as finished; Cancel or closing the window throws.
            if ( response == ResponseType.Ok || response == ResponseType.None  ) {
                return;
            }

            throw new System.Exception ( Catalog.GetString ( "Recalibration procedure was not finished. Please repeat the measurement." ) );
        }

        public static MessageDialog Dialog { get; private set; }
    }
}
