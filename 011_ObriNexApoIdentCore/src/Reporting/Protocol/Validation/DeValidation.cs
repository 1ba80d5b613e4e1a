/*
 * Renders a German-language validation section of a PDF report: a header with the classification
 * and module version, a results table, a sample-count summary, the three nearest neighbouring
 * substances and a demarcation table. Draw runs these steps in an order that matters, because the
 * results step sums the A, B and C batch counts into properties that the summary step prints.
 * Every step writes through the Layout of the PdfArgs given to the constructor, so each one starts
 * at the position and font the previous one left. When a demarcation row no longer fits, the table
 * step closes the page, and AppendValidationPage continues from that row on a new page.
 */
using System.Collections.Generic;

using Obrinex.AnalysisModule.Identification;
using Obrinex.PdfLib;
using Obrinex.ApoIdentCore.Reporting.ReportData;
using Obrinex.ApoIdentCore.Reporting.Protocol.Footer;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Validation
{
    public class DeValidation
    {
        #region public

        /// <summary>
        /// Fixes the styling that all tables share: a 0.5 border, top padding 2 and bottom padding
        /// 4. Data rows reduce the bottom padding to 2. Only the results table passes this border
        /// width to PdfTable; the other tables pass 0 and draw their own rules.
        /// </summary>
        public DeValidation(PdfArgs args)
        {
            TableBorderWidth = 0.5;
            TableTopCellPadding = 2.0;
            TableBottomCellPadding = 4.0;
            Args = args;
        }

        /// <summary>
        /// The batch counters start at zero and are only ever added to, so the summary figures
        /// assume Draw runs once on a fresh instance.
        /// </summary>
        public void Draw()
        {
            CreateValidationHeader();

            // Must run before CreateValidationTestResult, which prints the counters this call
            // fills.
            CreateValidationTableResult();
            CreateValidationTestResult();
            CreateValidationDistanceTable();
            CreateValidationDemarcationTable();
        }

        #endregion

        #region private

        /// <summary>
        /// Writes three label and value pairs, each on one line. The label is drawn in regular
        /// Helvetica, its width plus one space is measured in that font, and the bold value starts
        /// at that X. AppendValidationPage reuses this method as the header of each continuation
        /// page.
        /// </summary>
        private void CreateValidationHeader()
        {
            Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, Args.ReferenceFontSize, PdfColors.Black);
            Text = "Validierungs-Informationen zum Datenbankeintrag";
            Layout.AddParagraph(Text);

            // Moves down past the paragraph just drawn plus six reference line distances. The same
            // pattern, with other multipliers, spaces every block below.
            Layout.Feed(Layout.ParagraphBoundingBox.Height + 6.0 * Args.ReferenceLineDistance);

            Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);
            Text = "Substanz/Substanzgruppe:";
            Layout.AddParagraph(Text);

            // Measured before the switch to bold, so the width matches the font the label was
            // drawn in.
            double textLength = Layout.MeasureString(Text + " ");
            Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, Args.ReferenceFontSize, PdfColors.Black);

            // XPosition is set absolutely, so the value lands right after the label only when the
            // label began at X 0. The later lines reset X to 0 first.
            Layout.XPosition = textLength;
            Text = Info.ValidationReportInfo.ClassificationName;
            Layout.AddParagraph(Text);

            Layout.Feed(Layout.ParagraphBoundingBox.Height + 6.0 * Args.ReferenceLineDistance);

            Layout.XPosition = 0;
            Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);
            Text = "IdentModul:";
            Layout.AddParagraph(Text);

            textLength = Layout.MeasureString(Text + " ");
            Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, Args.ReferenceFontSize, PdfColors.Black);

            Layout.XPosition = textLength;
            Text = Info.AnalysisModuleVersion;
            Layout.AddParagraph(Text);

            Layout.Feed(Layout.ParagraphBoundingBox.Height + 6.0 * Args.ReferenceLineDistance);
        }

        /// <summary>
        /// Builds a 5 by 5 table. Row 0 holds the column headings, row 1 the acceptance criteria,
        /// and rows 2 to 4 the figures for validation types A, B and C. Rows 0 and 1 are bold.
        /// Column 0 is left aligned and every other column is right aligned.
        /// </summary>
        private void CreateValidationTableResult()
        {
            TableCells = new PdfTableStringCell[5, 5];

            for (int i = 0; i < TableCells.GetLength(0); i++)
            {
                for (int j = 0; j < TableCells.GetLength(1); j++)
                {
                    TableCells[i, j] = new PdfTableStringCell();
                    TableCells[i, j].FontSize = Args.ReferenceFontSize;

                    if (i == 0 || i == 1)
                    {
                        TableCells[i, j].FontType = PdfFontTypes.HELVETICA_BOLD;
                    }
                    else
                    {
                        TableCells[i, j].FontType = PdfFontTypes.HELVETICA;
                    }

                    if (j == 0)
                    {
                        TableCells[i, j].Align = PdfTextAlignments.Left;
                    }
                    else if (j == 1)
                    {
                        TableCells[i, j].Align = PdfTextAlignments.Right;
                    }
                    else if (i == 1)
                    {
                        TableCells[i, j].Align = PdfTextAlignments.Right;
                    }
                    else
                    {
                        TableCells[i, j].Align = PdfTextAlignments.Right;

                    }
                }
            }

            var validationReportInfo = Info.ValidationReportInfo;

            // Headings are padded with newlines and blank lines so that each cell of row 0 carries
            // three lines of text.
            TableCells[0, 0].Value = "Validierungsergebnisse\n \n ";
            TableCells[0, 1].Value = " Anzahl\nunabhängiger\nProben";
            TableCells[0, 2].Value = "Falsch-\npositive\nErgebnis";
            TableCells[0, 3].Value = " \n \nSpezifität";
            TableCells[0, 4].Value = " \nErkennungs-\nrate";

            TableCells[1, 0].Value = "Kriterium";
            TableCells[1, 1].Value = " ";
            TableCells[1, 2].Value = "=0";
            TableCells[1, 3].Value = "=100%";
            TableCells[1, 4].Value = ">=85%";

            // Each substance maps a validation type to a count stored as a string, and the three
            // counts are summed over all substances. int.Parse throws if a stored count is not a
            // plain integer, and that exception propagates out of Draw.
            foreach (var substance in validationReportInfo.UsedBatchesTable.Substances.Keys)
            {
                var type = validationReportInfo.UsedBatchesTable.Substances[substance][ValidationReportInfo.ValidationTypes.A];
                NumberOfA_Batches += int.Parse(type);

                type = validationReportInfo.UsedBatchesTable.Substances[substance][ValidationReportInfo.ValidationTypes.B];
                NumberOfB_Batches += int.Parse(type);

                type = validationReportInfo.UsedBatchesTable.Substances[substance][ValidationReportInfo.ValidationTypes.C];
                NumberOfC_Batches += int.Parse(type);
            }

            // The type A and B rows show their own count out of the A plus B total; for example, A
            // 12 and B 8 give "12 von 20" and "8 von 20". The type C row shows only its own count,
            // because C is not part of that total.
            TableCells[2, 0].Value = "Aufbau der Datenbank (Typ A)";
            TableCells[2, 1].Value = string.Format("{0} von {1}", NumberOfA_Batches, NumberOfA_Batches + NumberOfB_Batches);
            TableCells[2, 2].Value = validationReportInfo.ValidationsTable.FalsePositive[ValidationReportInfo.ValidationTypes.A];
            TableCells[2, 3].Value = validationReportInfo.StatisticsTable.Specificities[ValidationReportInfo.ValidationTypes.A];
            TableCells[2, 4].Value = validationReportInfo.StatisticsTable.DetectionRates[ValidationReportInfo.ValidationTypes.A];

            TableCells[3, 0].Value = "Validierung (Typ B)";
            TableCells[3, 1].Value = string.Format("{0} von {1}", NumberOfB_Batches, NumberOfA_Batches + NumberOfB_Batches);
            TableCells[3, 2].Value = validationReportInfo.ValidationsTable.FalsePositive[ValidationReportInfo.ValidationTypes.B];
            TableCells[3, 3].Value = validationReportInfo.StatisticsTable.Specificities[ValidationReportInfo.ValidationTypes.B];
            TableCells[3, 4].Value = validationReportInfo.StatisticsTable.DetectionRates[ValidationReportInfo.ValidationTypes.B];

            TableCells[4, 0].Value = "Felddaten zur Optimierung (Typ C)";
            TableCells[4, 1].Value = string.Format("{0}", NumberOfC_Batches);
            TableCells[4, 2].Value = validationReportInfo.ValidationsTable.FalsePositive[ValidationReportInfo.ValidationTypes.C];
            TableCells[4, 3].Value = validationReportInfo.StatisticsTable.Specificities[ValidationReportInfo.ValidationTypes.C];
            TableCells[4, 4].Value = validationReportInfo.StatisticsTable.DetectionRates[ValidationReportInfo.ValidationTypes.C];

            // Column 0 is fixed at 170, and the other four share the rest, each widened by a
            // quarter of the total border width. With InnerPageWidth 500 that gives (500 - 170 + 4
            // * 0.5) / 4 = 83 per column.
            TableNumberOfColumns = (int)TableCells.GetLength(1);
            TableColumnWidths = new double[TableNumberOfColumns];

            TableFirstColumnWidth = 170.0;
            double colWidth = Layout.InnerPageWidth - TableFirstColumnWidth;
            colWidth += (TableNumberOfColumns - 1) * TableBorderWidth;
            colWidth /= (TableNumberOfColumns - 1);

            TableColumnWidths[0] = TableFirstColumnWidth;

            for (int i = 1; i < TableNumberOfColumns; i++)
            {
                TableColumnWidths[i] = colWidth;
            }

            // This table is drawn from the left margin at the current Y position.
            Table = new PdfTable(Layout, TableCells, TableColumnWidths,
                                 TableTopCellPadding, TableBottomCellPadding,
                                 TableBorderWidth);

            Table.Draw(0, Layout.YPosition, PdfColors.Black);
            Layout.Feed(Layout.ParagraphBoundingBox.Height + 9.0 * Args.ReferenceLineDistance);
        }

        /// <summary>
        /// Writes the sample summary in mixed fonts: each bold count is followed by regular text
        /// placed at the count's measured width plus a space.
        /// </summary>
        private void CreateValidationTestResult()
        {
            Layout.XPosition = 0;
            Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, Args.ReferenceFontSize, PdfColors.Black);
            // The total of independent samples is A plus B; the closing sentence reports the C
            // batches separately.
            Text = (NumberOfA_Batches + NumberOfB_Batches).ToString();
            Layout.AddParagraph(Text);

            double textLength = Layout.MeasureString(Text + " ");
            Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);

            Layout.XPosition = textLength;
            Text = "unabhängige Proben (aus unterschiedlichen Chargen) wurden verwendet,";
            Layout.AddParagraph(Text);

            Layout.Feed(Layout.ParagraphBoundingBox.Height + Args.ReferenceLineDistance);

            Layout.XPosition = 0;
            Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, Args.ReferenceFontSize, PdfColors.Black);
            Text = NumberOfA_Batches.ToString();
            Layout.AddParagraph(Text);

            textLength = Layout.MeasureString(Text + " ");
            Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);

            Layout.XPosition = textLength;
            Text = "davon für den Aufbau der Datenbank";
            Layout.AddParagraph(Text);

            textLength = Layout.MeasureString(Text + " ");
            Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, Args.ReferenceFontSize, PdfColors.Black);

            // Adds to the current X, which still holds the number's width, so the bold tag follows
            // the end of the sentence, whose width was measured just above.
            Layout.XPosition += textLength;
            Text = "(Typ A)";
            Layout.AddParagraph(Text);

            Layout.Feed(Layout.ParagraphBoundingBox.Height + Args.ReferenceLineDistance);

            Layout.XPosition = 0;
            Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, Args.ReferenceFontSize, PdfColors.Black);
            Text = NumberOfB_Batches.ToString();
            Layout.AddParagraph(Text);

            textLength = Layout.MeasureString(Text + " ");
            Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);

            Layout.XPosition = textLength;
            Text = "davon für die Validierung";
            Layout.AddParagraph(Text);

            textLength = Layout.MeasureString(Text + " ");
            Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, Args.ReferenceFontSize, PdfColors.Black);

            Layout.XPosition += textLength;
            Text = "(Typ B)";
            Layout.AddParagraph(Text);

            Layout.Feed(Layout.ParagraphBoundingBox.Height + 6.0 * Args.ReferenceLineDistance);

            Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);
            Layout.XPosition = 0;
            Text = string.Format("{0} Chargen-Nummern wurden bei Messungen im Feld angegeben (Typ C). Diese " +
                            "dienten zur Optimierung der Spezifität und zur Sicherstellung und Kontrolle " +
                            "der Robustheit.", NumberOfC_Batches);
            Layout.AddParagraph(Text);

            Layout.Feed(Layout.ParagraphBoundingBox.Height + 12.0 * Args.ReferenceLineDistance);
        }

        /// <summary>
        /// Lists at most three neighbour substances, in the Keys order of the Distances dictionary,
        /// with their main-model and second-stage distances. The header and each data row are
        /// separate one-row tables without borders. They are stacked by passing each Draw's
        /// returned bottom Y to the next one, and rules are drawn above the header, below it, and
        /// below the last row.
        /// </summary>
        private void CreateValidationDistanceTable()
        {
            Layout.XPosition = 0;
            Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, Args.ReferenceFontSize, PdfColors.Black);
            Text = "Abgrenzung zu verwandten Arzneibuch-Substanzen und Abstand zur nächsten Fremdprobe M>=9";
            Layout.AddParagraph(Text);

            Layout.Feed(Layout.ParagraphBoundingBox.Height + 6.0 * Args.ReferenceLineDistance);

            Layout.XPosition = 0;
            Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);
            Text = "Die drei nächsten chemometrischen Nachbarn (mit den ähnlichsten Spektren) sind:";
            Layout.AddParagraph(Text);

            Layout.Feed(Layout.ParagraphBoundingBox.Height + 6.0 * Args.ReferenceLineDistance);

            ValidationReportInfo.ClassificationReportInfo validationReportInfo = Info.ValidationReportInfo;

            // The first column is at least 130 wide and grows to the widest of the first three
            // substance names, plus 5. These are the same names the row loop draws, measured in
            // the regular font set above.
            TableFirstColumnWidth = 130.0;

            int i = 0;
            foreach (var substance in validationReportInfo.DistancesTable.Distances.Keys)
            {
                double textLength = Layout.MeasureString(substance);

                if (textLength > TableFirstColumnWidth)
                {
                    TableFirstColumnWidth = textLength;
                }

                i++;

                if (i == 3)
                {
                    break;
                }
            }

            TableFirstColumnWidth += 5.0;

            TableCells = new PdfTableStringCell[1, 3];

            TableCells[0, 0] = new PdfTableStringCell
            {
                FontType = PdfFontTypes.HELVETICA_BOLD,
                FontSize = Args.ReferenceFontSize,
                Align = PdfTextAlignments.Left,
                Value = "Substanz\n "
            };

            TableCells[0, 1] = new PdfTableStringCell
            {
                FontType = PdfFontTypes.HELVETICA_BOLD,
                FontSize = Args.ReferenceFontSize,
                Align = PdfTextAlignments.Center,
                Value = "Abstand im\nHauptmodell"
            };

            TableCells[0, 2] = new PdfTableStringCell
            {
                FontType = PdfFontTypes.HELVETICA_BOLD,
                FontSize = Args.ReferenceFontSize,
                Align = PdfTextAlignments.Center,
                Value = "Abstand im\nZweite-Stufe-Modell"
            };

            // The two distance columns are 100 wide each and the table is centred. With
            // InnerPageWidth 500 and a first column of 135, leftOffset is (500 - 135 - 200) / 2 =
            // 82.5.
            double colWidth = 100.0;
            double leftOffset = (Layout.InnerPageWidth - TableFirstColumnWidth - 2.0 * colWidth) / 2.0;
            double tableIndent = 6.0;

            // If the names are so wide that less than half of tableIndent would remain as
            // leftOffset, the first column shrinks to the page width minus both distance columns
            // and tableIndent, and the table starts at 3. For example, a first column of 300 on a
            // 500 page would give leftOffset 0, so the column becomes 294 and leftOffset becomes
            // 3. The rules, which begin 3 left of the table, then start at 0.
            if (leftOffset < tableIndent / 2.0)
            {
                TableFirstColumnWidth = Layout.InnerPageWidth - 2.0 * colWidth - tableIndent;
                leftOffset = tableIndent / 2.0;
            }

            double rightOffset = TableFirstColumnWidth + 2.0 * colWidth + tableIndent;

            Layout.AddHorizontalLine(leftOffset - tableIndent / 2.0, Layout.YPosition + 2.0, rightOffset,
                                     TableBorderWidth, PdfColors.Black);

            TableNumberOfColumns = (int)TableCells.GetLength(1);
            TableColumnWidths = new double[TableNumberOfColumns];

            TableColumnWidths[0] = TableFirstColumnWidth;
            TableColumnWidths[1] = colWidth;
            TableColumnWidths[2] = colWidth;

            Table = new PdfTable(Layout, TableCells, TableColumnWidths,
                                 TableTopCellPadding, TableBottomCellPadding, 0.0);

            // Draw returns the Y below the drawn header. That value places the rule under the
            // header and then becomes the top of the first data row.
            double bottomYPosition = Table.Draw(leftOffset, Layout.YPosition, PdfColors.Black);
            Layout.AddHorizontalLine(leftOffset - tableIndent / 2.0, bottomYPosition + 1.0, rightOffset,
                                     TableBorderWidth, PdfColors.Black);

            i = 0;
            foreach (var substance in validationReportInfo.DistancesTable.Distances.Keys)
            {
                TableCells = new PdfTableStringCell[1, 3];

                TableCells[0, 0] = new PdfTableStringCell
                {
                    FontType = PdfFontTypes.HELVETICA,
                    FontSize = Args.ReferenceFontSize,
                    Align = PdfTextAlignments.Left,
                    Value = substance
                };

                TableCells[0, 1] = new PdfTableStringCell
                {
                    FontType = PdfFontTypes.HELVETICA,
                    FontSize = Args.ReferenceFontSize,
                    Align = PdfTextAlignments.Center,
                    Value = validationReportInfo.DistancesTable.Distances[substance].MainModel
                };

                TableCells[0, 2] = new PdfTableStringCell
                {
                    FontType = PdfFontTypes.HELVETICA,
                    FontSize = Args.ReferenceFontSize,
                    Align = PdfTextAlignments.Center,
                    Value = validationReportInfo.DistancesTable.Distances[substance].SecondModel
                };

                // Data rows reuse the header's column widths, with a bottom padding 2 smaller than
                // the header row's.
                Table = new PdfTable(Layout, TableCells, TableColumnWidths,
                                     TableTopCellPadding, TableBottomCellPadding - 2.0, 0.0);

                bottomYPosition = Table.Draw(leftOffset, bottomYPosition, PdfColors.Black);

                // Stops after three rows, matching the three names measured for the column width.
                // Fewer keys simply give fewer rows.
                i++;

                if (i == 3)
                {
                    break;
                }
            }

            Layout.AddHorizontalLine(leftOffset - tableIndent / 2.0, bottomYPosition + TableTopCellPadding, rightOffset,
                                     TableBorderWidth, PdfColors.Black);

            // Below the table, explains the M >= 9 Mahalanobis criterion and the green and yellow
            // substance outcomes.
            Layout.Feed(Layout.ParagraphBoundingBox.Height + 9.0 * Args.ReferenceLineDistance);
            Layout.XPosition = 0;
            Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);
            Text = "Erreicht der Mahalanobis-Abstand im Hauptmodell nicht M >= 9, kann ein Zweite-Stufe-Modell " +
                "mit M>=9 die Abgrenzung zwischen den beiden Substanzen doch noch sicherstellen (\"grüne Substanz\"). " +
                "(Der Abstand in der ersten Stufe ist dann nicht von Belang).";

            Layout.AddParagraph(Text);

            Layout.Feed(Layout.ParagraphBoundingBox.Height + 6.0 * Args.ReferenceLineDistance);

            Text = "Alternativ kommen die nicht sicher abgrenzbaren Substanzen in eine Gruppe (\"gelbe Substanz\").";
            Layout.AddParagraph(Text);

            Layout.Feed(Layout.ParagraphBoundingBox.Height + 6.0 * Args.ReferenceLineDistance);
        }

        /// <summary>
        /// Draws the demarcation table starting at row index of the Entries keys. With no entries
        /// it prints only the explanation of the identification criteria and the footer, then
        /// returns. Otherwise it prints an intro, or a continuation line when index is above 0,
        /// then a header row and one row per entry until a row fails to fit.
        /// </summary>
        private void CreateValidationDemarcationTable(int index = 0)
        {

            if (Info.ValidationReportInfo.DemarcationsTable.Entries.Count == 0)
            {
                Layout.XPosition = 0;
                Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);
                Text = "Die Kriterien für eindeutige Identifizierbarkeit sind (a) eine Spezifität (Richtig-Negativ-Rate) von " +
                    "100 % als Ergebnis der " +
                    "Validierung und (b) ein Mindestabstand zwischen verschiedenen Substanzen.\n" +
                    "Im Rahmen der Validierung erfolgt eine Abgrenzung aller Referenzspektren einer Substanzklasse gegeneinander, wobei Spektren vom Typ A, B und C berücksichtigt werden. Hierbei wird jede Substanz einzeln gegen alle übrigen Substanzen der Substanzklasse validiert.\n" +
                    "Für eine ausführliche Beschreibung siehe Abschnitte „Validierungskonzept“ und \"Ablauf von Modellerstellung und Validierungsläufen\" in der Validierungsdokumentation.";
                Layout.AddParagraph(Text);
                CreateFooter();
                return;
            }

            if (index == 0)
            {
                Layout.XPosition = 0;
                Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);
                Text = "Zur vereinfachten Kontrolle ist in der folgenden Tabelle für einige verwandte Substanzen angegeben, " +
                    "wie die Abgrenzung überprüft wird:";
                Layout.AddParagraph(Text);
                Layout.Feed(Layout.ParagraphBoundingBox.Height + 6.0 * Args.ReferenceLineDistance);
            }
            else
            {
                Layout.XPosition = 0;
                Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);
                Text = "Fortsetung der Abgrenzungstabelle:";
                Layout.AddParagraph(Text);
                Layout.Feed(Layout.ParagraphBoundingBox.Height + 6.0 * Args.ReferenceLineDistance);
            }

            ValidationReportInfo.ClassificationReportInfo validationReportInfo = Info.ValidationReportInfo;

            // The second column takes the width of its heading or of the widest entry text,
            // whichever is larger, plus 5, measured in the regular font set above. The first
            // column gets the rest of the page width.
            double colWidth1 = Layout.MeasureString("Art der Abgrenzung");

            foreach (var entry in validationReportInfo.DemarcationsTable.Entries.Values)
            {
                double textLength = Layout.MeasureString(entry);

                if (textLength > colWidth1)
                {
                    colWidth1 = textLength;
                }
            }

            // add some safety padding here
            colWidth1 += 5.0;

            TableCells = new PdfTableStringCell[1, 2];

            TableCells[0, 0] = new PdfTableStringCell
            {
                FontType = PdfFontTypes.HELVETICA_BOLD,
                FontSize = Args.ReferenceFontSize,
                Align = PdfTextAlignments.Left,
                Value = "Substanz"
            };

            TableCells[0, 1] = new PdfTableStringCell
            {
                FontType = PdfFontTypes.HELVETICA_BOLD,
                FontSize = Args.ReferenceFontSize,
                Align = PdfTextAlignments.Left,
                Value = "Art der Abgrenzung"
            };

            TableFirstColumnWidth = Layout.InnerPageWidth - colWidth1;

            Layout.AddHorizontalLine(0, Layout.YPosition + 2.0, Layout.InnerPageWidth, TableBorderWidth, PdfColors.Black);

            TableNumberOfColumns = (int)TableCells.GetLength(1);
            TableColumnWidths = new double[TableNumberOfColumns];

            TableColumnWidths[0] = TableFirstColumnWidth;
            TableColumnWidths[1] = colWidth1;

            Table = new PdfTable(Layout, TableCells, TableColumnWidths,
                                 TableTopCellPadding, TableBottomCellPadding, 0.0);

            double bottomYPosition = Table.Draw(0, Layout.YPosition, PdfColors.Black);

            Layout.AddHorizontalLine(0, bottomYPosition + 1.0, Layout.InnerPageWidth, TableBorderWidth, PdfColors.Black);

            // The keys are copied into a list so that rows can be addressed by position. A
            // continuation call relies on the same Entries order to resume at the right row.
            List<string> keys = new List<string>(validationReportInfo.DemarcationsTable.Entries.Keys);

            int lastIndex = -1;
            // A PdfLayoutException from a row records that row's index and stops the loop. That
            // row is not drawn here and is tried first on the next page. If no row fails,
            // lastIndex stays -1 and no page is appended.
            for (int i = index; i < keys.Count; i++)
            {
                try
                {
                    string substance = keys[i];

                    TableCells = new PdfTableStringCell[1, 2];

                    TableCells[0, 0] = new PdfTableStringCell
                    {
                        FontType = PdfFontTypes.HELVETICA,
                        FontSize = Args.ReferenceFontSize,
                        Align = PdfTextAlignments.Left,
                        Value = substance
                    };

                    TableCells[0, 1] = new PdfTableStringCell
                    {
                        FontType = PdfFontTypes.HELVETICA,
                        FontSize = Args.ReferenceFontSize,
                        Align = PdfTextAlignments.Left,
                        Value = validationReportInfo.DemarcationsTable.Entries[substance]
                    };

                    Table = new PdfTable(Layout, TableCells, TableColumnWidths,
                                         TableTopCellPadding, TableBottomCellPadding - 2.0, 0.0);

                    bottomYPosition = Table.Draw(0, bottomYPosition, PdfColors.Black);
                }
                catch (PdfLayoutException)
                {
                    lastIndex = i;
                    break;
                }
            }

            // Closes the table with a footer rule below the last drawn row, then draws the page
            // footer before any new page is started.
            Layout.AddFooterHorizontalLine(0, bottomYPosition + TableTopCellPadding, Layout.InnerPageWidth,
                                           TableBorderWidth, PdfColors.Black);

            CreateFooter();

            if (lastIndex != -1)
            {
                AppendValidationPage(lastIndex);
            }
        }

        /// <summary>
        /// Starts a new page and advances the current page number; in TryMode it also advances the
        /// total page count. It then resets X and Y to the top left, repeats the header, and
        /// resumes the demarcation table at index. That call can in turn append further pages.
        /// </summary>
        private void AppendValidationPage(int index)
        {
            Layout.AddNewPage();
            Args.State.CurrentPage++;
            if (Args.State.IsSet(PdfCreationStates.TryMode))
            {
                Args.State.TotalPages++;
            }

            Layout.YPosition = 0;
            Layout.XPosition = 0;
            CreateValidationHeader();
            CreateValidationDemarcationTable(index);
            CreateFooter();
        }

        /// <summary>
        /// Creates a new CommonFooter on each call and draws it with the shared args.
        /// </summary>
        private void CreateFooter()
        {
            var footer = new CommonFooter();
            footer.Draw(Args);
        }

        /// <summary>
        /// Shortcut to the args' Layout; every step draws through this one Layout.
        /// </summary>
        private Layout Layout
        {
            get { return Args.Layout; }
        }

        private ReportInfo Info
        {
            get { return Args.Info; }
        }

        /// <summary>
        /// Summed by CreateValidationTableResult from the used batches table and read by
        /// CreateValidationTestResult.
        /// </summary>
        private int NumberOfA_Batches { get; set; }
        private int NumberOfB_Batches { get; set; }
        private int NumberOfC_Batches { get; set; }

        /// <summary>
        /// Scratch state that each table step reuses. Each step replaces the cells, widths and
        /// table before drawing, so only the styling set in the constructor carries from one step
        /// to the next.
        /// </summary>
        private PdfTable Table { get; set; }
        private PdfTableStringCell[,] TableCells { get; set; }
        private double TableBorderWidth { get; set; }
        private double TableFirstColumnWidth { get; set; }
        private double TableTopCellPadding { get; set; }
        private double TableBottomCellPadding { get; set; }
        private double[] TableColumnWidths { get; set; }
        private int TableNumberOfColumns { get; set; }

        private PdfArgs Args { get; set; }

        /// <summary>
        /// Holds the text of the last paragraph. The label width measurements read it back, so it
        /// must be set before each AddParagraph whose width is then measured.
        /// </summary>
        private string Text { get; set; }
        #endregion
    }
}
