using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Obrinex.Common;

namespace Obrinex.Spectroscopy
{
    /// <summary>
    /// A series of points (X, Y), e.g. wavelength in nm and absorbance, together with the way a
    /// plot draws it. Arithmetic works point by point on the Y values and keeps the X values of
    /// the left operand; two data sets must have the same number of points.
    /// </summary>
    [DataContract]
    public class DataSet
    {
        #region Constructors

        public DataSet(IEnumerable<double> x, IEnumerable<double> y)
        {
            SetDefaults();
            X = x.ToArray();
            Y = y.ToArray();
            if (X.Length != Y.Length)
                throw new ArgumentException(string.Format("Data set needs as many Y values ({0}) as X values ({1}).", Y.Length, X.Length));
        }

        /// <summary>
        /// Every Y value is set to <paramref name="y"/>.
        /// </summary>
        public DataSet(IEnumerable<double> x, double y)
            : this(x, x.Select(_ => y))
        {
        }

        /// <summary>
        /// Copies the points and gaps; the copy gets its own Guid and Id and default drawing
        /// properties.
        /// </summary>
        public DataSet(DataSet other)
            : this(other.X, other.Y)
        {
            Gaps = new List<int>(other.Gaps);
        }

        /// <summary>
        /// The serializer creates a set without a constructor: only Id, points and labels are
        /// stored, everything else starts from its default.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            Guid = Guid.NewGuid();
            Id = Guid.ToString();
            Gaps = new List<int>();
            Color = Color.EMPTY;
            IsVisible = true;
            IsContinuous = true;
        }

        #endregion Constructors

        #region Statistics and look-ups

        public double XMin() => X.Min();

        public double XMax() => X.Max();

        public double YMin() => Y.Min();

        public double YMax() => Y.Max();

        public double YMean() => Y.Average();

        /// <summary>
        /// Returns the point {x, y} whose X value lies nearest to <paramref name="x"/>; on a tie
        /// the first such point.
        /// </summary>
        public double[] FindNearest(double x)
        {
            if (Count == 0)
                throw new InvalidOperationException("The data set is empty.");

            var index = 0;
            for (var i = 1; i < Count; i++)
            {
                if (System.Math.Abs(X[i] - x) < System.Math.Abs(X[index] - x))
                    index = i;
            }

            return new[] { X[index], Y[index] };
        }

        #endregion Statistics and look-ups

        #region Operators

        public static DataSet operator +(DataSet a, DataSet b) => Combine(a, b, (u, v) => u + v);

        public static DataSet operator -(DataSet a, DataSet b) => Combine(a, b, (u, v) => u - v);

        public static DataSet operator +(DataSet a, double b) => new DataSet(a.X, a.Y.Select(v => v + b));

        public static DataSet operator *(DataSet a, double b) => new DataSet(a.X, a.Y.Select(v => v * b));

        public static DataSet operator /(DataSet a, double b) => new DataSet(a.X, a.Y.Select(v => v / b));

        private static DataSet Combine(DataSet a, DataSet b, Func<double, double, double> operation)
        {
            if (a.Count != b.Count)
                throw new ArgumentException(string.Format("Data sets differ in length ({0} and {1} points).", a.Count, b.Count));

            return new DataSet(a.X, a.Y.Zip(b.Y, operation));
        }

        #endregion Operators

        #region Properties

        [DataMember(Order = 1)]
        public string Id { get; set; }

        [DataMember(Order = 2)]
        public double[] X { get; private set; }

        [DataMember(Order = 3)]
        public double[] Y { get; private set; }

        [DataMember(Order = 4)]
        public string Label { get; set; }

        [DataMember(Order = 5)]
        public string XLabel { get; set; }

        [DataMember(Order = 6)]
        public string YLabel { get; set; }

        public int Count => X.Length;

        /// <summary>
        /// Identifies the drawable built from this set; a copy gets a new one.
        /// </summary>
        public Guid Guid { get; private set; }

        /// <summary>
        /// Indices of the points after which a drawn line is interrupted.
        /// </summary>
        public List<int> Gaps { get; set; }

        public Color Color { get; set; }

        public LineStyle LineStyle { get; set; }

        public float LineWidth { get; set; }

        public int ZOrder { get; set; }

        public bool IsVisible { get; set; }

        public bool IsPreview { get; set; }

        public bool IsBackground { get; set; }

        /// <summary>
        /// Drawn as a line; otherwise as points with MarkerStyle.
        /// </summary>
        public bool IsContinuous { get; set; }

        /// <summary>
        /// The area between the line and RegionFillLimit is filled.
        /// </summary>
        public bool IsRegion { get; set; }

        public double RegionFillLimit { get; set; }

        public bool IsDropPoint { get; set; }

        public MarkerStyle MarkerStyle { get; set; }

        #endregion Properties
    }
}
