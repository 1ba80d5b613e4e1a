/*
 * Tests DataSet: point-by-point arithmetic with data sets and numbers, length checks, the simple
 * statistics, the nearest-point search and copying, all on a four-point X axis from 1000 to 1006
 * in steps of 2.
 */
using System;
using Obrinex.Spectroscopy;

namespace Spectroscopy.Tests
{
    public class DataSetTests
    {
        private static readonly double[] X = { 1000, 1002, 1004, 1006 };

        [Fact]
        public void ArithmeticWorksPointByPointAndKeepsTheLeftXValues()
        {
            var a = new DataSet(X, new[] { 1.0, 2.0, 3.0, 4.0 });
            var b = new DataSet(new double[] { 1, 2, 3, 4 }, new[] { 0.5, 0.5, 1.0, 2.0 });

            Assert.Equal(new[] { 1.5, 2.5, 4.0, 6.0 }, (a + b).Y);
            Assert.Equal(new[] { 0.5, 1.5, 2.0, 2.0 }, (a - b).Y);
            Assert.Equal(new[] { 2.0, 4.0, 6.0, 8.0 }, (a * 2).Y);
            Assert.Equal(new[] { 0.25, 0.5, 0.75, 1.0 }, (a / 4).Y);
            // Multiplying by 0.0 and then adding 7 shows that a number is added to every Y.
            Assert.Equal(new[] { 7.0, 7.0, 7.0, 7.0 }, (a * 0.0 + 7).Y);
            // b's X values 1 to 4 are dropped because the sum keeps a's X; a's own Y stays
            // unchanged, so the operators give new data sets.
            Assert.Equal(X, (a + b).X);
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0 }, a.Y);
        }

        [Fact]
        public void DataSetsOfDifferentLengthDoNotCombine()
        {
            var a = new DataSet(X, 1.0);
            var b = new DataSet(new double[] { 1, 2 }, 1.0);

            Assert.Throws<ArgumentException>(() => a + b);
            Assert.Throws<ArgumentException>(() => new DataSet(X, new[] { 1.0 }));
        }

        [Fact]
        public void StatisticsGiveTheValuesComputedByHand()
        {
            var ds = new DataSet(X, new[] { 0.5, -1.5, 2.0, 1.0 });

            Assert.Equal(-1.5, ds.YMin());
            Assert.Equal(2.0, ds.YMax());
            // Mean: (0.5 - 1.5 + 2.0 + 1.0) / 4 = 0.5.
            Assert.Equal(0.5, ds.YMean());
            Assert.Equal(1000, ds.XMin());
            Assert.Equal(1006, ds.XMax());
            Assert.Equal(4, ds.Count);
        }

        /// <summary>
        /// 1003 lies 1 from both 1002 and 1004 and gives the first, 1002; values beyond either end
        /// give the end point.
        /// </summary>
        [Theory]
        [InlineData(1004.9, 1004, 2.0)]
        [InlineData(1003, 1002, -1.5)]
        [InlineData(900, 1000, 0.5)]
        [InlineData(2000, 1006, 1.0)]
        public void FindNearestGivesTheNearestPointAndTheFirstOnATie(double x, double point_x, double point_y)
        {
            var ds = new DataSet(X, new[] { 0.5, -1.5, 2.0, 1.0 });

            Assert.Equal(new[] { point_x, point_y }, ds.FindNearest(x));
        }

        [Fact]
        public void CopyHasOwnIdentityAndSamePoints()
        {
            var ds = new DataSet(X, new[] { 0.5, -1.5, 2.0, 1.0 }) { Label = "a" };

            var copy = new DataSet(ds);

            Assert.Equal(ds.Y, copy.Y);
            // The copy keeps the Y values but gets a new Guid and Id.
            Assert.NotEqual(ds.Guid, copy.Guid);
            Assert.NotEqual(ds.Id, copy.Id);
        }
    }
}
