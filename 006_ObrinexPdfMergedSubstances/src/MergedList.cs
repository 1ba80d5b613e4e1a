/*
 * Holds the data the PDF creator draws: entries with lists of default and Latin names, plus an
 * intro text, a closing text, a version string and a class name. Sort orders the names inside each
 * entry, then orders the entries by their joined default names.
 */
using System;
using System.Collections.Generic;

namespace Obrinex.Pdf.MergedSubstances
{
   public class SummarizedEntry : IComparable
   {
      public List<string> DefaultNames { get; set; }
      public List<string> LatinNames { get; set; }

      public SummarizedEntry()
      {
         DefaultNames = new List<string>();
         LatinNames = new List<string>();
      }

      /// <summary>
      /// Entries compare by their default names joined without separators, using string.CompareTo;
      /// a null argument puts this entry first, and an argument that is not an entry throws
      /// InvalidCastException.
      /// </summary>
      int IComparable.CompareTo(object obj)
      {
         if (obj == null)
         {
            return -1;
         }

         SummarizedEntry dest = (SummarizedEntry)obj;

         string firstname = string.Join(string.Empty, DefaultNames.ToArray());
         string secondname = string.Join(string.Empty, dest.DefaultNames.ToArray());

         return firstname.CompareTo(secondname);
      }
   }

   public class MergedList
   {
      #region ctor
      
      public MergedList()
      {
         // These empty defaults let the creator read ClassName.ToLower and Entries.Count without
         // null checks.
         Entries = new List<SummarizedEntry>();
         Text1 = string.Empty;
         Text2 = string.Empty;
         Version = string.Empty;
         ClassName = string.Empty;
      }
      #endregion

      #region public methods

      public void Sort()
      {
         for (int i = 0; i < Entries.Count; i++)
         {
            Entries[i].DefaultNames.Sort();
            Entries[i].LatinNames.Sort();
         }

         // The inner lists are sorted first so the joined key used by CompareTo is already in
         // order; for example, ["b","a"] compares as "ab".
         Entries.Sort();
      }
      #endregion

      #region properties

      public List<SummarizedEntry> Entries { get; set; }

      public string Text1 { get; set; }

      public string Text2 { get; set; }

      public string Version { get; set; }

      public string ClassName { get; set; }
      #endregion
   }
}
