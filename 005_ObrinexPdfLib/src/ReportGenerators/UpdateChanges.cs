/*
 * Turns a semicolon-separated issue list into an A4 landscape PDF. ReadCSV must run first: it
 * keeps the first line as column headings and the other lines as issues. CreatePdfDocument then
 * blanks marked fields, groups the rows by their State field and draws one long table per state,
 * with a new page between groups, before saving.
 */
using Obrinex.PdfLib;

using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obrinex.PdfLib.ReportGenerators
{
  public class UpdateChanges
  {
    #region Sub classes

    /// <summary>
    /// Wraps one split line. The properties read fixed positions 0 to 6, so reading one on a line
    /// with too few fields throws IndexOutOfRangeException.
    /// </summary>
    class UpdateIssue
    {
      private string[] _issue;

      public string IssueId
      {
        get { return _issue[0]; }
      }

      public string Tracker
      {
        get { return _issue[1]; }
      }

      public string Topic
      {
        get { return _issue[2]; }
      }

      public string SubstanceClass
      {
        get { return _issue[3]; }
      }

      public string Supplier
      {
        get { return _issue[4]; }
      }

      public string BatchNumber
      {
        get { return _issue[5]; }
      }

      public string State
      {
        get { return _issue[6]; }
      }

      public UpdateIssue(string issue_line)
      {
        _issue = issue_line.Split(';');
      }

      public UpdateIssue CleanEmptyEntries()
      {
        for (int i = 0; i < _issue.Length; i++)
        {
          // Any field that contains two adjacent double quotes anywhere is cleared, not only a
          // field made of just that pair. The method returns the same instance so the call can be
          // chained.
          if (_issue[i].Contains("\"\""))
          {
            _issue[i] = string.Empty;
          }
        }

        return this;
      }

      /// <summary>
      /// Returns the internal array itself, so a change to it changes the issue.
      /// </summary>
      public string[] GetArray()
      {
        return _issue;
      }
    }

    #endregion

    #region Constants

    const string TABLE_NAME = "UpdateIssues";

    #endregion

    #region Members

    List<UpdateIssue> Issues = new List<UpdateIssue>();
    readonly Dictionary<string, IEnumerable<string[]>> SortedIssues = new Dictionary<string, IEnumerable<string[]>>();
    IEnumerable<Layout.HeaderColumn> TableHeader;
    private Layout Document { get; set; }
    private string UpdateVersion { get; set; } = string.Empty;

    #endregion

    public void ReadCSV(string csv_filename)
    {
      using(var fs = new FileStream(csv_filename, FileMode.Open, FileAccess.Read))
      {
        using(var sr = new StreamReader(fs, true))
        {
          // CR, LF and LF-CR each end a line, and RemoveEmptyEntries drops the empty pieces that a
          // CRLF pair or a blank line leaves.
          sr.ReadToEnd().Split(new string[] { "\n", "\r", "\n\r" }, System.StringSplitOptions.RemoveEmptyEntries)
          .ToList()
          .ForEach(x => 
          {
            Issues.Add(new UpdateIssue(x));
          });
        }
      }

      // An empty file makes First throw InvalidOperationException here. Removing the header leaves
      // only data rows in Issues.
      UpdateIssue header = Issues.First();
      TableHeader = CreateTableHeader(header);
      Layout.HeaderColumn first_column = TableHeader.First();
      first_column.WrapType = Layout.ColumnWidthWrap.Small;
      Issues.Remove(header);
    }

    IEnumerable<Layout.HeaderColumn> CreateTableHeader(UpdateIssue issue_header)
    {
      // Six columns for fields 0 to 5; the State field is left out because the rows are grouped by
      // it.
      return new[]
      {
        new Layout.HeaderColumn(issue_header.IssueId, Layout.ColumnWidthWrap.Small, Layout.Alignment.LEFT),
        new Layout.HeaderColumn(issue_header.Tracker, Layout.ColumnWidthWrap.Small, Layout.Alignment.LEFT),
        new Layout.HeaderColumn(issue_header.Topic, Layout.ColumnWidthWrap.Wide, Layout.Alignment.LEFT),
        new Layout.HeaderColumn(issue_header.SubstanceClass, Layout.ColumnWidthWrap.Wide, Layout.Alignment.LEFT),
        new Layout.HeaderColumn(issue_header.Supplier, Layout.ColumnWidthWrap.Small, Layout.Alignment.LEFT),
        new Layout.HeaderColumn(issue_header.BatchNumber, Layout.ColumnWidthWrap.Small, Layout.Alignment.LEFT)
      };
    }

    public void CreatePdfDocument(string pdf_filename, string update_version)
    {
      Issues.ForEach(issue => 
      {
        issue.CleanEmptyEntries();
      });

      double drawed_position = 0;
      this.Document = new Layout(PdfPageSizes.A4_LANDSCAPE, pdf_filename);
      this.UpdateVersion = update_version;
      drawed_position = this.Document.AddTitle("Update-Changes " + this.UpdateVersion);

      this.Document.FooterLeftText = System.DateTime.Now.ToShortDateString();
      this.Document.TableHeaderBackgroungColor = PdfColors.LightGray;
      this.Document.TableFontSize = 6;

      this.SortIssues();

      int i = 0;
      // Starts at one for the first page, then adds each CreateLongTable result and one per page
      // break; the total is only printed.
      int page_count = 1;
      foreach(var issue in this.SortedIssues)
      {
        page_count += this.Document.CreateLongTable(this.TableHeader, issue.Value, issue.Key, 
          Layout.TableHeaderType.Horizontal, drawed_position, true);

        // The counter stops a new page from being added after the last group.
        if(++i < SortedIssues.Count)
        {
          page_count++;
          this.Document.AddNewPageWithHeaderAndFooter();
        }
      }

      System.Console.WriteLine("pages {0}", page_count);

      this.Document.Save();
    }

    /// <summary>
    /// Takes the state of the first remaining issue, stores all rows with that state, then keeps
    /// only the others. States A, B, A give group A with two rows, then group B. Each state is
    /// removed once it is added, so Add never meets a duplicate key.
    /// </summary>
    void SortIssues()
    {
      while(Issues.Count > 0)
      {
        string current_state = Issues.First().State;
        // The query runs later, but it is bound to this pass's list and current_state, so
        // reassigning Issues below leaves it unchanged. Index 6, the State field, is dropped from
        // each row.
        IEnumerable<string[]> current_state_issues = Issues
          .Where(x => x.State == current_state)
          .Select(x => x.GetArray().Where<string>((y, idx) => idx != 6).ToArray());
        SortedIssues.Add(current_state, current_state_issues);
        Issues = Issues.Where(x => x.State != current_state).ToList();
      }
    }
  }
}
