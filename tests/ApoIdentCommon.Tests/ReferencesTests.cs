/*
 * Tests reading, writing and checking reference sets. NewSet fills the seven standards of a set
 * with ids, scanner ids and reflectances derived from the set id, and WriteSet saves one set per
 * file. ReadDir loads such a directory along with a master set 0. Other tests show that an edited
 * value or date makes a file unreadable, that a set past its validity period makes ReadDir throw,
 * and that invalid or duplicate sets are refused.
 */
using System;
using System.IO;
using Obrinex.ApoIdentCommon.PerformanceQualification;

namespace ApoIdentCommon.Tests
{
  public class ReferencesTests
  {
    private static ReferenceSet NewSet(int id, DateTime acquired)
    {
      var set = new ReferenceSet { Id = id, AcquisitionDate = acquired };
      // One reflectance per standard, in the order of the loop; RB and RX both get 0.
      var reflectance = new[] { 0.0, 0.1, 0.2, 0.5, 0.8, 0.99, 0.0 };
      var i = 0;
      foreach (var index in new[] { ReferenceSet.RB, ReferenceSet.R1, ReferenceSet.R2, ReferenceSet.R5, ReferenceSet.R8, ReferenceSet.RW, ReferenceSet.RX })
      {
        // For set 2 and RW this gives the id "2412W-002", which GetSetId maps back to 2 in the
        // first test.
        set[index].Id = $"2412{index}-00{id}";
        set[index].ScannerId = $"{index}00{id}";
        set[index].Reflectance = reflectance[i++];
      }
      return set;
    }

    private static string WriteSet(TempDir dir, ReferenceSet set)
    {
      var references = new References();
      references.AddNewReferenceSet(set);
      var file = dir.File($"set{set.Id}.xml");
      References.Write(references, file, set.Id);
      return file;
    }

    [Fact]
    public void ReferenceFilesAreWrittenAndReadBackWithTheMasterSet()
    {
      using var dir = new TempDir();
      WriteSet(dir, NewSet(1, DateTime.Now.AddDays(-10)));
      WriteSet(dir, NewSet(2, DateTime.Now));

      var references = References.ReadDir(dir.Path);

      // ReadDir adds set 0 beside the two written sets.
      Assert.Equal(new[] { 0, 1, 2 }, references.AllKnownSetIds);
      Assert.Equal(0.8, references[1][ReferenceSet.R8].Reflectance);
      Assert.Equal(2, references.GetSetId("2412W-002"));
      Assert.False(references.IsSingleSetLongIdUnique("24125-001"));
      // master set: certified reflectance at 1650 nm, mean of the five master files
      Assert.Equal(0.99, references[0][ReferenceSet.RW].Reflectance, 6);
      Assert.Equal(0.10, references[0][ReferenceSet.R1].Reflectance, 6);
    }

    [Fact]
    public void ReferenceFileWithAlteredContentIsRefused()
    {
      using var dir = new TempDir();
      var file = WriteSet(dir, NewSet(1, DateTime.Now));
      // Changing one reflectance from 0.8 to 0.81 makes Read throw InvalidDataException. ReadDir
      // leaves that set out instead of failing.
      File.WriteAllText(file, File.ReadAllText(file).Replace(">0.8<", ">0.81<"));

      Assert.Throws<InvalidDataException>(() => References.Read(file));
      Assert.False(References.ReadDir(dir.Path).Contains(1));

      // the acquisition date is covered too, so the validity period can't be moved
      file = WriteSet(dir, NewSet(2, new DateTime(2020, 1, 2)));
      File.WriteAllText(file, File.ReadAllText(file).Replace("2020-01-02", "2020-01-03"));
      Assert.Throws<InvalidDataException>(() => References.Read(file));
    }

    [Fact]
    public void ReferenceSetOlderThanItsValidityPeriodIsRejected()
    {
      using var dir = new TempDir();
      // A set 547 days old still loads, while one 549 days old makes ReadDir throw
      // TimeoutException, so the limit lies between the two.
      WriteSet(dir, NewSet(1, DateTime.Now.AddDays(-547)));
      Assert.True(References.ReadDir(dir.Path).Contains(1));

      WriteSet(dir, NewSet(2, DateTime.Now.AddDays(-549)));
      Assert.Throws<TimeoutException>(() => References.ReadDir(dir.Path));
    }

    [Fact]
    public void InvalidOrDuplicateReferenceSetsAreNotAdded()
    {
      var references = new References();
      var set = NewSet(1, DateTime.Now);
      // A changed scanner id makes CanBeAdded false and AddNewReferenceSet throw.
      set[ReferenceSet.RW].ScannerId = "W999";
      Assert.False(set.CanBeAdded);
      Assert.Throws<Exception>(() => references.AddNewReferenceSet(set));

      references.AddNewReferenceSet(NewSet(1, DateTime.Now));
      // A second set with id 1 is refused by AddNewReferenceSet, whereas ReplaceOrAddReferenceSet
      // accepts it.
      Assert.Throws<ArgumentException>(() => references.AddNewReferenceSet(NewSet(1, DateTime.Now)));
      references.ReplaceOrAddReferenceSet(NewSet(1, DateTime.Now));
      Assert.True(references.Contains(1));
    }
  }
}
