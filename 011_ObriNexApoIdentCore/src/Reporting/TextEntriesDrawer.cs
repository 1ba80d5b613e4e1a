using Obrinex.GuiExtensions.GuiDescrptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrinex.ApoIdentCore.Reporting
{
    /// <summary>
    /// Text drawer
    /// </summary>
    public abstract class TextEntriesDrawer
    {
        /// <summary>
        /// Draw text onto subclasses surface
        /// </summary>
        /// <returns></returns>
        public abstract bool Draw();

        /// <summary>
        /// Measures text width
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        protected abstract double MeasureText(PrintableTextEntry entry);

        /// <summary>
        /// width to leave free at left and right side of page
        /// </summary>
        protected abstract double SafetyWidth { get; }

        /// <summary>
        /// width of spacer column
        /// </summary>
        protected abstract double SpacerWidth { get; }

        /// <summary>
        /// min width of left side column
        /// </summary>
        protected abstract double LeftSideWidth { get; }

        /// <summary>
        /// width of the page to print including safety width
        /// </summary>
        protected abstract double PageWidth { get; }

        /// <summary>
        /// Corrects first column width in case of spacer column
        /// </summary>
        protected abstract void CorrectFirstColumnWidth();

        /// <summary>
        /// Calculated width of different text entries
        /// </summary>
        protected Dictionary<int, double> ColumnWidths { get; set; } = [];

        /// <summary>
        /// Maps field columns to printing columns. A fieldc ould have multiple printing columns
        /// </summary>
        protected SortedDictionary<int, int> ColumnMapper { get; set; } = [];

        /// <summary>
        /// Stores the type for each column
        /// </summary>
        protected SortedDictionary<int, PrintableEntryType> ColumnTypes { get; set; } = [];

        public TextEntriesDrawer(PrintForm form)
        {
            Form = form;
            CreateTextEntries();
        }

        /// <summary>
        /// Calculate all width of text in the grid
        /// </summary>
        protected void CalculateTextWidths()
        {
            // Every column starts at 0.0, so a column with no matching text keeps width 0 unless a
            // later step sets it.
            ColumnWidths = ColumnTypes.ToDictionary(c => c.Key, _ => 0.0);

            // Measuring runs type by type. Widths are then corrected, fitted to the page, turned
            // into x positions and finally extended across empty neighbours. Each step reads the
            // widths the previous one left, so the order matters.
            MeasureCoumns(PrintableEntryType.LeftSideText);
            MeasureCoumns(PrintableEntryType.Label);
            MeasureCoumns(PrintableEntryType.Output);
            MeasureCoumns(PrintableEntryType.CombinedText);
            MeasureCoumns(PrintableEntryType.Spacer);

            // Must run before the page fitting, so the extra output width is counted in the table
            // sum.
            CorrectOutputColumnWidths();
            AdaptColumnWidthsToAvailableSpace();
            // Needs the final widths from the fitting step, because each entry's XPosition is the
            // running sum of the widths to its left.
            SetIndents();
            // Runs after SetIndents because it adds the neighbours' already-set MaxWidth values to
            // the entry.
            FinalizeTextEntries();
            // Runs last so the subclass adjustment sees the finished widths.
            CorrectFirstColumnWidth();
        }

        /// <summary>
        /// Measures the width of the text having given text type
        /// </summary>
        /// <param name="type"></param>
        private void MeasureCoumns(PrintableEntryType type)
        {
            for (int col = 0; col < NumberOfColumns; col++)
            {
                if (ColumnTypes[col] == type)
                {
                    switch (type)
                    {
                        // Spacer and left side columns get fixed widths from the subclass instead
                        // of measured ones.
                        case PrintableEntryType.Spacer:
                            ColumnWidths[col] = SpacerWidth;
                            break;
                        case PrintableEntryType.LeftSideText:
                            ColumnWidths[col] = LeftSideWidth;
                            return;
                        default:
                            for (int row = 0; row < NumberOfRows; row++)
                            {
                                PrintableTextEntry entry = AllTextEntries[row, col];
                                // Only cells whose text type matches the column type are measured
                                // here. A combined text placed in a label column is handled by
                                // CorrectOutputColumnWidths.
                                if (AllTextEntries[row, col].TextType == type)
                                {
                                    double tmp_width = MeasureText(AllTextEntries[row, col]);

                                    if (ColumnWidths[col] < tmp_width)
                                    {
                                        ColumnWidths[col] = tmp_width;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Correct the length of the output field in case of the label is too long
        /// </summary>
        private void CorrectOutputColumnWidths()
        {
            for (int col = 0; col < NumberOfColumns; col++)
            {
                if (ColumnTypes[col] == PrintableEntryType.Label)
                {
                    double max_width = 0.0;

                    for (int row = 0; row < NumberOfRows; row++)
                    {
                        PrintableTextEntry entry = AllTextEntries[row, col];

                        if (entry.TextType == PrintableEntryType.CombinedText)
                        {
                            double _tmp_width = MeasureText(entry);

                            if (_tmp_width > max_width)
                            {
                                max_width = _tmp_width;
                            }
                        }
                    }

                    // A Label column is always followed directly by its Output column, as laid out
                    // in GetNumberOfColumns. So col + 1 is the paired output column.
                    double total_width = ColumnWidths[col] + ColumnWidths[col + 1];

                    if (max_width > total_width)
                    {
                        // When a combined text in the label column is wider than label plus
                        // output, the output column grows so the pair covers it. For example,
                        // label 40, output 50 and combined 120 set the output to 80.
                        ColumnWidths[col + 1] = max_width - ColumnWidths[col];
                    }
                }
            }
        }


        /// <summary>
        /// Adapt width of columns in case the table does not fit the available page width
        /// </summary>
        private void AdaptColumnWidthsToAvailableSpace()
        {
            double table_width = ColumnWidths.Values.Sum();
            double free_width = PageWidth - table_width;

            if (free_width >= 0.0)
            {
                ExpandSpaces(free_width);
            }
            else
            {
                ShortenOutput(free_width);
            }
        }

        /// <summary>
        /// Expands the width of the space columns. free width is devided by number of possible spaces
        /// </summary>
        /// <param name="free_space"></param>
        private void ExpandSpaces(double free_space)
        {
            // Divides the slack evenly over spacer columns only, so text columns keep their
            // measured widths. With no spacer columns the slack is left unused.
            var count = ColumnWidths.Keys.Where(c => IsSpacerColumn(c)).Count();

            if (count == 0)
            {
                return;
            }

            // For example, 30 free over 3 spacer columns adds 10 to each.
            double add_width = free_space / count;

            foreach (var column in ColumnWidths.Keys)
            {
                if (IsSpacerColumn(column))
                {
                    ColumnWidths[column] += add_width;
                }
            }
        }

        /// <summary>
        /// Shortens the widest text column in case the page can not show the entire content
        /// </summary>
        /// <param name="free_width"></param>
        private void ShortenOutput(double free_width)
        {
            // Sorting by width ascending and taking the last key picks the widest Output or
            // CombinedText column. Adding the negative free width shrinks it by exactly the
            // overflow, so the table sum then equals PageWidth. For example, a 300 wide table on a
            // 280 page takes 20 off the widest text column.
            int column = ColumnWidths.Where(c => IsTextColumn(c.Key)).OrderBy(c => c.Value).Select(c => c.Key).Last();
            // free_width is negative here, so this subtracts.
            ColumnWidths[column] += free_width;
        }


        /// <summary>
        /// sets the indentation of each text
        /// </summary>
        private void SetIndents()
        {
            double x_offset = 0.0;

            // X offsets build up in the order the ColumnWidths keys come out. That dictionary is
            // filled from the ascending keys of ColumnTypes.
            foreach (var column in ColumnWidths.Keys)
            {
                double column_width = ColumnWidths[column];

                for (int row = 0; row < NumberOfRows; row++)
                {
                    // Every row in a column gets the same width and x position, including empty
                    // cells. FinalizeTextEntries later reads the width of those empty cells.
                    AllTextEntries[row, column].MaxWidth = column_width;
                    AllTextEntries[row, column].XPosition = x_offset;
                }

                x_offset += column_width;
            }
        }


        /// <summary>
        /// Expand the text width to the next columns containing a spacer column
        /// </summary>
        /// <param name="entry">Text element to expand</param>
        /// <param name="row">Number of row</param>
        /// <param name="next_column">Column number</param>
        private void ExpandWidth(PrintableTextEntry entry, int row, int next_column)
        {
            double spacer_width = 0.0;

            for (int column = next_column; column < NumberOfRows; column++)
            {
                PrintableTextEntry temp_entry = AllTextEntries[row, column];

                if (temp_entry.ColumnType == PrintableEntryType.Spacer)
                {
                    spacer_width = temp_entry.MaxWidth;
                    continue;
                }

                if (temp_entry.TextType != PrintableEntryType.Empty)
                {
                    return;
                }

                entry.MaxWidth += temp_entry.MaxWidth + spacer_width;
                spacer_width = 0.0;
            }
        }


        /// <summary>
        /// Expands the width of the entries to the rightside containing spacer columns
        /// </summary>
        private void FinalizeTextEntries()
        {
            for (int row = 0; row < NumberOfRows; row++)
            {
                for (int column = 0; column < NumberOfColumns; column++)
                {
                    PrintableTextEntry entry = AllTextEntries[row, column];
                    if (entry.TextType == PrintableEntryType.CombinedText ||
                        entry.TextType == PrintableEntryType.Label ||
                        entry.TextType == PrintableEntryType.Output)
                    {
                        ExpandTextWidth(entry, row, column + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Expand the text width to the next columns containing a spacer column
        /// </summary>
        /// <param name="entry">Text element to expand</param>
        /// <param name="row">Number of row</param>
        /// <param name="start_column">Column number</param>
        private void ExpandTextWidth(PrintableTextEntry entry, int row, int start_column)
        {
            double spacer_width = 0.0;

            // Walks right from the entry and absorbs each following empty cell. A spacer's width
            // is only added when a non-spacer empty cell follows it, so a trailing spacer is never
            // absorbed. The walk stops at the first cell that holds text.
            for (int column = start_column; column < NumberOfColumns; column++)
            {
                PrintableTextEntry temp_entry = AllTextEntries[row, column];

                // Tests ColumnType, the fixed type of the column, and not TextType, because spacer
                // cells never receive text.
                if (temp_entry.ColumnType == PrintableEntryType.Spacer)
                {
                    spacer_width = temp_entry.MaxWidth;
                    continue;
                }

                if (temp_entry.TextType != PrintableEntryType.Empty)
                {
                    break;
                }

                entry.MaxWidth += temp_entry.MaxWidth + spacer_width;
                spacer_width = 0.0;
            }
        }

        /// <summary>
        /// Returns true if the column is a spacer column
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        private bool IsSpacerColumn(int column)
        {
            return ColumnTypes[column] == PrintableEntryType.Spacer;
        }

        /// <summary>
        /// Returns true if the column is a text column
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        private bool IsTextColumn(int column)
        {
            return ColumnTypes[column] == PrintableEntryType.Output || ColumnTypes[column] == PrintableEntryType.CombinedText;
        }


        /// <summary>
        /// Returns true od the table row is empty / not containing any text
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        protected bool IsSpacerRow(int row)
        {
            for (int col = 0; col < NumberOfColumns; col++)
            {
                PrintableTextEntry entry = AllTextEntries[row, col];
                // A row counts as a spacer row only if every cell is Empty, so a row holding
                // nothing but a section title is not one.
                if (entry.TextType != PrintableEntryType.Empty)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Debug Mode, true to print the tables to console
        /// </summary>
        protected bool IsDebug { get; set; }

        /// <summary>
        /// Number of rows
        /// </summary>
        protected int NumberOfRows { get; set; }

        /// <summary>
        /// Number of columns
        /// </summary>
        protected int NumberOfColumns { get; set; }

        /// <summary>
        /// True is there is a column showing fiedl titles at most-left side of document
        /// </summary>
        protected bool HasLeftSideText { get; set; }

        /// <summary>
        /// Document page description form
        /// </summary>
        protected PrintForm Form { get; set; }

        /// <summary>
        /// All text entries arranged in the matrix
        /// </summary>
        protected PrintableTextEntry[,] AllTextEntries { get; set; }


        /// <summary>
        /// Create the content of all entries
        /// </summary>
        private void CreateTextEntries()
        {
            bool is_debug = IsDebug;

            try
            {
                // One titled section is enough to reserve column 0 for section titles in every
                // row.
                HasLeftSideText = Form.Sections.Any(f => f.HasTitle);
                InitColumnMapper();
                GetNumberOfColumns();
                GetNumberOfRows();
                CreateEmptyTextEntries();
                FillTextEntries();
            }
            catch (Exception e)
            {
                // A failure while building the grid is written to the console and passed on, so
                // no drawer with an incomplete grid is handed to the caller.
                Console.WriteLine(e);

                throw;
            }

            if (is_debug)
            {
                for (int row = 0; row < NumberOfRows; row++)
                {
                    for (int colum = 0; colum < NumberOfColumns; colum++)
                    {
                        // X marks an empty cell and O a cell with text.
                        Console.Write(AllTextEntries[row, colum].TextType == PrintableEntryType.Empty ? "X" : "O");
                    }

                    Console.WriteLine();
                }
            }
        }


        /// <summary>
        /// Init the column mapping. One field could have many printing coilumns
        /// </summary>
        private void InitColumnMapper()
        {
            foreach (var section in Form.Sections)
            {
                foreach (var field in section.Fields)
                {
                    // The first sighting gives a field column one printing column. Any field in
                    // that column that separates label and output raises it to two, and it never
                    // drops back to one.
                    if (!ColumnMapper.ContainsKey(field.Column))
                    {
                        ColumnMapper.Add(field.Column, 1);
                    }

                    if (field.SeparateLableAndOutput)
                    {
                        ColumnMapper[field.Column] = 2;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the matrix of empty text entries
        /// </summary>
        private void CreateEmptyTextEntries()
        {
            AllTextEntries = new PrintableTextEntry[NumberOfRows, NumberOfColumns];

            for (int row = 0; row < NumberOfRows; row++)
            {
                for (int column = 0; column < NumberOfColumns; column++)
                {
                    AllTextEntries[row, column] = new PrintableTextEntry
                    {
                        ColumnType = ColumnTypes[column]
                    };
                }
            }
        }

        /// <summary>
        /// Counts the number of tabble columns
        /// </summary>
        private void GetNumberOfColumns()
        {
            NumberOfRows = 0;

            if (HasLeftSideText)
            {
                ColumnTypes.Add(0, PrintableEntryType.LeftSideText);
                NumberOfColumns++;
            }

            // ColumnMapper is a SortedDictionary, so field columns are laid out left to right in
            // ascending order. The key list is copied because the values are overwritten inside
            // the loop.
            foreach (var column in ColumnMapper.Keys.ToList())
            {
                int printingColumns = ColumnMapper[column];

                if (printingColumns == 1)
                {
                    ColumnTypes.Add(NumberOfColumns, PrintableEntryType.CombinedText);
                    ColumnTypes.Add(NumberOfColumns + 1, PrintableEntryType.Spacer);
                }
                else
                {
                    ColumnTypes.Add(NumberOfColumns, PrintableEntryType.Label);
                    ColumnTypes.Add(NumberOfColumns + 1, PrintableEntryType.Output);
                    ColumnTypes.Add(NumberOfColumns + 2, PrintableEntryType.Spacer);
                }

                // From here on the value is the first printing column index of the field column,
                // no longer a count.
                ColumnMapper[column] = NumberOfColumns;
                // Each field column takes its printing columns plus one spacer.
                NumberOfColumns += printingColumns + 1;
            }

            // Drops the spacer after the last field column. For example, left text plus one
            // combined and one separated field column gives columns 0 left, 1 combined, 2 spacer,
            // 3 label, 4 output and 5 spacer. Removing 5 leaves 5 columns.
            ColumnTypes.Remove(--NumberOfColumns);
        }

        /// <summary>
        /// Counts the number of table rows
        /// </summary>
        private void GetNumberOfRows()
        {
            NumberOfRows = 0;

            foreach (var section in Form.Sections)
            {
                NumberOfRows += GetSectionRows(section);
            }

            // Every section gets one blank row after its fields. The last section's blank row is
            // not counted.
            NumberOfRows--;
        }

        /// <summary>
        /// Gets the number of rows to print a section
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        private int GetSectionRows(PrintSection section)
        {
            // Field rows are zero based, so the maximum row + 1 gives the rows used and + 1 more
            // gives the blank separator row. For example, fields in rows 0 to 2 take 4 rows.
            return section.Fields.Select(f => f.Row).Max() + 2;
        }

        /// <summary>
        /// Fills the matrix of all tabble entries with content
        /// </summary>
        private void FillTextEntries()
        {
            int row = 0;

            foreach (var section in Form.Sections)
            {
                if (HasLeftSideText)
                {
                    AddLeftSidTextEntry(row, section);
                }

                foreach (var field in section.Fields)
                {
                    if (field.SeparateLableAndOutput)
                    {
                        AddSeparatedTextEntries(row, field);
                    }
                    else
                    {
                        AddCombinedTextEntries(row, field);
                    }
                }

                // Advances by the same count GetNumberOfRows used, so each section starts below
                // the previous one's blank row.
                row += GetSectionRows(section);
            }
        }

        /// <summary>
        /// Adds content of section title to textbuilder
        /// </summary>
        /// <param name="row"></param>
        /// <param name="section"></param>
        private void AddLeftSidTextEntry(int row, PrintSection section)
        {
            if (!HasLeftSideText || !section.HasTitle)
            {
                return;
            }

            PrintableTextEntry entry = AllTextEntries[row, 0];
            entry.Text = section.Title.OutputValue;
            entry.Font = section.Title.Font;
            entry.TextType = PrintableEntryType.LeftSideText;
        }

        /// <summary>
        /// Adds content of field title and field value to textbuilder as separate entries
        /// </summary>
        /// <param name="row"></param>
        /// <param name="field"></param>
        private void AddSeparatedTextEntries(int row, PrintField field)
        {
            int column = ColumnMapper[field.Column];
            // Field.Row is relative to the section's first row.
            int _row = row + field.Row;

            PrintableTextEntry labelEntry = AllTextEntries[_row, column];
            // The font is set on both cells even when a text stays empty, while TextType stays
            // Empty unless text is present.
            labelEntry.Font = field.Font;

            PrintableTextEntry outputEntry = AllTextEntries[_row, column + 1];
            outputEntry.Font = field.Font;

            if (!string.IsNullOrEmpty(field.Label))
            {
                // Labels always end in exactly one appended colon, so an existing trailing colon
                // is not doubled.
                labelEntry.Text = field.Label.EndsWith(':') ? field.Label : field.Label + ':';
                labelEntry.TextType = PrintableEntryType.Label;
            }

            if (!string.IsNullOrEmpty(field.OutputValue))
            {
                // The two leading spaces separate the value from the label column visually, and
                // they are included in the measured width.
                outputEntry.Text = "  " + field.OutputValue;
                outputEntry.TextType = PrintableEntryType.Output;
            }
        }

        /// <summary>
        /// Adds content of field title and field value to textbuilder as a combined entry
        /// </summary>
        /// <param name="row"></param>
        /// <param name="field"></param>
        private void AddCombinedTextEntries(int row, PrintField field)
        {
            int column = ColumnMapper[field.Column];
            int _row = row + field.Row;

            string text = string.Empty;

            if (!string.IsNullOrEmpty(field.Label))
            {
                text = field.Label.EndsWith(':') ? field.Label : field.Label + ':';
            }

            if (!string.IsNullOrEmpty(field.OutputValue))
            {
                // With no label the text begins with the two spaces, and with no value it is just
                // the label with its colon.
                text += "  " + field.OutputValue;
            }

            // A field with neither label nor value leaves the cell Empty, so neighbouring texts
            // may later extend into it.
            if (!string.IsNullOrEmpty(text))
            {
                PrintableTextEntry entry = AllTextEntries[_row, column];
                entry.Text = text;
                entry.Font = field.Font;
                entry.TextType = PrintableEntryType.CombinedText;
            }
        }
    }
}
