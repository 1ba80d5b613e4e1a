/*
 * Tests the standard message dialogs and the enum combo box against a running Gtk. AnswerSoon
 * polls from the main loop for a visible message dialog and responds to it, which lets the modal
 * ShowStandardDialog return. Convert maps Gtk response codes to the dialog's own responses.
 * EnumComboBox lists Form members by their translated names in alphabetical order and raises
 * SelectionChanged for changes made in the widget, not when CurrentItem is set in code.
 */
using System;
using System.Linq;
using Gtk;
using Obrinex.Common.I18n;
using Obrinex.GtkExtensions.StandardDialogs;
using Obrinex.GtkExtensions.Widgets;
using Obrinex.GuiExtensions.Dialog;

namespace GtkExtensions.Tests
{
	public class DialogAndWidgetTests
	{
		// answers the first message dialog that shows up with the given button
		static void AnswerSoon(ResponseType response)
		{
			// Polls every 100 ms; returning true keeps the timer running until a visible dialog
			// appears, and false removes it after answering.
			GLib.Timeout.Add(100, () =>
			{
				var dialog = Window.ListToplevels().OfType<MessageDialog>().FirstOrDefault(d => d.Visible);
				if (dialog == null)
					return true;
				dialog.Respond(response);
				return false;
			});
		}

		[Fact]
		public void QuestionDialogReportsTheAnswer()
		{
			// Calling Init runs Gui's static constructor, which initialises the Gtk backend before
			// any widget is made.
			Gui.Init();
			var arg = new DialogArgsTempleate { StandardDialogType = StandardDialogType.QuestionDialog, Message = "Save & print?" };
			// Scheduled before the call because ShowStandardDialog blocks until the dialog gets a
			// response.
			AnswerSoon(ResponseType.Yes);
			StandardDialog.ShowStandardDialog(null, arg);
			Assert.Equal(DialogRespnseType.ResponseYes, arg.Response);

			// a dialog with a time-out closes itself without an answer
			arg = new DialogArgsTempleate { StandardDialogType = StandardDialogType.ErrorDialog, Message = "Failed", TimeOutMilliSeconds = 200 };
			// Nothing answers this dialog; its time-out closes it after 200 ms and the response
			// stays Unknown.
			StandardDialog.ShowStandardDialog(null, arg);
			Assert.Equal(DialogRespnseType.Unknown, arg.Response);

			// suppressed by "don't show again": answered Ok without showing anything
			arg = new DialogArgsTempleate { StandardDialogType = StandardDialogType.DontShowAgainQuestionDialog, DontShowAgain = true };
			StandardDialog.ShowStandardDialog(null, arg);
			Assert.Equal(DialogRespnseType.Ok, arg.Response);
		}

		[Theory]
		[InlineData(ResponseType.Yes, DialogRespnseType.ResponseYes)]
		[InlineData(ResponseType.Apply, DialogRespnseType.ResponseClose)]
		[InlineData(ResponseType.DeleteEvent, DialogRespnseType.Delete)]
		[InlineData(ResponseType.None, DialogRespnseType.Unknown)]
		public void GtkResponsesAreConverted(ResponseType response, DialogRespnseType expected)
		{
			Assert.Equal(expected, StandardDialog.Convert(response));
		}

		public enum Form
		{
			/// <summary>
			/// The attribute gives the singular and plural text shown for the member.
			/// </summary>
			[I18NEnumGetPluralString("Tablet", "Tablets")] Tablet,
			[I18NEnumGetPluralString("Capsule", "Capsules")] Capsule,
			[I18NEnumGetPluralString("Ampoule", "Ampoules")] Ampoule,
		}

		static string[] Rows(ComboBoxText combo)
		{
			var rows = new System.Collections.Generic.List<string>();
			// Returning false from the callback continues the walk, so every row's column-0 text
			// is collected.
			combo.Model.Foreach((model, path, iter) => { rows.Add((string) model.GetValue(iter, 0)); return false; });
			return rows.ToArray();
		}

		[Fact]
		public void EnumComboBoxShowsTranslatedMembersAndReportsTheSelection()
		{
			Gui.Init();
			var combo = new EnumComboBox<Form>(true);
			// Rows come in alphabetical order, not declaration order.
			Assert.Equal(new[] { "Ampoule", "Capsule", "Tablet" }, Rows(combo.GtkComboBox));

			int changes = 0;
			combo.SelectionChanged += (s, e) => changes++;
			// Index 1 in the sorted rows is "Capsule".
			combo.GtkComboBox.Active = 1;
			Assert.Equal(Form.Capsule, combo.CurrentItem);
			Assert.Equal(1, changes);

			combo.CurrentItem = Form.Tablet;
			// Tablet is the third sorted row, so setting it in code moves the active index to 2.
			Assert.Equal(2, combo.GtkComboBox.Active);
			Assert.Equal(1, changes); // set by the program, not by the user

			// Switching to plural relabels the rows and keeps their order.
			combo.IsPlural = true;
			Assert.Equal(new[] { "Ampoules", "Capsules", "Tablets" }, Rows(combo.GtkComboBox));
		}
	}
}
