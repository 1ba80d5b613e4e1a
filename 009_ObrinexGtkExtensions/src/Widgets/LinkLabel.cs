/*
 * Turns an existing label into a clickable, underlined, blue link. The constructor underlines the
 * text, colours it, and moves the label from its Alignment parent into a new EventBox placed in
 * that Alignment. It then hooks up the click and hover handlers; the hover setup needs the
 * EventBox built by MakeClickable, so this order must stay. Clicked fires on a left-button release
 * while the label is sensitive.
 */
using Gdk;
using Gtk;
using System;

namespace Obrinex.GtkExtensions.Widgets {

    /// <summary>
    /// This file is formatted with Artistic Style 3.4. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public class LinkLabel {
        public event EventHandler Clicked;

        public LinkLabel ( Label label  ) {
            GtkLabel = label;
            FormatText ( GtkLabel.LabelProp );
            FgColor  = new Gdk.Color ( 0, 0, 255 );
            MakeClickable();
            ActivateMouseOver();
        }

        private void FormatText ( string text ) {
            text = text ?? string.Empty;
            // Text that already holds an underline tag is used as given and other text is wrapped,
            // so null becomes an empty underlined label. The text is set as markup, so it must be
            // valid Pango markup.
            if ( !text.Contains ( "<u>" ) ) {
                text = "<u>" + text + "</u>";
            }
            GtkLabel.Markup = text;
            GtkLabel.UseMarkup = true;
        }

        private void MakeClickable() {

            // The label needs an Alignment parent; anything else, including no parent, throws
            // before the label is moved.
            var align = GtkLabel.Parent as Container;
            if ( !(align is Alignment) ) {
                throw ( new Exception ( "LinkLabel: use for the widget a Gtk.Alignment as parent object." ) );
            }

            align.Remove ( GtkLabel );

            GtkEventBox     = new EventBox();
            GtkEventBox.Add ( GtkLabel );
            align.Add ( GtkEventBox );
            // The EventBox receives the pointer events that a plain label does not get.
            GtkEventBox.AddEvents ( ( int )Gdk.EventType.ButtonRelease );
            GtkEventBox.ButtonReleaseEvent += OnInternalButtonReleaseEvent;

            align.ShowAll();
            GtkEventBox.ShowAll();
            GtkLabel.ShowAll();
        }

        private void ActivateMouseOver() {

            GtkEventBox.AddEvents ( ( int )Gdk.EventType.EnterNotify );
            // The new cursor is passed in the sender argument of SetCursor.
            GtkEventBox.EnterNotifyEvent += ( _, _ ) => {
                SetCursor ( new Cursor ( Display.Default, CursorType.Hand2 ),
                            EventArgs.Empty  );
            };

            GtkEventBox.AddEvents ( ( int )Gdk.EventType.LeaveNotify );
            GtkEventBox.LeaveNotifyEvent += ( _, _ ) => {
                SetCursor ( new Cursor ( Display.Default, CursorType.Arrow ),
                            EventArgs.Empty );
            };
        }

        // There will be infinite loops if cursor is set to eventbox and to label widgets, so one Cursorobject should set to every nested EventBox and Label.
        private void SetCursor ( object sender, EventArgs event_args ) {

            // A label has no GdkWindow of its own, so this is the window of its windowed ancestor,
            // the EventBox; before realization there is none and nothing changes.
            if ( GtkLabel.Window == null ) {
                return;
            }

            if ( !GtkLabel.IsRealized ) {
                return;
            }

            // An insensitive label always shows the normal arrow, whatever cursor was passed.
            if ( !GtkLabel.Sensitive ) {
                GtkLabel.Window.Cursor = new Cursor ( Display.Default, CursorType.Arrow );
                return;
            }

            GtkLabel.Window.Cursor = sender as Cursor;
        }

        private void OnInternalButtonReleaseEvent ( object sender, ButtonReleaseEventArgs event_args ) {

            if ( !GtkLabel.Sensitive ) {
                return;
            }

            // Button 1 is the primary mouse button; other buttons are ignored.
            if ( event_args.Event.Button == 1 ) {
                Clicked?.Invoke ( this, EventArgs.Empty );
            }
        }

        public Gdk.Color BgColor {
            // Sets the EventBox background, which is the area behind the label text.
            set    { GtkEventBox.ModifyBg ( StateType.Normal, value ); }
        }

        public Gdk.Color FgColor {
            set {
                WidgetColor.SetFontColor ( GtkLabel, value ); }
        }

        public string Text {
            set { FormatText ( value ); }
        }

        public string Tooltip {
            set { GtkLabel.TooltipText = value; }
        }

        public bool Sensitive {
            set { GtkLabel.Sensitive = value; }
        }

        public bool Visible {
            set { GtkLabel.Visible = value; }
        }

        /// <summary>
        /// Reads the current allocation, so the value reflects the real size only after the label
        /// has been laid out.
        /// </summary>
        public int Width {
            get { return GtkLabel.Allocation.Width; }
        }

        private Label GtkLabel { get; set; }
        private EventBox GtkEventBox { get; set; }
    }
}
